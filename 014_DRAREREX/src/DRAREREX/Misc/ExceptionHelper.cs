/*
 * Helpers that walk an exception's InnerException chain: collecting all messages into one string,
 * writing them to Trace as an error, or finding the deepest exception.
 */
using System;
using System.Diagnostics;

namespace DRAREREX.Misc
{
    public static class ExceptionHelper
    {
        #region string

        public static string ToString(Exception ex)
        {
            string res = String.Empty;
            while (ex != null)
            {
                // The outer message comes first and each is followed by a newline, so a two-level
                // chain gives the outer line, then the inner line.
                res += ex.Message + Environment.NewLine;
                ex = ex.InnerException;
            }
            return res;
        }

        #endregion

        #region trace

        public static void Trace(Exception ex)
        {
            System.Diagnostics.Trace.TraceError(ToString(ex));
        }

        #endregion

        #region InnerException

        public static Exception InnerException(Exception ex)
        {
            // Returns ex itself when it has no inner exception.
            while (ex.InnerException != null)
            {
                ex = ex.InnerException;
            }
            return ex;
        }

        #endregion
    }
}
