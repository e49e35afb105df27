namespace PrinoVex.PdfReports
{
    internal partial class ShotRegister
    {
        /// <summary>The range's name as the register prints it (ConversionHelper.GetRangeTypeName).</summary>
        private static string RangeTypeToString(PrinoVex.Models.EnumRangeType rangeType) => PrinoVex.Helpers.ConversionHelper.GetRangeTypeName(rangeType);
    }
}
