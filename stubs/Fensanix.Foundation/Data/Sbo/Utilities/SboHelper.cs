// Stand-in for the maker's Fensanix.Foundation library (see README): only the members this project calls.
using System;

namespace Fensanix.Foundation.Data.Sbo.Utilities
{
    /// <summary>
    /// Contains the SBO support methods.
    /// </summary>
    public static class SboHelper
    {
        /// <summary>
        /// Converts a date and time to an SBO date.
        /// </summary>
        /// <param name="dateTime">The date and time.</param>
        /// <returns>The date part.</returns>
        public static DateTime ConvertDateToSboDate(DateTime dateTime)
        {
            return dateTime.Date;
        }

        /// <summary>
        /// Converts a date and time to an SBO time.
        /// </summary>
        /// <param name="dateTime">The date and time.</param>
        /// <returns>hours * 100 + minutes</returns>
        public static int ConvertTimeToSboTime(DateTime dateTime)
        {
            return dateTime.Hour * 100 + dateTime.Minute;
        }
    }
}
