/*
 * Contract for a step checked with CanRun, then run on a worker.
 */
using RFC;

namespace BlockGenerator
{
  interface IBlockEngineProcess
  {
    bool CanRun();
    bool Run(RFCBackgroundWorker bw);
  }
}
