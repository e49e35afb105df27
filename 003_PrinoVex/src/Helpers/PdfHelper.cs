/*
 * Lays out the parts of PDF documents with Syncfusion, such as headers, footers, text rows,
 * columns, lines and photos, and encrypts them with random passwords. Most row helpers follow one
 * pattern: they build a left, top, word-wrapping string format with paginating layout, draw a text
 * element at the given x and the current yOffset, and then add the rounded height of the drawn
 * bounds to the caller's yOffset. A page is therefore built by calling them in order with the same
 * ref variable. The header and footer go into the document templates instead of the body flow.
 * Column cells share the _columnX field between calls, and fonts are loaded again from an embedded
 * Helvetica resource each time one is requested.
 */
using System.Reflection;
using System.Security.Cryptography;
using Microsoft.Extensions.Logging;
using Microsoft.AspNetCore.Identity;
using Microsoft.Maui.Storage;
using PrinoVex.Models;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf.Parsing;
using Syncfusion.Pdf.Security;
using PointF = Syncfusion.Drawing.PointF;
using RectangleF = Syncfusion.Drawing.RectangleF;
using SizeF = Syncfusion.Drawing.SizeF;

namespace PrinoVex.Helpers;

public partial class PdfHelper
{
    /// <summary>
    /// Reads Pages[0] for the width, so the document needs at least one page before this is called.
    /// The footer sits in the bottom template and not in the body flow, so yOffset comes back
    /// unchanged.
    /// </summary>
    public async Task<float> PrintFooter(PdfDocument pdfDocument, float yOffset)
    {
        // The footer takes the bounds of the bottom template (two 12-point lines across the page
        // when the document has none yet), and it is only applied once it is assigned back at the end.
        PdfPageTemplateElement footer = new(pdfDocument.Template.Bottom?.Bounds ?? new RectangleF(0, 0, pdfDocument.Pages[0].GetClientSize().Width, 24));
        PdfGraphics footerGraphics = footer.Graphics;
        PdfStringFormat centerFormat = new()
        {
            Alignment = PdfTextAlignment.Center, LineAlignment = PdfVerticalAlignment.Bottom, WordWrap = PdfWordWrapType.WordOnly
        };

        PdfTrueTypeFont fontBold = GetFontBold();
        // Both lines use center alignment with the anchor point at half the page width. The first
        // line is at y 0 and the second at y 12 inside the 24-point footer. When the club has no
        // e-mail address, FirstOrDefault gives null, which concatenates as nothing.
        footerGraphics.DrawString(
            App.Engine.ClubSettings.Name + "," + App.Engine.ClubSettings.Address + " " + App.Engine.ClubSettings.ZipCode +
            ", " + App.Engine.ClubSettings.City + ", e-mail " + (await App.Engine.GetClubEmailAddresses()).FirstOrDefault(),
            fontBold, PdfBrushes.Black,
            new PointF(pdfDocument.Pages[0].GetClientSize().Width / 2, 0), centerFormat);

        footer.Graphics.DrawString(
            App.Engine.ClubSettings.BankAccountNumber + ", t.n.v. " + App.Engine.ClubSettings.Name +
            ", KVK " + App.Engine.ClubSettings.ChamberOfCommerceNumber
            +", KNSA " + App.Engine.ClubSettings.KnsaNumber,
            fontBold, PdfBrushes.Black,
            new PointF(pdfDocument.Pages[0].GetClientSize().Width / 2, 12), centerFormat);
        pdfDocument.Template.Bottom = footer;
        return yOffset;
    }

    public static void PrintContributionHeader(PdfDocument pdfDocument, PdfSection section, ref float yOffset)
    {
        // Sizes the header from the section width. For a width of 595, scale is 1540 / 595 ≈
        // 2.588, so headerHeight is 397 / 2.588 ≈ 153.4.
        float scale = 1540f / section.PageSettings.Width;
        float headerHeight = 397f / scale;
        SizeF clientSize = pdfDocument.Pages[0].GetClientSize();
        PdfPageTemplateElement header = new(new RectangleF(0, 0, clientSize.Width, headerHeight));

        // Blocks on the async file open with .Result. The package stream is copied into a memory
        // stream before it is handed to PdfBitmap.
        Stream stream = FileSystem.OpenAppPackageFileAsync("raw_contributie_header.png").Result;
        MemoryStream memoryStream = new();
        stream.CopyTo(memoryStream);
        PdfImage img = new PdfBitmap(memoryStream);

        // Stretches the image to the full section width and the computed height, whatever the
        // image's own proportions are.
        header.Graphics.DrawImage(img, new PointF(0, 0),
            new SizeF(section.PageSettings.Width, headerHeight));

        pdfDocument.Template.Top = header;

        // Moves the caller's yOffset past the header height so that body content starts below it.
        yOffset += headerHeight;
    }

