using PrinoVex.Models;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Graphics.Platform;
using System;
using System.Diagnostics.CodeAnalysis;
using IImage = Microsoft.Maui.Graphics.IImage;

namespace PrinoVex.Helpers;
public static class ConversionHelper
{
    public static ImageSource ConvertBase64ToImage(string? base64String)
    {
        // Null or empty input gives the placeholder image; undecodable base64 is logged and also
        // gives the placeholder.
        if (string.IsNullOrEmpty(base64String))
        {
            return PrinoVex.Core.Engine.NoPersonImage;
        }

        var imageSource = default(ImageSource);
        try
        {
            var imageStream = new MemoryStream(Convert.FromBase64String(base64String));
            imageSource = ImageSource.FromStream(() =>
            {
                // The factory can be called more than once, so each call gets a fresh stream over
                // a copy of the decoded bytes rather than a shared, already-read one.
                var memoryStream = new MemoryStream(imageStream.ToArray());

                return memoryStream;
            });
        }
        catch (Exception exception)
        {
            App.Engine.Logger.LogError(exception, "");
            imageSource = PrinoVex.Core.Engine.NoPersonImage;
        }

        return imageSource;
    }

    public static IImage? ConvertBase64ToPlatformImage(string base64String)
    {
        // Null or empty input, or undecodable data, gives null rather than the placeholder.
        if (string.IsNullOrEmpty(base64String))
        {
            return null;
        }

        var returnImage = default(IImage);
        try
        {
            var imageStream = new MemoryStream(Convert.FromBase64String(base64String));
            returnImage = PlatformImage.FromStream(new MemoryStream(imageStream.ToArray()));
        }
        catch (Exception exception)
        {
            App.Engine.Logger.LogError(exception, "");
            returnImage = null;
        }

        return returnImage;
    }

    public static string ConvertStreamToBase64String(MemoryStream thestream)
    {
        var streamimage = System.Convert.ToBase64String(thestream.ToArray());
        return streamimage;
    }

    public static string ConvertFileToBase64String(string filePath)
    {
        if (string.IsNullOrEmpty(filePath))
        {
            return string.Empty;
        }

        // Returns an empty string for a blank path or a file that does not exist; read errors are
        // not caught.
        if (!File.Exists(filePath))
        {
            return string.Empty;
        }

        string stringToken;
        using (var memoryStream = new MemoryStream(File.ReadAllBytes(filePath)))
        {
            stringToken = Convert.ToBase64String(memoryStream.ToArray());
        }

        return stringToken;
    }

    public static string SaveBase64AsPdfFile(string base64String)
    {
        if (string.IsNullOrEmpty(base64String))
        {
            return string.Empty;
        }

        var filePath = string.Empty;
        try
        {
            var memoryStream = new MemoryStream(Convert.FromBase64String(base64String));
            // A new GUID name per call keeps saves from overwriting each other.
            filePath = Path.Combine(PrinoVex.Core.Engine.GetPdfPath, $"{Guid.NewGuid()}.pdf");
            using (var fileStream = new FileStream(filePath, FileMode.Create, FileAccess.Write))
            {
                memoryStream.CopyTo(fileStream);
                return filePath;
            }
        }
        catch (Exception exception)
        {
            App.Engine.Logger.LogError(exception, "");
        }

        // After a failure this can still hold the generated path even though the file may be
        // missing or partial.
        return filePath;
    }

    /// <summary>
    /// Any range type not listed maps to "niet geschoten".
    /// </summary>
    public static string GetRangeTypeName(EnumRangeType rangeType) => rangeType switch
    {
        EnumRangeType.Geweer_Baan => "geweerbaan",
        EnumRangeType.Particuliere_Baan => "geweerbaan 15mtr",
        EnumRangeType.Pistool_Baan => "pistoolbaan",
        _ => "niet geschoten"
    };
}
