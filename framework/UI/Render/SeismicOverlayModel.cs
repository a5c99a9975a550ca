namespace RFC
{
    /// <summary>
    /// The overlay that shows the seismic load's direction in the 3D view (an arrow); the program's model says
    /// when there is one to show. The viewport stand-in draws nothing.
    /// </summary>
    public abstract class SeismicOverlayModel
    {
        /// <summary>Whether the seismic load has a direction and a size to show.</summary>
        public abstract bool CanDraw();
    }
}
