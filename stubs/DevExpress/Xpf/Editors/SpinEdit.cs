// Stand-in for DevExpress.Xpf.Editors' SpinEdit and its EditValueChanged event (DevExpress WPF editors,
// not served): a plain text box holding a number in EditValue, stepped by Increment with the Up/Down keys
// or the mouse wheel and kept within MinValue..MaxValue.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DevExpress.Xpf.Editors
{
    public class EditValueChangedEventArgs : RoutedEventArgs
    {
        public EditValueChangedEventArgs(object oldValue, object newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public object OldValue { get; }

        public object NewValue { get; }
    }

    public delegate void EditValueChangedEventHandler(object sender, EditValueChangedEventArgs e);

    public class SpinEdit : TextBox
    {
        public static readonly DependencyProperty EditValueProperty = DependencyProperty.Register(nameof(EditValue), typeof(object), typeof(SpinEdit),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((SpinEdit)d).OnEditValueChanged(e)));

        bool syncing;

        public object EditValue
        {
            get => GetValue(EditValueProperty);
            set => SetValue(EditValueProperty, value);
        }

        public decimal Increment { get; set; } = 1m;

        /// <summary>
        /// MinValue, MaxValue and Increment are plain properties in this stub and cannot be bound
        /// or styled, unlike DevExpress's SpinEdit, where they are dependency properties.
        /// </summary>
        public decimal? MinValue { get; set; }

        public decimal? MaxValue { get; set; }

        /// <summary>
        /// A plain CLR event in this stub, so only direct subscribers hear it; in DevExpress,
        /// EditValueChanged is a routed event.
        /// </summary>
        public event EditValueChangedEventHandler EditValueChanged;

        void OnEditValueChanged(DependencyPropertyChangedEventArgs e)
        {
            if (!syncing)
            {
                syncing = true;
                Text = Convert.ToString(e.NewValue, CultureInfo.CurrentCulture);
                syncing = false;
            }
            EditValueChanged?.Invoke(this, new EditValueChangedEventArgs(e.OldValue, e.NewValue));
        }

        /// <summary>Typed text that reads as a number becomes the EditValue, in the type the EditValue already has.</summary>
        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            if (syncing || !decimal.TryParse(Text, NumberStyles.Number, CultureInfo.CurrentCulture, out decimal value))
                return;
            syncing = true;
            SetEditValue(value);
            syncing = false;
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            if (e.Key == Key.Up || e.Key == Key.Down)
            {
                Spin(e.Key == Key.Up ? 1 : -1);
                e.Handled = true;
            }
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);
            if (IsKeyboardFocusWithin)
            {
                Spin(Math.Sign(e.Delta));
                e.Handled = true;
            }
        }

        void Spin(int steps)
        {
            decimal.TryParse(Text, NumberStyles.Number, CultureInfo.CurrentCulture, out decimal value);
            value += steps * Increment;
            if (MaxValue.HasValue && value > MaxValue.Value) value = MaxValue.Value;
            if (MinValue.HasValue && value < MinValue.Value) value = MinValue.Value;
            SetEditValue(value);
        }

        void SetEditValue(decimal value)
        {
            EditValue = EditValue == null ? value : Convert.ChangeType(value, EditValue.GetType(), CultureInfo.CurrentCulture);
        }
    }
}