    public void TitleRow(PdfPage page, ref float yOffset, string text)
    {
        PdfStringFormat format = new()
        {
            Alignment = PdfTextAlignment.Left, LineAlignment = PdfVerticalAlignment.Top, WordWrap = PdfWordWrapType.Word
        };
        PdfLayoutFormat layoutFormat = new()
        {
            Break = PdfLayoutBreakType.FitPage,
            Layout = PdfLayoutType.Paginate
        };

        PdfTextElement titleElement = new()
        {
            StringFormat = format, Text = text, Font = GetUserRedFont(24), Brush = PdfBrushes.Red
        };
        // Centres by hand: with a client width of 515 and a measured text width of 115, the text
        // starts at x 515/2 − 115/2 = 200. The format itself stays left-aligned.
        SizeF textSize = titleElement.Font.MeasureString(text);
        SizeF clientSize = page.Graphics.ClientSize;
        RectangleF bound = titleElement.Draw(page,
            new RectangleF(new PointF(clientSize.Width / 2 - textSize.Width / 2, yOffset), page.Graphics.ClientSize), layoutFormat).Bounds;
        // Convert.ToInt32 of Math.Round uses banker's rounding, so a drawn height of 12.5 advances
        // 12 and 13.5 advances 14. Each advance is a whole number of points.
        int height = Convert.ToInt32(Math.Round(bound.Bottom - yOffset));
        yOffset += height;
    }

    public static void SubTitleRow(PdfPage page, ref float yOffset, string text)
    {
        PdfStringFormat format = new()
        {
            Alignment = PdfTextAlignment.Left, LineAlignment = PdfVerticalAlignment.Top, WordWrap = PdfWordWrapType.Word
        };
        PdfLayoutFormat layoutFormat = new()
        {
            Break = PdfLayoutBreakType.FitPage,
            Layout = PdfLayoutType.Paginate
        };

        // Uses a built-in Helvetica 13-point bold underlined font, with no embedded font stream.
        PdfTextElement titleElement = new() { StringFormat = format, Text = text };
        titleElement.Font = new PdfStandardFont(PdfFontFamily.Helvetica, 13, PdfFontStyle.Bold | PdfFontStyle.Underline);
        SizeF textSize = titleElement.Font.MeasureString(text);
        SizeF clientSize = page.Graphics.ClientSize;
        RectangleF bound = titleElement.Draw(page,
            new RectangleF(new PointF(clientSize.Width / 2 - textSize.Width / 2, yOffset), page.Graphics.ClientSize), layoutFormat).Bounds;
        int height = Convert.ToInt32(Math.Round(bound.Bottom - yOffset));
        yOffset += height;
    }

    public static void DrawHeader(PdfPage page, string text, float x, ref float yOffset)
    {
        PdfGraphics graphics = page.Graphics;
        PdfFont font = new PdfStandardFont(PdfFontFamily.Helvetica, 13, PdfFontStyle.Bold | PdfFontStyle.Underline);
        graphics.DrawString(text, font, PdfBrushes.Black, new PointF(x, yOffset));
        // Advances a fixed 16 points, whatever the text, and does not measure the drawn height.
        yOffset += 16;
    }

