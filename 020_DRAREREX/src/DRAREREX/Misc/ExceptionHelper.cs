/*
 * ToString joins the messages of an exception and all its inner exceptions, one per line, and
 * gives an empty string for null. Trace sends that text to System.Diagnostics.Trace.
 * InnerException returns the deepest exception in the chain.
 */
using System;
using System.Diagnostics;

namespace DRAREREX.Misc
{
	public static class ExceptionHelper
	{
		public static string ToString(Exception ex)
		{
			string res = string.Empty;
			for (; ex != null; ex = ex.InnerException)
				res += ex.Message + Environment.NewLine;
			return res;
		}

		/// <summary>
		/// Conditional removes calls to this method from any build that does not define TRACE.
		/// </summary>
		[Conditional("TRACE")]
		public static void Trace(Exception ex)
		{
			System.Diagnostics.Trace.TraceError(ToString(ex));
		}

		public static Exception InnerException(Exception ex)
		{
			while (ex.InnerException != null)
				ex = ex.InnerException;
			return ex;
		}
	}
}
