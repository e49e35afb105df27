using PrinoVex.Printers.Models;

namespace PrinoVex.Core
{
    internal partial class Engine
    {
        /// <summary>
        /// Hands a label to the label printer; false when no label printer is configured.
        /// </summary>
        public bool PrintLabel(PrintLabelData data)
        {
            if (_LabelPrinter == null)
                return false;

            _ = _LabelPrinter.Print(data, _CachedPrinterDetails);
            return true;
        }
    }
}