    public void LabelTextRow(PdfPage page, ref float yOffset, string label, string text)
    {
        PdfStringFormat format = new()
        {
            Alignment = PdfTextAlignment.Left, LineAlignment = PdfVerticalAlignment.Top, WordWrap = PdfWordWrapType.Word
        };
        PdfLayoutFormat layoutFormat = new()
        {
            Break = PdfLayoutBreakType.FitPage,
            Layout = PdfLayoutType.Paginate
        };

        PdfTextElement labelElement = new() { StringFormat = format, Text = label, Font = GetFontBold(10) };
        SizeF labelSize = labelElement.Font.MeasureString(label);
        RectangleF bound = labelElement.Draw(page,
            new RectangleF(new PointF(0, yOffset), page.Graphics.ClientSize), layoutFormat).Bounds;
        // Only the label's drawn height moves yOffset. A value that wraps onto more lines than the
        // label can overlap the next row.
        int height = Convert.ToInt32(Math.Round(bound.Bottom - yOffset));

        PdfTextElement textElement = new() { StringFormat = format, Text = text, Font = GetFont(10) };
        // The text starts exactly at the label's single-line measured width, with no gap between
        // the two.
        textElement.Draw(page, new RectangleF(new PointF(labelSize.Width, yOffset), page.Graphics.ClientSize), layoutFormat);
        yOffset += height;
    }

    public void LabelValueRow(PdfPage page, ref float yOffset, string label, string value, bool newLine = true)
    {
        // Null label or value becomes empty, so the whitespace checks below skip it instead of
        // failing.
        label ??= string.Empty;
        value ??= string.Empty;

        PdfStringFormat format = new()
        {
            Alignment = PdfTextAlignment.Left, LineAlignment = PdfVerticalAlignment.Top, WordWrap = PdfWordWrapType.Word
        };
        PdfLayoutFormat layoutFormat = new()
        {
            Break = PdfLayoutBreakType.FitPage,
            Layout = PdfLayoutType.Paginate
        };

        PdfTextElement element = new();
        SizeF labelSize = default;
        PdfTextLayoutResult? result = null;
        float spacing = 0;

        // The label is red at x 0. Drawing it also sets spacing to 5, so a value without a label
        // starts at x 0 with no gap.
        if (!string.IsNullOrWhiteSpace(label))
        {
            spacing = 5;
            element.StringFormat = format;
            element.Text = label;
            element.Font = GetFont(10);
            element.Brush = PdfBrushes.Red;
            labelSize = element.Font.MeasureString(label);
            result = element.Draw(page, new RectangleF(new PointF(0, yOffset), page.Graphics.ClientSize), layoutFormat);
        }

        if (!string.IsNullOrWhiteSpace(value))
        {
            element = new PdfTextElement
            {
                StringFormat = format, Text = value, Font = GetFont(10), Brush = PdfBrushes.Black
            };
            // When a value is drawn, its result replaces the label's, so the row height follows
            // the value. For example, a value wrapping to two lines gives that two-line height.
            result = element.Draw(page,
                new RectangleF(new PointF(labelSize.Width + spacing, yOffset), page.Graphics.ClientSize), layoutFormat);
        }

        // When both label and value are blank, nothing is drawn and yOffset stays where it was.
        // With newLine false, the next call draws on the same line.
        if (result != null)
        {
            int height = Convert.ToInt32(Math.Round(result.Bounds.Bottom - yOffset));
            if (newLine) yOffset += height;
        }
    }

    public void RightTextRow(PdfPage page, ref float yOffset, string text)
    {
        PdfStringFormat format = new()
        {
            Alignment = PdfTextAlignment.Left, LineAlignment = PdfVerticalAlignment.Top, WordWrap = PdfWordWrapType.Word
        };
        PdfLayoutFormat layoutFormat = new()
        {
            Break = PdfLayoutBreakType.FitPage,
            Layout = PdfLayoutType.Paginate
        };

        PdfTextLayoutResult? result = null;
        if (!string.IsNullOrWhiteSpace(text))
        {
            PdfTextElement element = new()
            {
                StringFormat = format, Text = text, Font = GetFont(10), Brush = PdfBrushes.Black
            };
            SizeF textSize = element.Font.MeasureString(text);
            SizeF clientSize = page.Graphics.ClientSize;
            result = element.Draw(page,
                new RectangleF(new PointF(clientSize.Width - textSize.Width, yOffset), page.Graphics.ClientSize), layoutFormat);
        }

        if (result != null)
        {
            int height = Convert.ToInt32(Math.Round(result.Bounds.Bottom - yOffset));
            yOffset += height;
        }
    }

