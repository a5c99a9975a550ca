/*
 * Exception that ProcessConformalExternal throws when a skin, ROI, non-terrain or shell step
 * fails.
 */
namespace BlockGenerator
{
    public class ProcessConformalExternalException : BlockEngineProcessException
    {
        public ProcessConformalExternalException(string errorMsg, string errorLog = "") : base(errorMsg, errorLog) { }
    }
}
