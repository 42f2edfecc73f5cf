/*
 * Detects a second running copy of the program through a named mutex whose name is the entry
 * assembly's GuidAttribute value. The first process to ask takes the mutex and is told no other
 * copy exists. Later processes fail to take it while the first still holds it.
 */
using System.Threading;
using System.Runtime.InteropServices;
using System.Reflection;
using System;

namespace DRAREREX.Misc
{
    public static class SingleAppInstance
    {
		private const string NO_GUID = "Assembly has no guid";
		private const string FROM_UNMANAGED = "Assembly has been loaded from an unmanaged application";

        public static bool AlreadyExists 
		{
			get
			{
				// _error is set when there is no entry assembly or no GuidAttribute; then every
				// check throws NotSupportedException.
				if (_error != null)
					throw new NotSupportedException(_error);
				// WaitOne(0) tries without blocking; the mutex is reentrant, so repeated checks in
				// the owning process keep returning false.
				return !_instance.WaitOne(0, false);
			}
		}

		private static Mutex createMutex()
		{
			Assembly assembly = Assembly.GetEntryAssembly();
			if (assembly == null)
			{
				_error = FROM_UNMANAGED;
				return null;
			}
			GuidAttribute guidAttr = Attribute.GetCustomAttribute(assembly, typeof(GuidAttribute)) as GuidAttribute;
			if (guidAttr == null)
			{
				_error = NO_GUID;
				return null;
			}
			return new Mutex(false, guidAttr.Value);
		}

		/// <summary>
		/// Created during static initialization, before _error is read; _error has no initializer,
		/// so the message createMutex stored is not overwritten.
		/// </summary>
		private static readonly Mutex _instance = createMutex();

        private static string _error;
    }
}
