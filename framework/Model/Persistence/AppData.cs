namespace RFC
{
    /// <summary>The program's names, paths and addresses that the framework asks the host program for.</summary>
    public enum eRFCIOStrings
    {
        DOC_ROOT_LABEL_STR,
        PROGRAM_NAME_STR,
        PROGRAM_NAME_SHORT_STR,
        PROGRAM_VERSION_STR,
        DALLATIX_WEBSITE,
        UPDATE_URL,
        DALLATIX_HTML_HELP,
        DALLATIX_REGISTRY_PATH,
        DALLATIX_REGISTRY_PRODUCT_PATH,
        DALLATIX_APPDATA_PATH,
        DALLATIX_SUPPORT_CREDITS_URL
    }

    /// <summary>What the host program tells the framework about itself.</summary>
    public interface IGenerateAppData
    {
        string GetAppString(eRFCIOStrings stringToGenerate);
        Units.UnitSystem GetDefaultUnitSystem();
    }

    /// <summary>Holds the host program's IGenerateAppData, set at start-up.</summary>
    public class AppDataGeneratorContainer
    {
        public static AppDataGeneratorContainer Instance { get; } = new AppDataGeneratorContainer();

        public IGenerateAppData AppDataGenerator { get; set; }
    }
}
