using Microsoft.Maui.Layouts;
using Syncfusion.Drawing;
using Syncfusion.Pdf.Grid;
using SizeF = Syncfusion.Drawing.SizeF;
using UIColor = Syncfusion.Drawing.Color;
using PdfColor = Syncfusion.Pdf.Graphics.PdfColor;

namespace PrinoVex.PdfReports
{
    public class CheckBoxCanteenDetails
    {
        /// <summary>
        /// Starts unticked until SetIsChecked runs.
        /// </summary>
        private bool _isChecked = false;

        private SizeF _viewSize;

        /// <summary>
        /// Static accessors take the instance explicitly; first and third are passed by reference
        /// but never read or written here.
        /// </summary>
        /// <summary>Where the row's mark goes: the row's width and the height of its text line.</summary>
        public SizeF Position { get => _viewSize; set => _viewSize = value; }

        public bool Checked { get => _isChecked; set => _isChecked = value; }

        private static SizeF GetViewSize(ref int first, ref int state, ref int third, CheckBoxCanteenDetails target)
        {
            SizeF size = target._viewSize;
            state = 0;
            return size;
        }

        private static void SetViewSize(ref int first, ref int state, ref int third, CheckBoxCanteenDetails target, SizeF value)
        {
            target._viewSize = value;
            state = 0;
        }

        private static void SetIsChecked(ref int first, ref int state, ref int third, CheckBoxCanteenDetails target, bool value)
        {
            target._isChecked = value;
            state = 0;
        }

        private static bool GetIsChecked(ref int first, ref int state, ref int third, CheckBoxCanteenDetails target)
        {
            bool isChecked = target._isChecked;
            // Unlike the other three accessors, which set state to 0, this getter sets it to 1;
            // callers reading state can tell a checked-flag read apart.
            state = 1;
            return isChecked;
        }
    }
}
