using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using devDept.Geometry;

namespace RFC.UserInterface
{
    /// <summary>
    /// A tool window that stays open beside the main window. Okay (after ValidateParameters) or Cancel set
    /// ModelessResult and close it; callers read ModelessResult in their Closing handler.
    /// </summary>
    public class ModelessWindow : Window, INotifyPropertyChanged
    {
        public ModelessWindow()
        {
            ShowInTaskbar = false;
        }

        /// <param name="centerOnParent">opens the window centred over its parent</param>
        public ModelessWindow(Window parent, bool centerOnParent) : this()
        {
            if (parent != null && parent.IsLoaded)
                Owner = parent;
            WindowStartupLocation = centerOnParent && Owner != null ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen;
        }

        /// <summary>True when the window was closed through Okay.</summary>
        public bool ModelessResult { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>Whether the input can be accepted; a window shows its own message when not.</summary>
        public virtual bool ValidateParameters() => true;

        public virtual void Okay()
        {
            if (!ValidateParameters())
                return;
            ModelessResult = true;
            Close();
        }

        public virtual void Cancel()
        {
            ModelessResult = false;
            Close();
        }

        public virtual void okayButtonHandler(object sender, RoutedEventArgs args) => Okay();

        public virtual void cancelButtonHandler(object sender, RoutedEventArgs args) => Cancel();
    }
}

namespace RFC
{
    /// <summary>A modeless window working on the model's geometry; Offset is the model's global offset (shown coordinates = model coordinates + Offset).</summary>
    public class ModelessGeometryWindow : RFC.UserInterface.ModelessWindow
    {
        public ModelessGeometryWindow() { }

        public ModelessGeometryWindow(Window parent, Vector3D offset) : base(parent, false)
        {
            Offset = offset ?? new Vector3D(0, 0, 0);
        }

        public Vector3D Offset { get; } = new Vector3D(0, 0, 0);
    }
}
