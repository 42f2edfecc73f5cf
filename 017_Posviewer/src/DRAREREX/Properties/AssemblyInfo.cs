/*
 * Assembly attributes of the DRAREREX library: Posviewer, built from the same sources once, uses its
 * internal Helpers and Log4NetRollingFile.
 */
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Posviewer")]
