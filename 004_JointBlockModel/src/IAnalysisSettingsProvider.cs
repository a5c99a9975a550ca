/*
 * Exposes the analysis settings to any class that needs them, through a single read-only property.
 */
using RFC;



namespace JointBlock_Model
{
    public interface IAnalysisSettingsProvider
    {
        AnalysisSettings analysisSettings { get; }
    }
}
