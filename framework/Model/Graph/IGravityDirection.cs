using devDept.Geometry;

namespace RFC
{
    /// <summary>Gives the direction gravity acts in (for loads set by the project's settings).</summary>
    public interface IGravityDirection
    {
        Vector3D GravityDirection { get; }
    }
}
