/*
 * Exception for the block-filtering stage; the message and optional log go to the base.
 */
namespace BlockGenerator
{
    public class ProcessBlocksException : BlockEngineProcessException
    {
        public ProcessBlocksException(string errorMsg, string errorLog = "") : base(errorMsg, errorLog) { }
    }
}
