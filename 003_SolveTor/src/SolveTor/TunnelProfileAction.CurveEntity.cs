using devDept.Eyeshot.Entities;

namespace SolveTor
{
    public partial class TunnelProfileAction
    {
        /// <summary>The profiler's curve as an entity of the model: a copy, so the profile keeps its own.</summary>
        private static Entity ConvertCurveEntity(Entity curve) => (Entity)curve.Clone();
    }
}
