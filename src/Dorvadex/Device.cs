/*
 * Exposes device details read from the phone's extended properties and from application resources,
 * with the device id computed on first use and cached in a static field.
 */
using System;
using System.Windows;
using Microsoft.Phone.Info;

namespace traffic4all.Dorvadex
{
    public static class Device
    {
        private static String id;
        private static String model;

        static Device()
	    {
            id = null;
            // The model is read once from the application's resource dictionary when the class is
            // first used, so the resources must already be loaded by then.
            model = Application.Current.Resources[Constants.DeviceModelKey] as String;
	    }

        public static String Id
        {
            get
            {
                if (id == null)
                {
                    // If the platform returns no byte array, an ArgumentNullException is thrown
                    // and nothing is cached, so the next read tries again.
                    byte[] deviceIdInformation = DeviceExtendedProperties.GetValue(Constants.DeviceIdKey) as byte[];
                    if (deviceIdInformation == null)
                    {
                        throw new ArgumentNullException("Device Id was null");
                    }
                    // BitConverter gives "1A-2B-3C"; lower-casing and removing the dashes turns
                    // that into "1a2b3c".
                    id = BitConverter.ToString(deviceIdInformation).ToLower().Replace("-", "");
                }
                return id;
            }
        }

        public static String Model
        {
		    get
		    {
                return model;
 	        }
        }

        public static String DeviceModel
        {
            get
            {
                String manufacturer = DeviceExtendedProperties.GetValue(Constants.DeviceManufacturer) as String;
                String hardwareVersion = DeviceExtendedProperties.GetValue(Constants.DeviceHardwareVersion) as String;
                String name = DeviceExtendedProperties.GetValue(Constants.DeviceName) as String;
                // Missing values are replaced by "unknown", so a device reporting only a name "N"
                // yields "unknown N unknown".
                return (manufacturer == null ? "unknown" : manufacturer) +" "+ (name == null ? "unknown" : name) +" "+ (hardwareVersion == null ? "unknown" : hardwareVersion);
            }
        }

        public static String SystemVersion
        {
            get
            {
                return Environment.OSVersion.ToString();
            }
        }

        public static String SystemVersionNumber
        {
            get
            {
                return Application.Current.Resources[Constants.SystemVersionKey] as String;
            }
        }
    }
}
