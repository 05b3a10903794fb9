/*
 * Maps the language setting's numeric keys to culture codes and display names, and builds the
 * string lists that the settings pickers show. Key 0 is the automatic choice and keys 1 to 5 are
 * the supported cultures, and the language list holds its entries in that key order. The
 * language-name dictionary is built only when the language list is built, so GetLanguageDictionary
 * returns null until GetLanguageSettingsListPickerItemSource has run.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.IO.IsolatedStorage;
using System.Windows.Threading;
using System.Windows;

namespace traffic4all.Utils
{
    public class Utils
    {
        /// <summary>
        /// Null until CreateLanguageDictionary runs. It holds display names, not culture codes.
        /// </summary>
        private static Dictionary<int, string> fullVersionLanguages;
        /// <summary>
        /// Key 0 has no culture because it stands for automatic mode, so a lookup for 0 finds
        /// nothing here.
        /// </summary>
        private static Dictionary<int, string> fullVersionCultures = new Dictionary<int, string>()
                {
                    {1, "en-US"},
                    {2, "en-GB"},
                    {3, "de-DE"},
                    {4, "fr-FR"},
                    {5, "nl-NL"}                   
                };


        /// <summary>
        /// Replaces the whole dictionary on each call, reading the resource strings as they are at
        /// that moment.
        /// </summary>
        static void CreateLanguageDictionary()
        {
            fullVersionLanguages = new Dictionary<int, string>();
            fullVersionLanguages.Add(0, StringResource.TXT_AUTOMATIC_MODE);
            fullVersionLanguages.Add(1, StringResource.TXT_INITIAL_LANGUAGE_SELECTION_USENGLISH);
            fullVersionLanguages.Add(2, StringResource.TXT_INITIAL_LANGUAGE_SELECTION_ENGLISH);
            fullVersionLanguages.Add(3, StringResource.TXT_INITIAL_LANGUAGE_SELECTION_GERMAN);
            fullVersionLanguages.Add(4, StringResource.TXT_INITIAL_LANGUAGE_SELECTION_FRENCH);
            fullVersionLanguages.Add(5, StringResource.TXT_INITIAL_LANGUAGE_SELECTION_DUTCH);
        }

        public static Dictionary<int, string> GetLanguageDictionary()
        {
            return fullVersionLanguages;
        }

        public static Dictionary<int, string> GetCultureDictionary()
        {
            return fullVersionCultures;
        }

        /// <summary>
        /// Exact, case-sensitive match: "de-DE" gives 3, while "de-de", "de-AT" or an empty string
        /// gives -1.
        /// </summary>
        public static int GetLanguageIndexByCultureCode(string culture)
        {
            if (String.IsNullOrEmpty(culture)) return -1;
                
            foreach (KeyValuePair<int, string> item in fullVersionCultures)
            {
                if (item.Value == culture) return item.Key;   
            }
                
            return -1;         
        }

        public static string GetCultureCodeByLanguageIndex(int dictionaryIndex)
        {
            string culture = "";
            
            try
            {
                // TryGetValue overwrites culture even on a miss. An index without an entry, such
                // as 0 or 6, therefore returns null rather than the empty string.
                fullVersionCultures.TryGetValue(dictionaryIndex, out culture);
            }
            catch (Exception e)
            {
                return "";
            }
            return culture;
        }

        /// <summary>
        /// Any code outside the five known cultures, null included, falls back to the US English
        /// name.
        /// </summary>
        private static string GetLanguageNameBasedOnCultureCode(string strCultureCode)
        {
            string retValue = StringResource.TXT_INITIAL_LANGUAGE_SELECTION_USENGLISH;

            switch (strCultureCode)
            {
                case "en-GB":
                    retValue = StringResource.TXT_INITIAL_LANGUAGE_SELECTION_ENGLISH;
                    break;
                case "de-DE":
                    retValue = StringResource.TXT_INITIAL_LANGUAGE_SELECTION_GERMAN;
                    break;
                case "fr-FR":
                    retValue = StringResource.TXT_INITIAL_LANGUAGE_SELECTION_FRENCH;
                    break;
                case "nl-NL":
                    retValue = StringResource.TXT_INITIAL_LANGUAGE_SELECTION_DUTCH;
                    break;
                case "en-US":
                    retValue = StringResource.TXT_INITIAL_LANGUAGE_SELECTION_USENGLISH;
                    break;
                default:
                    retValue = StringResource.TXT_INITIAL_LANGUAGE_SELECTION_USENGLISH;
                    break;
            }

            return retValue;
        }

        public static List<string> GetUnitsSettingsListPickerItemSource()
        {
            List<string> imperialMetricOptionsCollection = new List<string>();

            // Index follows DistanceUnitSetting: 0 automatic, 1 kilometer, 2 mile. The automatic
            // entry names the unit that the region implies, e.g. "automatic (mile)".
            string automaticUnit = System.Globalization.RegionInfo.CurrentRegion.IsMetric ? StringResource.TXT_KILOMETER : StringResource.TXT_MILE;
            imperialMetricOptionsCollection.Add(StringResource.TXT_AUTOMATIC_MODE + " (" + automaticUnit + ")");
            imperialMetricOptionsCollection.Add(StringResource.TXT_KILOMETER);
            imperialMetricOptionsCollection.Add(StringResource.TXT_MILE);

            return imperialMetricOptionsCollection;
        }

        public static List<string> GetLanguageSettingsListPickerItemSource()
        {
            List<string> languageOptionsCollection = new List<string>();

            // Rebuilt on every call, so the list shows the resource strings current at that time.
            CreateLanguageDictionary();

            // The automatic entry first, then the five languages in key order.
            for (int index = 0; index <= fullVersionLanguages.Count; index++)
            {
                string value;
                fullVersionLanguages.TryGetValue(index, out value);

                // The automatic entry names the language it resolves to. A startup culture of
                // "fr-FR" gives key 4, then "fr-FR" again and the French name. An unlisted startup
                // culture uses DorvadexUtils.defaultCulture instead.
                if (value == StringResource.TXT_AUTOMATIC_MODE)
                {
                    int dictionaryIndex = GetLanguageIndexByCultureCode(App.startupCultureInfo.ToString());

                    string cultureCode = traffic4all.Dorvadex.DorvadexUtils.defaultCulture;
                    if (dictionaryIndex != -1)
                    {
                        cultureCode = GetCultureCodeByLanguageIndex(dictionaryIndex);
                    }

                    string languageName = GetLanguageNameBasedOnCultureCode(cultureCode);
                    value = value + " (" + languageName + ")";
                }

                if (!string.IsNullOrEmpty(value))
                {
                    languageOptionsCollection.Add(value);
                }
            }

            return languageOptionsCollection;
        }
    }
}
