// Stand-in for Syncfusion.Pdf.Security: passwords and permissions, applied through PDFsharp's
// security settings when the document is saved.
using XDocument = PdfSharp.Pdf.PdfDocument;

namespace Syncfusion.Pdf.Security;

public enum PdfEncryptionKeySize { Key40Bit, Key128Bit, Key256Bit }
public enum PdfEncryptionAlgorithm { RC4, AES }
public enum PdfEncryptionOptions { EncryptAllContents, EncryptAllContentsExceptMetadata, EncryptOnlyAttachments }

[Flags]
public enum PdfPermissionsFlags
{
    Default = 0, Print = 4, EditContent = 8, CopyContent = 16, EditAnnotations = 32, FillFields = 256,
    AccessibilityCopyContent = 512, AssembleDocument = 1024, FullQualityPrint = 2048,
}

public partial class PdfSecurity
{
    public PdfEncryptionKeySize KeySize { get; set; } = PdfEncryptionKeySize.Key128Bit;
    public PdfEncryptionAlgorithm Algorithm { get; set; } = PdfEncryptionAlgorithm.RC4;
    public PdfEncryptionOptions EncryptionOptions { get; set; }
    public PdfPermissionsFlags Permissions { get; set; } = PdfPermissionsFlags.Default;
    public string OwnerPassword { get; set; } = "";
    public string UserPassword { get; set; } = "";

    internal void Apply(XDocument document)
    {
        if (OwnerPassword.Length == 0 && UserPassword.Length == 0) return;
        var settings = document.SecuritySettings;
        if (UserPassword.Length > 0) settings.UserPassword = UserPassword;
        settings.OwnerPassword = OwnerPassword.Length > 0 ? OwnerPassword : UserPassword;
        if (KeySize == PdfEncryptionKeySize.Key256Bit) document.SecurityHandler.SetEncryptionToV5();
        if (Permissions == PdfPermissionsFlags.Default) return;
        settings.PermitPrint = Permissions.HasFlag(PdfPermissionsFlags.Print);
        settings.PermitFullQualityPrint = Permissions.HasFlag(PdfPermissionsFlags.FullQualityPrint);
        settings.PermitModifyDocument = Permissions.HasFlag(PdfPermissionsFlags.EditContent);
        settings.PermitExtractContent = Permissions.HasFlag(PdfPermissionsFlags.CopyContent);
        settings.PermitAnnotations = Permissions.HasFlag(PdfPermissionsFlags.EditAnnotations);
        settings.PermitFormsFill = Permissions.HasFlag(PdfPermissionsFlags.FillFields);
        settings.PermitAssembleDocument = Permissions.HasFlag(PdfPermissionsFlags.AssembleDocument);
    }
}
