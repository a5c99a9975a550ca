namespace RFC
{
    /// <summary>The colours the views give to kinds of geometry.</summary>
    public static class ColourManagement
    {
        /// <summary>Geometry shown while an operation is in progress (not yet part of the model).</summary>
        public static readonly System.Drawing.Color PREVIEW_COLOUR = System.Drawing.Color.FromArgb(255, 140, 0);
    }
}
