/*
 * Exception type for the joint-processing stage, passing the message and log to its base.
 */
namespace BlockGenerator
{
    public class ProcessJointsException : BlockEngineProcessException
    {
        public ProcessJointsException(string errorMsg, string errorLog = "") : base(errorMsg, errorLog) { }
    }
}