    public void FootNoteRow(PdfPage page, ref float yOffset, string text)
    {
        PdfStringFormat format = new();
        format.Alignment = PdfTextAlignment.Left;
        format.LineAlignment = PdfVerticalAlignment.Top;
        format.WordWrap = PdfWordWrapType.Word;
        PdfLayoutFormat layoutFormat = new();
        layoutFormat.Break = PdfLayoutBreakType.FitPage;
        layoutFormat.Layout = PdfLayoutType.Paginate;

        // Uses the 8-point bold footer font for small print in the body, not in the template.
        PdfTextElement element = new()
        {
            StringFormat = format, Text = text, Font = GetFontFooterSmall(), Brush = PdfBrushes.Black
        };
        RectangleF bound = element.Draw(page,
            new RectangleF(new PointF(0, yOffset), page.Graphics.ClientSize), layoutFormat).Bounds;
        int height = Convert.ToInt32(Math.Round(bound.Bottom - yOffset));
        yOffset += height;
    }

    public void UnderlineTextRow(PdfPage page, ref float yOffset, string text, bool newLine = true, bool bold = false)
    {
        PdfStringFormat format = new()
        {
            Alignment = PdfTextAlignment.Left, LineAlignment = PdfVerticalAlignment.Top, WordWrap = PdfWordWrapType.Word
        };
        PdfLayoutFormat layoutFormat = new()
        {
            Break = PdfLayoutBreakType.FitPage,
            Layout = PdfLayoutType.Paginate
        };

        PdfTextElement element = new() { StringFormat = format, Text = text };
        element.Font = bold ? GetFontUnderlineBold() : GetFontUnderline();
        RectangleF bound = element.Draw(page,
            new RectangleF(new PointF(0, yOffset), page.Graphics.ClientSize), layoutFormat).Bounds;
        int height = Convert.ToInt32(Math.Round(bound.Bottom - yOffset));
        // With newLine false the underlined text is drawn, but the caller's offset stays on the
        // same line.
        if (newLine) yOffset += height;
    }

    public SizeF NormalTextRow(PdfPage page, ref float yOffSet, string text, bool newLine = true, bool bold = false, int size = 10)
    {
        PdfStringFormat normalFormat = new()
        {
            Alignment = PdfTextAlignment.Left, LineAlignment = PdfVerticalAlignment.Top, WordWrap = PdfWordWrapType.Word
        };
        PdfLayoutFormat layoutFormat = new()
        {
            Break = PdfLayoutBreakType.FitPage,
            Layout = PdfLayoutType.Paginate
        };

        PdfTextElement textElement = new() { StringFormat = normalFormat, Text = text };
        textElement.Font = bold ? GetFontBold(size) : GetFont(size);
        RectangleF resultBound = textElement.Draw(page,
            new RectangleF(new PointF(0, yOffSet), page.Graphics.ClientSize), layoutFormat).Bounds;
        int height = Convert.ToInt32(Math.Round(resultBound.Bottom - yOffSet));

        if (newLine) yOffSet += height;
        // Returns the single-line measured size of the text, not the wrapped bounds that were
        // drawn.
        return textElement.Font.MeasureString(text);
    }

    public SizeF CenterTextRow(PdfPage page, ref float yOffSet, string text, bool newLine = true, bool bold = false, int size = 10)
    {
        // Centres within the full client width through the string format. LineAlignment is left at
        // its default.
        PdfStringFormat centerFormat = new()
        {
            Alignment = PdfTextAlignment.Center, WordWrap = PdfWordWrapType.Word
        };
        PdfLayoutFormat layoutFormat = new()
        {
            Break = PdfLayoutBreakType.FitPage,
            Layout = PdfLayoutType.Paginate
        };

        PdfTextElement textElement = new() { StringFormat = centerFormat, Text = text };
        textElement.Font = bold ? GetFontBold(size) : GetFont(size);
        RectangleF resultBound = textElement.Draw(page,
            new RectangleF(new PointF(0, yOffSet), page.Graphics.ClientSize), layoutFormat).Bounds;
        int height = Convert.ToInt32(Math.Round(resultBound.Bottom - yOffSet));

        if (newLine) yOffSet += height;
        return textElement.Font.MeasureString(text);
    }

