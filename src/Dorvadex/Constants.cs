/*
 * Shared keys: a numeric settings database key and, under user_agent, string names for device and
 * app details.
 */
namespace traffic4all.Dorvadex
{
    public static class Constants
    {
        #region Database

        /// <summary>
        /// Static readonly rather than const, so other assemblies read the value at run time
        /// instead of compiling it in.
        /// </summary>
        public static readonly int AppSettingsDbKey = 0;

        #endregion

        #region user_agent
        public static readonly string DeviceIdKey = "DeviceUniqueId";
        public static readonly string DeviceManufacturer = "DeviceManufacturer";
        public static readonly string DeviceHardwareVersion = "DeviceHardwareVersion";
        public static readonly string DeviceName = "DeviceName";
        public static readonly string AppVersionKey = "AppVersion";
        public static readonly string DeviceModelKey = "DeviceModel";
        public static readonly string SystemVersionKey = "SystemVersion";
        #endregion


    }
}
