/*
 * Gathers static helpers and settings shared across the app: fixed configuration values, license
 * and device queries, locale mapping and message box display. The three device getters read a
 * platform property on the first call and keep it in a private static field, so later calls return
 * the cached string without a new lookup. GetChromiumLocale turns the current UI culture into an
 * underscore form by matching it against the availableLanguages prefixes, with defaultCulture as
 * the fallback.
 */
using System;
using System.Windows;

// To check for trial license
using Microsoft.Phone.Marketplace;
using System.IO.IsolatedStorage;
using Microsoft.Phone.Info;
using Microsoft.Phone.Controls;
using System.Runtime.InteropServices;
using System.Device.Location;
using traffic4all.DebugCode;
using System.Globalization;

namespace traffic4all.Dorvadex
{
  public class DorvadexUtils
  {
    /// <summary>
    /// Lazily filled caches for the device getters below; null means the value has not been read
    /// yet. They are set without a lock.
    /// </summary>
    private static String sDeviceFirmaware = null;
    private static String sDeviceModel = null;
    private static String sDeviceManufacturer = null;

    public static String sWP7applicationId = "YOUR_WP7_APPLICATION_ID";
    public static String sWP7adUnitId = "YOUR_WP7_AD_UNIT_ID";
    // for smaato ad
    public static int sAdSmaatoPublisherID = 0;
    public static int sAdSmaatoAdSpaceID = 0;
    public static Boolean bAdSmaatoAdShowErrors = false;
    public static Boolean bAdSmaatoAdDebugMode = false; // DEBUG ON/OFF
    // for popup smaato ad in milliseconds
    public static int iAdSmaatoPopupAdDuration = 12 * 60 * 60 * 1000;

    public static String sAdMobPublisherID = "YOUR_ADMOB_PUBLISHER_ID";

    /// <summary>
    /// Fallback culture for GetChromiumLocale when no prefix in availableLanguages matches.
    /// </summary>
    public static String defaultCulture = "en-US";

    // for setting app language (including chromium)
    private static String[] availableLanguages = new[] { "en-US", "en-GB", "de-", "fr-", "nl-" };


    public static String HARDWARE_ID = "123456789";

    // returns the model of the phone
    public static String DEVICE_MODEL = "AA";

    // string that identifies the windows system version
    public static String SYS_VERSION = "4.0";

    // returns the version of this aprlication
    public static String APP_VERSION = "1.0";

    public static Boolean isTrialFlag = true;

    /// <summary>
    /// Creates a new LicenseInformation on every call and asks it directly; the result is not
    /// written to isTrialFlag.
    /// </summary>
    public static Boolean IsTrial()
    {
      LicenseInformation license = new LicenseInformation();
      return license.IsTrial();
    }

    public static string GetDeviceId()
    {
      // The platform hands back the unique id as a byte array, so it is Base64-encoded to be
      // returned as text.
      var id = ((Byte[])Microsoft.Phone.Info.DeviceExtendedProperties.GetValue("DeviceUniqueId"));
      return Convert.ToBase64String(id);
    }

    public static String GetDeviceFirmware()
    {
      if ( sDeviceFirmaware == null )
      {
        sDeviceFirmaware = DeviceExtendedProperties.GetValue("DeviceFirmwareVersion").ToString();
      }     
        return sDeviceFirmaware;
    }

    public static String GetDeviceModel()
    {
        if (sDeviceModel == null)
        {
            sDeviceModel = DeviceExtendedProperties.GetValue("DeviceName").ToString();
        }
        return sDeviceModel;
    }

    public static String GetDeviceManufacturer()
    {
        if (sDeviceManufacturer == null)
        {
            sDeviceManufacturer = DeviceExtendedProperties.GetValue("DeviceManufacturer").ToString();
        }
        return sDeviceManufacturer;
    }

    public static String GetChromiumLocale()
    {
      var currentCulture = CultureInfo.CurrentUICulture.Name;
      foreach (var cult in availableLanguages)
      {
        // Prefix match: the full names "en-US" and "en-GB" match only those cultures, while "de-",
        // "fr-" and "nl-" match any region. So "de-AT" gives "de_AT", but "en-AU" and "es-ES" both
        // fall back to "en_US".
        if (currentCulture.StartsWith(cult))
        {
          return currentCulture.Replace(@"-", @"_");
        }
      }
      return defaultCulture.Replace(@"-", @"_");
    }

    public static MessageBoxResult ShowMessageBox(String messageBoxText)
    {
      // Any exception from MessageBox.Show is logged and reported as MessageBoxResult.None instead
      // of propagating; the overload below has no such guard.
      try
      {
        return MessageBox.Show(messageBoxText);
      }
      catch (Exception)
      {
        MnLogger.Instance.Log("Exception in Utils.cs - ShowMessageBox()", MnLogger.Level.LEVEL_ALL);
        return MessageBoxResult.None;
      }
    }

    public static MessageBoxResult ShowMessageBox(String messageBoxText, String caption, MessageBoxButton button)
    {
      return MessageBox.Show(messageBoxText, caption, button);
    }
  }
}
