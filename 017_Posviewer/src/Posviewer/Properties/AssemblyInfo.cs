/*
 * Assembly attributes of Posviewer: the Guid names the mutex through which SingleAppInstance finds
 * a copy already running.
 */
using System.Runtime.InteropServices;

[assembly: Guid("5b0d3c8e-2f4a-4c71-9a1e-7d3b6f0c2a94")]
