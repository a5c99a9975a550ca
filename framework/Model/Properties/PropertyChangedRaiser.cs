using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace RFC
{
    public delegate void PropertyChangedExtendedEventHandler(object sender, PropertyChangedExtendedEventArgs args);

    /// <summary>A change notification that also carries the old and new values, keyed by property name.</summary>
    public class PropertyChangedExtendedEventArgs : PropertyChangedEventArgs
    {
        public object OldValue { get; }
        public object NewValue { get; }
        public Dictionary<string, Tuple<object, object>> Properties { get; } = new Dictionary<string, Tuple<object, object>>();

        public PropertyChangedExtendedEventArgs(string propertyName, object oldValue, object newValue) : base(propertyName)
        {
            OldValue = oldValue;
            NewValue = newValue;
            if (propertyName != null)
                Properties[propertyName] = Tuple.Create(oldValue, newValue);
        }
    }

    /// <summary>Base of the model's observable objects: raises PropertyChanged and, with values, PropertyChangedExtended.</summary>
    public partial class PropertyChangedRaiser : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public event PropertyChangedExtendedEventHandler PropertyChangedExtended;

        public void RaisePropertyChanged(string propertyName) => RaisePropertyChanged(propertyName, null, null, null);

        public void RaisePropertyChanged(string propertyName, object newValue) => RaisePropertyChanged(propertyName, null, newValue, null);

        public void RaisePropertyChanged(string propertyName, object oldValue, object newValue) => RaisePropertyChanged(propertyName, oldValue, newValue, null);

        /// <summary>Tells listeners a member changed when its value is the same object (e.g. a list edited in place).</summary>
        public void InvokeChangelessEvent(string propertyName) => RaisePropertyChanged(propertyName);

        /// <summary>The source, when given, is the object reported as sender instead of this one.</summary>
        public virtual void RaisePropertyChanged(string propertyName, object oldValue, object newValue, object source)
        {
            object sender = source ?? this;
            PropertyChanged?.Invoke(sender, new PropertyChangedEventArgs(propertyName));
            PropertyChangedExtended?.Invoke(sender, new PropertyChangedExtendedEventArgs(propertyName, oldValue, newValue));
        }
    }
}
