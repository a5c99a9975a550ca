/*
 * Contract for a synthetic joints view with its own selection flag, integer joint highlighting and
 * viewed geometry.
 */
using System.Collections.Generic;
using RFC;

namespace JointBlock_UI.ViewModel
{
    public interface ISelectableSyntheticJointsView
    {
        bool IsSelected { get; set; }
        void ClearHighlightedJointIDs();
        void SetHighlightSyntheticJointID(int oldID, int newID);
        bool AnySelectedJointIDs();
        IReadOnlyList<GeometryComponentViewModel> ViewedGeometryList { get; }
    }
}
