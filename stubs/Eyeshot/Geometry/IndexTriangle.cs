// Stand-in for devDept.Geometry.IndexTriangle of the Eyeshot CAD component (not served): three
// vertex indices; compared by reference, as the callers rely on.
using System;

namespace devDept.Geometry
{
    public class IndexTriangle : ICloneable
    {
        public int V1 { get; set; }
        public int V2 { get; set; }
        public int V3 { get; set; }

        public IndexTriangle() { }

        public IndexTriangle(int v1, int v2, int v3)
        {
            V1 = v1; V2 = v2; V3 = v3;
        }

        public virtual object Clone() => new IndexTriangle(V1, V2, V3);

        public override string ToString() => $"{V1}, {V2}, {V3}";
    }
}
