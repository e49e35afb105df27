using PrinoVex.Models;
using Syncfusion.Pdf;

namespace PrinoVex.Helpers;

public partial class PdfHelper
{
    /// <summary>
    /// The weapon's club number, make, model, calibre and registration; returns the offset below it.
    /// </summary>
    public async Task<float> WeaponDetails(PdfDocument pdfDocument, float yOffset, PdfSection pdfSection, PdfPage pdfPage, WeaponsModel weapon)
    {
        LabelValueRow(pdfPage, ref yOffset, "Clubnummer:", weapon?.WeaponClubNumber.ToString());
        LabelValueRow(pdfPage, ref yOffset, "Merk en model:", weapon?.WeaponVendor + " " + weapon?.WeaponModel);
        LabelValueRow(pdfPage, ref yOffset, "Kaliber:", weapon?.CaliberName);
        LabelValueRow(pdfPage, ref yOffset, "Registratie:", weapon?.WeaponRegistration);
        EmptyRow(pdfPage, ref yOffset);
        return yOffset;
    }
}