    public SizeF PrintData(PdfPage pdfPage, ref float yOffset, string text, float x, float fontSize = 10, PdfBrush? brush = null, bool newLine = true, bool bold = false, bool underline = false)
    {
        // A null brush falls back to black.
        if (brush == null) brush = PdfBrushes.Black;

        PdfStringFormat normalStringFormat = new()
        {
            Alignment = PdfTextAlignment.Left, LineAlignment = PdfVerticalAlignment.Top, WordWrap = PdfWordWrapType.Word
        };
        PdfLayoutFormat layoutFormat = new()
        {
            Break = PdfLayoutBreakType.FitPage,
            Layout = PdfLayoutType.Paginate
        };

        PdfTextElement element = new() { StringFormat = normalStringFormat, Text = text, Brush = brush };
        // Combines the bold and underline flags, so each can be switched on independently.
        element.Font = GetFont(fontSize, (bold ? PdfFontStyle.Bold : PdfFontStyle.Regular) | (underline ? PdfFontStyle.Underline : PdfFontStyle.Regular));
        RectangleF resultBound = element.Draw(pdfPage,
            new RectangleF(new PointF(x, yOffset), pdfPage.Graphics.ClientSize), layoutFormat).Bounds;
        int height = Convert.ToInt32(Math.Round(resultBound.Bottom - yOffset));

        // The returned size is the text's single-line measurement. Callers placing several cells
        // on one line can use its width to move x on.
        if (newLine) yOffset += height;
        return element.Font.MeasureString(text);
    }

    public SizeF EmptyRow(PdfPage page, ref float yOffset, int size = 10)
    {
        // Draws a single space so that the row advances by one line height of the given size.
        // EmptyLine below does exactly the same.
        return NormalTextRow(page, ref yOffset, " ", true, false, size);
    }

    public SizeF EmptyLine(PdfPage page, ref float yOffset, int size = 10)
    {
        return NormalTextRow(page, ref yOffset, " ", true, false, size);
    }

    /// <summary>
    /// A centred bold header line; returns the offset below it.
    /// </summary>
    public float HeaderTextRowCentered(PdfPage page, ref float yOffset, string text)
    {
        // Draws in the 13-point bold font through CenterTextRow, which also moves the ref yOffset.
        // The return value equals that updated offset.
        CenterTextRow(page, ref yOffset, text, true, true, 13);
        return yOffset;
    }

    /// <summary>
    /// Column cells are written left to right on one line, each at the running x and the given
    /// width; the cell that reaches the right edge of the page ends the line.
    /// </summary>
    private float _columnX;

    /// <summary>
    /// Both wrappers only read width and pass it on as a value. The ref never changes the caller's
    /// variable.
    /// </summary>
    public void BoldTextRow(PdfPage page, ref float yOffset, string text, ref float width) => ColumnCell(page, ref yOffset, text, width, true);

    public void RegularTextRow(PdfPage page, ref float yOffset, string text, ref float width) => ColumnCell(page, ref yOffset, text, width, false);

    private void ColumnCell(PdfPage page, ref float yOffset, string text, float width, bool bold)
    {
        // Draws without advancing yOffset, so all cells of a line share one baseline offset. Null
        // text is drawn as empty.
        PrintData(page, ref yOffset, text ?? string.Empty, _columnX, 10, null, false, bold);
        _columnX += width;
        // The line continues while the next x plus 10.5 is still left of the client width. For
        // example, with a width of 515, cells of 150 each reach x 450, and 460.5 < 515 keeps the
        // line open. One more cell of 100 gives 550, which resets x to 0 and moves yOffset down
        // one 10-point font height.
        if (_columnX + 10.5f < page.GetClientSize().Width) return;
        _columnX = 0;
        yOffset += GetFont(10).Height;
    }

    /// <summary>
    /// The member's name, number and address, and a line to sign on; returns the offset below it.
    /// </summary>
    public async Task<float> SignatureMemberDetails(PdfDocument pdfDocument, float yOffset, PdfSection pdfSection, PdfPage pdfPage, MemberData member)
    {
        // With a null member, each null-conditional yields null or an empty-looking string.
        // LabelValueRow then draws just the label. The address join gives only spaces, which is
        // also treated as blank.
        LabelValueRow(pdfPage, ref yOffset, "Naam:", member?.FullName);
        LabelValueRow(pdfPage, ref yOffset, "Lidnummer:", member?.Lid_nr.ToString());
        LabelValueRow(pdfPage, ref yOffset, "Adres:", member?.Adres + " " + member?.PC + " " + member?.Woonplaats);
        // Stamps the current local time in day-month-year hours:minutes form.
        LabelValueRow(pdfPage, ref yOffset, "Datum:", DateTime.Now.ToString("dd-MM-yyyy HH:mm"));
        EmptyRow(pdfPage, ref yOffset);
        // The underscores are drawn as the value, giving a line to sign on after the label.
        LabelValueRow(pdfPage, ref yOffset, "Handtekening:", "____________________________________");
        EmptyRow(pdfPage, ref yOffset);
        return yOffset;
    }

