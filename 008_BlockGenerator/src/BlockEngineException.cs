/*
 * Defines the exceptions of the block engine. A stage-level abstract exception carries an error
 * log, BlockEngineException wraps one with an optional run ID, and an aggregate type groups
 * several wrappers.
 */
using System;
using System.Collections.Generic;

namespace BlockGenerator
{
    public abstract class BlockEngineProcessException : Exception
    {
        public BlockEngineProcessException(string errorMsg, string errorLog) : base(errorMsg)
        {
            ErrorLog = errorLog;
        }

        public string ErrorLog { get; }
    }

    public class BlockEngineException : Exception
    {
        public BlockEngineException(string errorMsg, BlockEngineProcessException processException, string runID = null) :
            base(errorMsg, processException)
        {
            RunID = runID;
        }

        public string RunID { get; }

        /// <summary>
        /// Since the constructor accepts only a BlockEngineProcessException as the inner exception,
        /// this returns that object, or null if null was passed.
        /// </summary>
        public BlockEngineProcessException BlockEngineProcessException => InnerException as BlockEngineProcessException;
    }

    public class AggregateBlockEngineException : AggregateException
    {
        public AggregateBlockEngineException(string errorMsg, IEnumerable<BlockEngineException> blockEngineExceptions) : 
            base(errorMsg, blockEngineExceptions)
        {
        }
    }
}
