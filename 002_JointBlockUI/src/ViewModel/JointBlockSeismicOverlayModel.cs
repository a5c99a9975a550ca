using RFC;
using JointBlock_Model;
using System.Windows;

namespace JointBlock_UI.ViewModel
{
    public class JointBlockSeismicOverlayModel : SeismicOverlayModel
    {
        private JointBlockSeismicLoading sl;
        public JointBlockSeismicOverlayModel(JointBlockSeismicLoading seismic_loading) : base() 
        {
            sl = seismic_loading;
        }

        /// <summary>
        /// Determines if the seismic load can be drawn.
        /// </summary>
        /// <returns>True if the orientation type is known and the seismic coefficient is positive, otherwise false</returns>
        public override bool CanDraw()
        {   

            // The comparison relies on Vector being the last supported member of the enum, so any
            // value ordered after it is treated as unknown. A coefficient of zero or less hides
            // the arrow.
            if(sl.SeismicType <= JointBlockSeismicLoading.SeismicOrientationType.VECTOR && sl.SeismicCoefficient > 0.0){
                return true;
            }
            else {
                return false;
            }
        }
    }
}
