
namespace BlockGenerator
{
    /// <summary>
    /// Thrown by ProcessConformalSockets when gluing the daylight or excavation meshes fails.
    /// </summary>
    public class ProcessConformalSocketsException : BlockEngineProcessException
    {
        public ProcessConformalSocketsException(string errorMsg, string errorLog = "") : base(errorMsg, errorLog) { }
    }
}
