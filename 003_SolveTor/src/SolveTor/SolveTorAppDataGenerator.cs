/*
 * Supplies the application-specific strings and the default unit system that the RFC layer
 * requests through IGenerateAppData, from one lazily created instance. GetAppString maps each
 * known string identifier to a fixed value, builds the product registry path from two other
 * entries, and returns an empty string for any identifier it does not list.
 */
using System;
using RFC;
using static RFC.Units;

namespace SolveTor
{
    public class SolveTorAppDataGenerator : IGenerateAppData
    {
        /// <summary>
        /// Created on the first read of Instance and reused after that.
        /// </summary>
        private static SolveTorAppDataGenerator _instance = null;
        public static SolveTorAppDataGenerator Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new SolveTorAppDataGenerator();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Protected, so outside code has to go through Instance while subclasses can still be
        /// constructed.
        /// </summary>
        protected SolveTorAppDataGenerator()
        {

        }

        public string GetAppString(eRFCIOStrings stringToGenerate)
        {
            switch (stringToGenerate)
            {
                case eRFCIOStrings.DOC_ROOT_LABEL_STR:
                    return "alrorio";
                case eRFCIOStrings.PROGRAM_NAME_STR:
                    return "SolveTor3";
                case eRFCIOStrings.PROGRAM_NAME_SHORT_STR:
                    return "SolveTor3";
                case eRFCIOStrings.PROGRAM_VERSION_STR:
                    return "SolveTor3 1.0";
                case eRFCIOStrings.DALLATIX_WEBSITE:
                    return "https://www.dallatix.com/support/solvetor3/release-notes";
                case eRFCIOStrings.UPDATE_URL:
                    return "https://www.dallatix.com/support/program-downloads#getlink";
                case eRFCIOStrings.DALLATIX_HTML_HELP:
                    return "SolveTor3.htm";
                case eRFCIOStrings.DALLATIX_REGISTRY_PATH:
                    return "Software\\Dallatix\\";
                case eRFCIOStrings.DALLATIX_REGISTRY_PRODUCT_PATH:
                    // Built from the version string, so each version gets its own registry key,
                    // for example Software\Dallatix\SolveTor3 1.0.
                    return GetAppString(eRFCIOStrings.DALLATIX_REGISTRY_PATH) + GetAppString(eRFCIOStrings.PROGRAM_VERSION_STR);
                case eRFCIOStrings.DALLATIX_APPDATA_PATH:
                    // Rooted in the current user's local application data folder, so each user
                    // account gets its own data directory.
                    return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Dallatix\\SolveTor3";
                case eRFCIOStrings.DALLATIX_SUPPORT_CREDITS_URL:
                    return "https://www.dallatix.com/support/credits";
                // Unlisted identifiers give an empty string rather than an exception, so callers
                // must treat an empty result as not provided.
                default:
                    return "";
            }
        }

        public UnitSystem GetDefaultUnitSystem()
        {
            return UnitSystem.MN;
        }
    }
}
