/*
 * Contract for a view that reports selected measured joint IDs and exposes its viewed geometry.
 */
using RFC;
using System.Collections.Generic;

namespace JointBlock_UI.ViewModel
{
    public interface ISelectableMeasuredJointsView
    {
        bool AnySelectedJointIDs();
        IEnumerable<string> GetSelectedJointIDs();
        IReadOnlyList<GeometryComponentViewModel> ViewedGeometryList { get; }
    }
}