    public static void PrintLines(PdfPage page, ref float yOffset)
    {
        // The line sits 5 points below the current offset across the full client width. The offset
        // then moves 10 points, leaving the line centred in that gap.
        PointF point1 = new(0, yOffset + 5);
        SizeF size = page.Graphics.ClientSize;
        PdfLine line = new(point1, new PointF(size.Width, yOffset + 5));
        yOffset += 10;
        // The line already holds page coordinates, so it is drawn with a zero offset.
        line.Draw(page, PointF.Empty);
    }

    /// <summary>
    /// The photo arrives as a base64 string and is drawn scaled into the given bounds. Decoding or
    /// image errors, including a null string, are caught and logged, and nothing is drawn.
    /// </summary>
    public static async void PrintPassportPhoto(PdfPage page, RectangleF bound, string memberFoto)
    {
        try
        {
            PdfGraphics graphics = page.Graphics;
            using MemoryStream imageMemoryStream = new(Convert.FromBase64String(memberFoto));
            PdfBitmap image = new(imageMemoryStream);
            graphics.DrawImage(image, bound);
        }
        catch (Exception e)
        {
            App.Engine.Logger.LogError(e, "");
        }
    }

    /// <summary>
    /// Same decoding and drawing as the passport photo, under a different name, for a new page.
    /// </summary>
    public static async void PrintMemberPhoto(PdfPage page, RectangleF bound, string memberFoto)
    {
        try
        {
            PdfGraphics graphics = page.Graphics;
            using MemoryStream imageMemoryStream = new(Convert.FromBase64String(memberFoto));
            PdfBitmap image = new(imageMemoryStream);
            graphics.DrawImage(image, bound);
        }
        catch (Exception e)
        {
            App.Engine.Logger.LogError(e, "");
        }
    }

    /// <summary>
    /// Overload for a page of a loaded, existing PDF, so a photo can be placed on a document that
    /// was opened rather than created.
    /// </summary>
    public static async void PrintPassportPhoto(PdfLoadedPage page, RectangleF bound, string memberFoto)
    {
        try
        {
            PdfGraphics graphics = page.Graphics;
            using MemoryStream imageMemoryStream = new(Convert.FromBase64String(memberFoto));
            PdfBitmap image = new(imageMemoryStream);
            graphics.DrawImage(image, bound);
        }
        catch (Exception e)
        {
            App.Engine.Logger.LogError(e, "");
        }
    }

    public void ProtectDocument(PdfLoadedDocument pdfDocument)
    {
        // Sets 256-bit AES and encrypts everything except metadata. The only permissions granted
        // are printing and full-quality printing, so other operations need the owner password.
        PdfSecurity security = pdfDocument.Security;
        security.KeySize = PdfEncryptionKeySize.Key256Bit;
        security.Algorithm = PdfEncryptionAlgorithm.AES;
        security.EncryptionOptions = PdfEncryptionOptions.EncryptAllContentsExceptMetadata;
        security.Permissions = PdfPermissionsFlags.Print | PdfPermissionsFlags.FullQualityPrint;
        // The security settings come first, then a random owner password is set.
        SetOwnerPassword(pdfDocument);
    }

    /// <summary>
    /// Same settings as the overload above, for a document built in code and not loaded from a
    /// file.
    /// </summary>
    public void ProtectDocument(PdfDocument pdfDocument)
    {
        PdfSecurity security = pdfDocument.Security;
        security.KeySize = PdfEncryptionKeySize.Key256Bit;
        security.Algorithm = PdfEncryptionAlgorithm.AES;
        security.EncryptionOptions = PdfEncryptionOptions.EncryptAllContentsExceptMetadata;
        security.Permissions = PdfPermissionsFlags.Print | PdfPermissionsFlags.FullQualityPrint;
        SetOwnerPassword(pdfDocument);
    }

