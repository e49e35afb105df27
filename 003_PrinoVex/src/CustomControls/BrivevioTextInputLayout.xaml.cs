/*
 * Builds this SfTextInputLayout subclass from its XAML markup at construction.
 */
using Microsoft.Maui.Controls.Xaml;
using Syncfusion.Maui.Core;

namespace PrinoVex.CustomControls
{
    public partial class BrivevioTextInputLayout : SfTextInputLayout
    {
        private static nint[] methodTable;

        private static void LoadLayout(ref int branch, ref int step, ref int reserved, BrivevioTextInputLayout layout)
        {
            // Loads the XAML tied to the BrivevioTextInputLayout type into this instance, so the
            // elements and properties declared there exist once the constructor returns.
            Microsoft.Maui.Controls.Xaml.Extensions.LoadFromXaml(layout, typeof(BrivevioTextInputLayout));
            step = 0;
        }

        static BrivevioTextInputLayout() => InitializeMethodTable();

        private static void InitializeMethodTable() => methodTable = [];

        public BrivevioTextInputLayout()
        {
            int branch = 0, step = 0, reserved = 0;
            LoadLayout(ref branch, ref step, ref reserved, this);
        }
    }
}
