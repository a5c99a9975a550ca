namespace KinematicEngine.Data.Block
{
    /// <summary>A piece of a block face (a mesh of one material); the engine's callers read its mesh and IDs directly.</summary>
    public interface IMeshFace
    {
    }
}
