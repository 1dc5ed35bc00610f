// Stand-in for the host application's library HealthyPlusCore (not served by any registry):
// the date helper that Chronicle's searches use.
namespace HealthyPlusCore.Helpers
{
    public static class DateTimeHelper
    {
        /// <summary>
        /// The same day at the given time; null stays null.
        /// </summary>
        public static DateTime? ChangeTime(DateTime? dateTime, int hours, int minutes, int seconds, int milliseconds)
        {
            return dateTime?.Date.Add(new TimeSpan(0, hours, minutes, seconds, milliseconds));
        }
    }
}
