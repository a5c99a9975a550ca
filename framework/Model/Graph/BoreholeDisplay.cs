using System.Collections.ObjectModel;
using System.Windows.Media;

namespace RFC
{
    /// <summary>How the boreholes' water levels are interpolated into a surface (the code names no method).</summary>
    public enum SurfaceInterpolationMethod { }

    /// <summary>How fine that surface is made (the code names no resolution).</summary>
    public enum SurfaceResolutionType { }

    /// <summary>An icon a borehole can be drawn with, painted with the settings' exterior brush.</summary>
    public class BoreholeIcon
    {
        public SolidColorBrush Exterior { get; set; }
    }

    /// <summary>The display members of the borehole settings (icons, exterior brush, water surface).</summary>
    public partial class BoreholeSettings
    {
        // Kept as object so that the settings load where WPF does not (the brush is made when asked for).
        private object _exterior;

        public ObservableCollection<BoreholeIcon> IconsList { get; } = new ObservableCollection<BoreholeIcon>();
        public BoreholeIcon SelectedIcon { get; set; }
        public SurfaceInterpolationMethod InterpolationMode { get; set; }
        public SurfaceResolutionType SurfaceResolution { get; set; }

        public SolidColorBrush Exterior
        {
            get { return (SolidColorBrush)(_exterior ?? (_exterior = new SolidColorBrush(Colors.Black))); }
            set { _exterior = value; }
        }

        /// <summary>The settings as a new project has them; with notify, their change is announced.</summary>
        public void restore_defaults(bool notify)
        {
            UseWaterLevels = true;
            SelectedIcon = null;
            _exterior = null;
            InterpolationMode = default(SurfaceInterpolationMethod);
            SurfaceResolution = default(SurfaceResolutionType);
            if (notify)
                RaisePropertyChanged(null);
        }
    }
}
