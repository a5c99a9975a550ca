namespace RFC
{
    /// <summary>The program strings the framework asks the program for.</summary>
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

    /// <summary>Gives the program's strings and default unit system.</summary>
    public interface IGenerateAppData
    {
        string GetAppString(eRFCIOStrings stringToGenerate);
        Units.UnitSystem GetDefaultUnitSystem();
    }

    /// <summary>Holds the program's IGenerateAppData, set by the program at start.</summary>
    public class AppDataGeneratorContainer
    {
        public static AppDataGeneratorContainer Instance { get; } = new AppDataGeneratorContainer();

        public IGenerateAppData AppDataGenerator { get; set; }
    }
}