	public void SetOwnerPassword  (PdfLoadedDocument pdfDocument)
	{
		
		// Access document security
		PdfSecurity security = pdfDocument.Security;
        
		// Get password
		string password;

		// Sets a 30-character password with all four character classes and at least 4 distinct
		// characters.
		security.OwnerPassword = password = GenerateRandomPassword(new PasswordOptions
		{
			RequireDigit = true,
			RequiredLength = 30,
			RequiredUniqueChars = 4,
			RequireLowercase = true,
			RequireUppercase = true,
			RequireNonAlphanumeric = true,
		});
	}

	/// <summary>
	/// Same owner-password step for a document built in code.
	/// </summary>
	public void SetOwnerPassword(PdfDocument pdfDocument)
	{
		PdfSecurity security = pdfDocument.Security;
		string password;

		security.OwnerPassword = password = GenerateRandomPassword(new PasswordOptions
		{
			RequireDigit = true,
			RequiredLength = 30,
			RequiredUniqueChars = 4,
			RequireLowercase = true,
			RequireUppercase = true,
			RequireNonAlphanumeric = true,
		});
	}

	public static string SetUserPassword(PdfDocument pdfDocument)
	{
		PdfSecurity security = pdfDocument.Security;
		// The user password is needed to open the document and is generated with the same
		// 30-character options as the owner password.
		security.UserPassword = GenerateRandomPassword(new PasswordOptions
		{
			RequireDigit = true,
			RequiredLength = 30,
			RequiredUniqueChars = 4,
			RequireLowercase = true,
			RequireUppercase = true,
			RequireNonAlphanumeric = true,
		});
		// Returns a message with the generated password after two CRLF line breaks, ready to show
		// to the user.
		return "Password generated for opening the document: \r\n\r\n" + security.UserPassword;
	}

	/// <summary>
	/// Generates a random password based on the given options
	/// </summary>
	/// <param name="opts">Password options</param>
	/// <returns>The random generated password</returns>
	public static string GenerateRandomPassword(PasswordOptions? opts = null)
	{
		// With no options, the password is 8 characters long, with at least 4 distinct characters
		// and one of each class.
		if (opts == null) opts = new PasswordOptions()
		{
			RequiredLength = 8,
			RequiredUniqueChars = 4,
			RequireDigit = true,
			RequireLowercase = true,
			RequireNonAlphanumeric = true,
			RequireUppercase = true
		};
        
		string[] randomChars = new[]
		{
			"ABCDEFGHJKLMNOPQRSTUVWXYZ", // big letters
			"abcdefghijkmnopqrstuvwxyz", // small letters
			"0123456789",                // digits
			"!#^{}[]<>$?_-"              // non alphanumerics
		};
		var chars = new List<char>();
		// Each required class adds one character at a random index. The first insert into the
		// empty list goes to index 0 through NextRandom(0).
		if (opts.RequireUppercase)
			chars.Insert(NextRandom(chars.Count), 
				randomChars[0][NextRandom(randomChars[0].Length)]);

		if (opts.RequireLowercase)
			chars.Insert(NextRandom(chars.Count), 
				randomChars[1][NextRandom(randomChars[1].Length)]);

		if (opts.RequireDigit)
			chars.Insert(NextRandom(chars.Count), 
				randomChars[2][NextRandom(randomChars[2].Length)]);

		if (opts.RequireNonAlphanumeric)
			chars.Insert(NextRandom(chars.Count), 
				randomChars[3][NextRandom(randomChars[3].Length)]);

		// Each pass adds one character, so i tracks the length. The loop ends only when the length
		// is reached and the distinct count is met, so RequiredUniqueChars must not exceed 73.
		// With the 30/4 options, 4 class characters are placed and then 26 more.
		for (int i = chars.Count; i < opts.RequiredLength 
		                             || chars.Distinct().Count() < opts.RequiredUniqueChars; i++)
		{
			// Picks a set uniformly and then a character within it, so a character from the 10
			// digits is more likely than any given letter.
			string rcs = randomChars[NextRandom(randomChars.Length)];
			chars.Insert(NextRandom(chars.Count), 
				rcs[NextRandom(rcs.Length)]);
		}

		return new string(chars.ToArray());
	}

