// Stand-in for the host application's library HealthyPlusCore (not served by any registry):
// only the enums and the helper that Chronicle uses.
namespace HealthyPlusCore.Enums
{
    public enum EndPointEnum { Web, Mobile, Api }

    public enum DeviceEnum { Desktop, Mobile, Tablet }

    /// <summary>
    /// Names as DetectionService gives them, since audit rows are matched by name.
    /// </summary>
    public enum BrowserEnum { Chrome, Edge, Firefox, Safari, Opera, InternetExplorer, Others }

    public enum PlatformEnum { Windows, Mac, Linux, Android, iOS, Others }

    public static class EnumHelper
    {
        /// <summary>
        /// The number of the member of T that the string names.
        /// </summary>
        public static int GetIntEnumValue<T>(this string value) where T : struct, Enum
        {
            return Convert.ToInt32(Enum.Parse<T>(value));
        }
    }
}
