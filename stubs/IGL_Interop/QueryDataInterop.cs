// Stand-in for IGL_Interop.QueryDataInterop of the libigl binding (not served): the query points of a winding-number run.
namespace IGL_Interop
{
    public class QueryDataInterop
    {
        public QueryDataInterop(double[] xyz)
        {
            XYZ = xyz;
        }

        /// <summary>The points as x, y, z triples.</summary>
        public double[] XYZ { get; }

        public int Count => XYZ.Length / 3;
    }
}
