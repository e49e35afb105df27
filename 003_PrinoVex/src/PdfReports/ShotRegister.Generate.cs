namespace PrinoVex.PdfReports
{
    internal partial class ShotRegister
    {
        /// <summary>The day's register (Initialize) on a new page of the document, as the end of day adds it.</summary>
        public System.Threading.Tasks.Task<Syncfusion.Pdf.PdfPage> GenerateFromForm(Syncfusion.Pdf.PdfDocument document, System.DateTime date) => Initialize(document, date);

        /// <summary>The range's name as the register prints it (ConversionHelper.GetRangeTypeName).</summary>
        private static string RangeTypeToString(PrinoVex.Models.EnumRangeType rangeType) => PrinoVex.Helpers.ConversionHelper.GetRangeTypeName(rangeType);
    }
}