	private static int NextRandom(int maxExclusive)
	{
		// Draws from the cryptographic generator in the range 0 to maxExclusive − 1. A zero or
		// negative bound returns 0 and never calls GetInt32.
		return maxExclusive > 0 ? RandomNumberGenerator.GetInt32(maxExclusive) : 0;
	}

	/// <summary>
	/// Regular style at 18 points by default. The red color comes from the caller's brush, not from
	/// the font.
	/// </summary>
	public PdfTrueTypeFont GetUserRedFont(float fontSize=18)
	{
		// Opens the embedded Helvetica resource from the App assembly on each call, so every font
		// gets its own stream. A missing resource throws ApplicationException.
		Stream? fontStream = IntrospectionExtensions.GetTypeInfo(typeof(App)).Assembly.GetManifestResourceStream("PrinoVex.Resources.Fonts.Helvetica.ttf");
		if (fontStream == null)
			throw new ApplicationException(
				"Unable to load the helvetica.ttf in GetUserRedFont in the PdfHelper");
		return new PdfTrueTypeFont(fontStream, fontSize);
	}
	/// <summary>
	/// The only getter that takes both size and style. PrintData uses it to combine bold and
	/// underline.
	/// </summary>
	public PdfTrueTypeFont GetFont(float fontSize=10, PdfFontStyle fontStyle = PdfFontStyle.Regular)
		{
			Stream? fontStream = IntrospectionExtensions.GetTypeInfo(typeof(App)).Assembly.GetManifestResourceStream("PrinoVex.Resources.Fonts.Helvetica.ttf");
			if (fontStream == null)
				throw new ApplicationException(
					"Unable to load the helvetica.ttf in GetFont in the PdfHelper");
			return new PdfTrueTypeFont(fontStream, fontSize, fontStyle);
		}
		/// <summary>
		/// Fixed 8-point bold, used for footnote rows.
		/// </summary>
		public PdfTrueTypeFont GetFontFooterSmall()
		{
			Stream? fontStream = IntrospectionExtensions.GetTypeInfo(typeof(App)).Assembly.GetManifestResourceStream("PrinoVex.Resources.Fonts.Helvetica.ttf");
			if (fontStream == null)
				throw new ApplicationException(
					"Unable to load the helvetica.ttf in GetFontFooterSmall in the PdfHelper");
			return new PdfTrueTypeFont(fontStream, 8, PdfFontStyle.Bold);
		}
		/// <summary>
		/// Bold at the requested size, 10 by default. It is used for labels and bold column cells.
		/// </summary>
		public PdfTrueTypeFont GetFontBold(float fontSize=10)
		{
			Stream? fontStream = IntrospectionExtensions.GetTypeInfo(typeof(App)).Assembly.GetManifestResourceStream("PrinoVex.Resources.Fonts.Helvetica.ttf");
			if (fontStream == null)
				throw new ApplicationException(
					"Unable to load the helvetica.ttf in GetFontBold in the PdfHelper");
			return new PdfTrueTypeFont(fontStream, fontSize, PdfFontStyle.Bold);
		}
		/// <summary>
		/// Fixed 10-point underline, with no size parameter.
		/// </summary>
		public PdfTrueTypeFont GetFontUnderline()
		{
			Stream? fontStream = IntrospectionExtensions.GetTypeInfo(typeof(App)).Assembly.GetManifestResourceStream("PrinoVex.Resources.Fonts.Helvetica.ttf");
			if (fontStream == null)
				throw new ApplicationException(
					"Unable to load the helvetica.ttf in GetFontUnderline in the PdfHelper");
			return new PdfTrueTypeFont(fontStream, 10, PdfFontStyle.Underline);
		}
		/// <summary>
		/// Fixed 10-point bold and underline, chosen by UnderlineTextRow when bold is requested.
		/// </summary>
		public PdfTrueTypeFont GetFontUnderlineBold()
		{
			Stream? fontStream = IntrospectionExtensions.GetTypeInfo(typeof(App)).Assembly.GetManifestResourceStream("PrinoVex.Resources.Fonts.Helvetica.ttf");
			if (fontStream == null)
				throw new ApplicationException(
					"Unable to load the helvetica.ttf in GetFontUnderlineBold in the PdfHelper");
			return new PdfTrueTypeFont(fontStream, 10, PdfFontStyle.Bold | PdfFontStyle.Underline);
		}
}
