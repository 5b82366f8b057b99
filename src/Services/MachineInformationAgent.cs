/*
 * Lazily created single instance that reports the system locale and falls back to "en" when
 * reading it throws.
 */
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.DeviceInformation;
using Evritra.VantageService.Utilities.LogUtil;
using System;

namespace Evritra.Vantage.Installer.Services
{
    public class MachineInformationAgent
    {
        /// <summary>
        /// Lazy&lt;T&gt; defaults to thread-safe initialization, so concurrent first calls still
        /// build one instance.
        /// </summary>
        private static readonly Lazy<MachineInformationAgent> Instance =
            new Lazy<MachineInformationAgent>(() => { return new MachineInformationAgent(); });

        private MachineInformationAgent() { }

        public static MachineInformationAgent GetInstance() { return Instance.Value; }

        public string GetLocale()
        {
            try
            {
                return Device.Os.CurrentLocale;
            }
            catch (Exception ex)
            {
                Logger.Error($"Exception while GetLocale. ErrMsg: {ex.Message}");
            }

            // Reached only when reading the locale threw.
            return "en";
        }
    }
}
