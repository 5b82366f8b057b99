/*
 * Stand-in for the host's device information: the operating system's current locale is the name of
 * the current culture.
 */
using System.Globalization;

namespace Evritra.VantageService.Utilities.DeviceInformation
{
    public static class Device
    {
        public static class Os
        {
            public static string CurrentLocale => CultureInfo.CurrentCulture.Name;
        }
    }
}
