/*
 * A content view whose visual content is built from its paired XAML when the constructor calls
 * InitializeComponent.
 */
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;

namespace PrinoVex.Controls
{
    public partial class VersionControl : global::Microsoft.Maui.Controls.ContentView
    {
        public VersionControl()
        {
            InitializeComponent();
        }
    }
}
