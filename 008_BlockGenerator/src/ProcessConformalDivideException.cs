/*
 * Exception that ProcessConformalDivide throws when dividing by joints fails, carrying the error
 * log.
 */
namespace BlockGenerator
{
    public class ProcessConformalDivideException : BlockEngineProcessException
    {
        public ProcessConformalDivideException(string errorMsg, string errorLog = "") : base(errorMsg, errorLog) { }
    }
}
