/*
 * Parses dates in the fixed dd-MM-yyyy HH:mm:ss pattern with the culture from the app settings,
 * and optionally adds a millisecond fraction.
 */
using DRAREREX.AppSetting;
using System;

namespace Posviewer.Common
{
    static class HelperPos
    {
        public static DateTime GetDateTimeWithFraction( string date, int fraction )
        {
            DateTime result = new DateTime();
            // On a failed parse the result is DateTime.MinValue and the fraction is not added;
            // otherwise, for example, 250 adds a quarter second.
            if ( TryParseIntellect( date, out result ) )
            {
                result = result.AddMilliseconds( fraction );
            }

            return result;
        }

        public static bool TryParseIntellect( string date, out DateTime dt )
        {
            return DateTime.TryParseExact( date, "dd-MM-yyyy HH:mm:ss", IntellectSetting.Get().IntellectCultureInfo, System.Globalization.DateTimeStyles.None, out dt );
        }
    }
}
