namespace RFC
{
    /// <summary>
    /// The settings of the model's geometry, kept by its graph and edited on the settings panel.
    /// The program reads none of them yet: restoring defaults leaves nothing to reset.
    /// </summary>
    public class GeometrySettings : PropertyChangedRaiser
    {
        public void restoreDefaults() { }
    }
}
