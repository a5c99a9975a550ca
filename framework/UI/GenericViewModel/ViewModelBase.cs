using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using RFC.UserInterface;

namespace RFC.GenericViewModel
{
    /// <summary>Base of the view models: raises PropertyChanged (null or "" for all properties).</summary>
    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>Tells the view that every property may have changed.</summary>
        protected void NotifyAllPropertiesChanged() => NotifyPropertyChanged(string.Empty);
    }

    /// <summary>
    /// A view model shown as a dialog by RFCApp.DialogLauncher: the window shows Title, binds its buttons to
    /// OkayCommand/CancelCommand and closes when Closing is raised; DialogResult tells whether it was accepted.
    /// </summary>
    public abstract class DialogViewModelBase : ViewModelBase
    {
        private string _title;
        private ICommand _okayCommand;
        private ICommand _cancelCommand;

        /// <summary>The title used while none is set.</summary>
        public virtual string DefaultTitle => "";

        public string Title
        {
            get => _title ?? DefaultTitle;
            set { _title = value; NotifyPropertyChanged(); }
        }

        public bool DialogResult { get; set; }

        public bool showHelpButton { get; set; } = true;

        /// <summary>Raised when the dialog asks its window to close.</summary>
        public event EventHandler Closing;

        /// <summary>Raised once the dialog is cleaned up (after it closed).</summary>
        public event EventHandler OnCleanup;

        public ICommand OkayCommand => _okayCommand ?? (_okayCommand = new RelayCommand(OnOkay, CanOkay));

        public ICommand CancelCommand => _cancelCommand ?? (_cancelCommand = new RelayCommand(OnCancel));

        public virtual bool CanOkay(object parameter) => true;

        /// <summary>Accepts the dialog and closes it.</summary>
        public virtual void OnOkay(object parameter)
        {
            DialogResult = true;
            Close();
        }

        public virtual void OnCancel(object parameter)
        {
            DialogResult = false;
            Close();
        }

        /// <summary>Asks the window to close.</summary>
        public virtual void Close()
        {
            Closing?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Called by the launcher when the window has closed: releases what the dialog holds.</summary>
        public virtual void Cleanup()
        {
            OnCleanup?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>A dialog whose window opens at the given size and may be resized by the user.</summary>
    public interface IResizableDialogViewModel
    {
        bool isResizable { get; }
        double DialogWidth { get; }
        double DialogHeight { get; }
    }

    /// <summary>A dialog with OK and Cancel buttons.</summary>
    public interface IOkCancelDialogViewModel
    {
        ICommand OkayCommand { get; }
        ICommand CancelCommand { get; }
    }

    /// <summary>The view model of a user control hosted in a generated property window; Initialize runs once before it is shown.</summary>
    public interface IGeneratedUserControlViewModel
    {
        void Initialize(object[] args);
    }

    /// <summary>Checks its input before the hosting window accepts it.</summary>
    public interface ICanValidateWithError
    {
        bool ValidateParameters(out string errorMsg);
    }

    /// <summary>A settings panel whose values can be put back to their defaults (the settings dialog's button).</summary>
    public interface ICanRestoreDefaults
    {
        void restore_defaults();
    }
}
