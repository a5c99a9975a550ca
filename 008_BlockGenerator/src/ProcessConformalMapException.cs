/*
 * Exception that ProcessConformalMap throws when block face connectivity fails.
 */
namespace BlockGenerator
{
    public class ProcessConformalMapException : BlockEngineProcessException
    {
        public ProcessConformalMapException(string errorMsg, string errorLog = "") : base(errorMsg, errorLog) { }
    }
}
