/*
 * Callback signatures for reporting module loading: the folder being scanned, a module that
 * failed, the number loaded, and per-module progress as a percentage.
 */
namespace MixForward
{
	public delegate void LoadStart(string szFolder);
	public delegate void LoadError(string szErrorModule);	
	public delegate void LoadEnd(int nModuleLoaded);
	public delegate void LoadProcess(string szNameModule,int nPercent);
}
