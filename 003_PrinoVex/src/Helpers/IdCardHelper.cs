using System.Collections.ObjectModel;
using System.Globalization;
using Azure;
using Azure.AI.Vision.ImageAnalysis;
using Microsoft.Extensions.Logging;
using PrinoVex.Models;

namespace PrinoVex.Helpers;

/// <summary>
/// Reading an ID document for the introducee enrolment (EnrollMemberIntroduceePage): the text of the
/// photo through the image analysis, the template the read rows match, check digits and dates of the
/// machine-readable row. The dates are read here, where the page asked a cloud service for them.
/// </summary>
public static class IdCardHelper
{
    // The files the page keeps the images of the card it read under.
    public const string ANEWIDIMAGE = "id_card.jpg";
    public const string ANEWIDSTREAM = "id_card_cropped.jpg";
    public const string PASSPORTIMAGE = "passport.jpg";
    public const string PASSPORTHEADERIMAGE = "passport_header.jpg";
    public const string PASSORTHEADERSTREAM = "passport_header_cropped.jpg";

    private static readonly string[] DateFormats = ["dd-MM-yyyy", "d-M-yyyy", "dd/MM/yyyy", "d/M/yyyy", "dd.MM.yyyy", "ddMMyyyy", "yyMMdd", "yyyy-MM-dd"];

    /// <summary>The machine-readable value of a character: digits as such, letters from 10 on, the filler '&lt;' 0; -1 for any other.</summary>
    private static int CharacterValue(char c) => c switch
    {
        >= '0' and <= '9' => c - '0',
        >= 'A' and <= 'Z' => c - 'A' + 10,
        >= 'a' and <= 'z' => c - 'a' + 10,
        '<' => 0,
        _ => -1,
    };

    /// <summary>The check digit of a machine-readable field (weights 7, 3, 1); isValid is false when a character has no value.</summary>
    public static string GetCheckDigit(string text, out bool isValid)
    {
        int sum = 0;
        int[] weights = [7, 3, 1];
        isValid = true;
        for (int i = 0; i < text.Length; i++)
        {
            int value = CharacterValue(text[i]);
            if (value < 0)
            {
                isValid = false;
                continue;
            }
            sum += value * weights[i % 3];
        }
        return (sum % 10).ToString(CultureInfo.InvariantCulture);
    }

    public static string GetCheckDigit(string text) => GetCheckDigit(text, out _);

    /// <summary>The row with the gaps the reading left closed.</summary>
    public static string IdFieldFormat(string text) => (text ?? string.Empty).Replace(" ", string.Empty);

    /// <summary>A document number: nine letters and digits.</summary>
    public static bool IsValidId(string id) => id.Length == 9 && id.All(char.IsLetterOrDigit);

    public static bool IsValidDateFormat(string text, string countryCode) => TryParseDate(text, out _);

    private static bool TryParseDate(string text, out DateTime date)
        => DateTime.TryParseExact((text ?? string.Empty).Trim(), DateFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out date);

    /// <summary>The date in the text, as "yyyy-MM-dd" in Data; "error" when the text holds none.</summary>
    public static Task<DateParseResponse> UseAIToExtractDate(string countryCode, string text)
    {
        bool found = TryParseDate(text, out DateTime date);
        return Task.FromResult(new DateParseResponse { dt = date, Data = found ? date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) : "error" });
    }

    public static DateTime ParseCountryDate(string data, string countryCode)
        => TryParseDate(data, out DateTime date) ? date : DateTime.MinValue;

    /// <summary>The row's birth date (yyMMdd) and document number as written in the row; null when the date is unreadable.</summary>
    public static Task<IdRowNormalized?> UseAIToExtractDateAndNormalizeId(string countryCode, string dateText, string idRow2)
    {
        if (!TryParseDate(dateText, out DateTime date) || idRow2.Length < 9)
            return Task.FromResult<IdRowNormalized?>(null);
        return Task.FromResult<IdRowNormalized?>(new IdRowNormalized(date.ToString("yyMMdd", CultureInfo.InvariantCulture), IdFieldFormat(idRow2.Substring(0, 9))));
    }

    /// <summary>
    /// Reads the text of the photo at path: each line goes to imageDetails, the machine-readable rows
    /// (with '&lt;' fillers) to details. 0 when rows were read, 3 (try again) when none, 1 when the
    /// photo could not be read.
    /// </summary>
    public static async Task<int> PerformImageProcessing(ILogger log, string path, ObservableCollection<string> details, ObservableCollection<string> imageDetails)
    {
        try
        {
            var client = new ImageAnalysisClient(new Uri("https://vision-service.example/"), new AzureKeyCredential("<AZURE_VISION_KEY>"));
            Response<ImageAnalysisResult> response = await client.AnalyzeAsync(BinaryData.FromBytes(await File.ReadAllBytesAsync(path)), VisualFeatures.Read);
            foreach (DetectedTextLine line in response.Value.Read?.Blocks.SelectMany(b => b.Lines) ?? [])
            {
                imageDetails.Add(line.Text);
                if (line.Text.Contains('<'))
                    details.Add(line.Text);
            }
            return details.Count > 0 ? 0 : 3;
        }
        catch (Exception ex)
        {
            log.LogError(ex, "The ID photo {path} could not be read", path);
            return 1;
        }
    }

    /// <summary>The template whose document number stands in a read row, or whose country code does; null when none.</summary>
    public static Task<IdCardDataModel?> DetectIdCardFromOcr(ILogger log, ObservableCollection<string> imageDetails, ObservableCollection<string> details, IEnumerable<IdCardDataModel> templates)
    {
        List<string> rows = details.Select(IdFieldFormat).ToList();
        IdCardDataModel? card = templates.FirstOrDefault(t => t.IdTemplateFieldModelList.Any(f => f.IdentityFieldType == IdentityFieldTypes.Id && rows.Any(r => r.Contains(IdFieldFormat(f.FieldValue)))))
            ?? templates.FirstOrDefault(t => !string.IsNullOrEmpty(t.CountryCode) && rows.Any(r => r.Contains(t.CountryCode)));
        if (card == null)
            log.LogInformation("No ID card template matches the {count} rows read", rows.Count);
        return Task.FromResult(card);
    }
}

/// <summary>The birth date and document number of an ID row, normalised.</summary>
public record IdRowNormalized(string DateNormalized, string IdIdNormalized);
