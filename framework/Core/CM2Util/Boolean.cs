using System;
using IGLUtil;

namespace CM2Util
{
    public static partial class Boolean
    {
        /// <summary>Inside a closed volume: a winding number of magnitude above one half, whichever way the volume faces.</summary>
        public class IsInsideVolumeCheck : WindingNumberBase
        {
            protected override Side classify(double windingNumber) => Math.Abs(windingNumber) > 0.5 ? Side.INSIDE : Side.OUTSIDE;
        }
    }
}
