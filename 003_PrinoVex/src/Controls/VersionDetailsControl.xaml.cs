/*
 * A content view built from its XAML that exposes a bindable VersionNumber string, stored through
 * the MAUI property system and bound two-way by default.
 */
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;

namespace PrinoVex.Controls
{
    public partial class VersionDetailsControl : global::Microsoft.Maui.Controls.ContentView
    {
        /// <summary>
        /// The default is null, and TwoWay is the default mode, so a binding with no explicit mode
        /// also writes changes back to its source.
        /// </summary>
        public static readonly global::Microsoft.Maui.Controls.BindableProperty VersionNumberProperty =
            global::Microsoft.Maui.Controls.BindableProperty.Create("VersionNumber", typeof(string), typeof(CashCalculatorControl), default(string), defaultBindingMode: global::Microsoft.Maui.Controls.BindingMode.TwoWay, propertyChanged: VersionNumberPropertyChanged);

        public VersionDetailsControl()
        {
            InitializeComponent();
        }

        private static void VersionNumberPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
        }

        /// <summary>
        /// This wraps GetValue and SetValue, so XAML bindings and code read and write the same
        /// stored value.
        /// </summary>
        public string VersionNumber
        {
            get => (string)GetValue(VersionNumberProperty);
            set => SetValue(VersionNumberProperty, value);
        }
    }
}
