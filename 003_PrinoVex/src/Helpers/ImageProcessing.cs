/*
 * Resizes photos by decoding them and re-encoding them at a fixed size with the Windows imaging
 * API, then saves the result to disk. A picked photo goes from GetVariables into a cache file,
 * then into base64. OptimizeBasae64Image picks the target size from the orientation and hands the
 * bytes to OptimizePhotoByteArray, which transcodes them. OptimizeBasae64ImageToImageFile writes
 * the resized bytes to one fixed file in an images folder.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Storage;
using Microsoft.Extensions.Logging;
using PrinoVex.Core;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Graphics.Imaging;
using Windows.Storage.Streams;
using Path = System.IO.Path;
using FileMode = System.IO.FileMode;

namespace PrinoVex.Helpers;

public static class ImageProcessing
{
    public static async Task<string> OptimizeBasae64Image(string base64Image, FotoHelper.eOrientation orientation)
    {
        // Blank input returns an empty string without decoding. Non-blank text that is not valid
        // base64 makes Convert.FromBase64String throw.
        if (string.IsNullOrWhiteSpace(base64Image))
        {
            return string.Empty;
        }
        else
        {
            byte[] imageData = Convert.FromBase64String(base64Image);
            MemoryStream stream = new(imageData);
            // Portrait is the default at 600x800, and only landscape swaps this to 800x600. Both
            // dimensions are forced, so the source aspect ratio is not kept.
            int width = 600;
            int height = 800;
            if (orientation == FotoHelper.eOrientation.landscape)
            {
                width = 800;
                height = 600;
            }
            using MemoryStream copystream = new(stream.ToArray());
            byte[] optimizedImageData = await OptimizePhotoByteArray(copystream.ToArray(), width, height);
            using MemoryStream optimizedStream = new(optimizedImageData);
            var result = Convert.ToBase64String(optimizedStream.ToArray());
            return result;
        }
    }

    public static async Task<string> OptimizeBasae64ImageToImageFile(string base64Image, FotoHelper.eOrientation orientation)
    {
        if (string.IsNullOrWhiteSpace(base64Image))
        {
            return string.Empty;
        }
        else
        {
            // The resize runs first, so the file written below holds the optimized bytes, not the
            // original ones.
            base64Image = await OptimizeBasae64Image(base64Image, orientation);
            byte[] imageData = Convert.FromBase64String(base64Image);
            MemoryStream stream = new(imageData);
            MemoryStream copystream = new(stream.ToArray());
            if (Directory.Exists(Path.Combine(Core.Engine.GetBrivevioPath, "images"))==false)
            {
                App.Engine.Logger.LogInformation("Creating images directory in BRIVEVIO path: {path}", Core.Engine.GetBrivevioPath);
                Directory.CreateDirectory(Path.Combine(Core.Engine.GetBrivevioPath, "images"));
            }
            // Every call uses the same file name, and StreamWriter with append false truncates the
            // file, so each call replaces the previous photo.
            string filename = Path.Combine(Core.Engine.GetBrivevioPath, "images", "snappedfoto.jpg");
            copystream.Seek(0, System.IO.SeekOrigin.Begin);

            using StreamWriter fileStream = new(filename, false);
            // The bytes go through BaseStream, so they bypass the writer's text encoding and the
            // JPEG stays byte-for-byte intact.
            copystream.CopyTo(fileStream.BaseStream);
            return filename;
        }
    }

    public static async Task<string> GetVariables(FileResult myPhoto, FotoHelper.eOrientation orientation)
    {
        // The cache copy is named after the picked file, so picking a file with the same name
        // reuses that path.
        var filePath = Path.Combine(FileSystem.CacheDirectory, myPhoto.FileName);

        using var sourceStream = await myPhoto.OpenReadAsync();
        using FileStream stream = File.OpenWrite(filePath);
        await sourceStream.CopyToAsync(stream);

        // The write handle is released here so the same path can be reopened for reading.
        stream.Close();
        using FileStream readStream = new FileStream(filePath, FileMode.Open, FileAccess.Read);

        using var memoryStream = new MemoryStream();
        readStream.CopyTo(memoryStream);

        var base64Image = ConversionHelper.ConvertStreamToBase64String(memoryStream);

        return await OptimizeBasae64ImageToImageFile(base64Image, orientation);
    }

    public async static Task<byte[]> OptimizePhotoByteArray(byte[] imageData, float width, float height)
    {
        // An empty array is returned as is, because the decoder cannot read it.
        if (imageData.Length == 0)
            return imageData;

        //compress
        using MemoryStream stream = new(imageData);
        Windows.Storage.Streams.IRandomAccessStream? fileStream = null;
        Windows.Storage.Streams.InMemoryRandomAccessStream? ims = null;

        try
        {
            fileStream = stream.AsRandomAccessStream();

            Windows.Graphics.Imaging.BitmapDecoder decoder =
                await Windows.Graphics.Imaging.BitmapDecoder.CreateAsync(fileStream);

            ims = new Windows.Storage.Streams.InMemoryRandomAccessStream();

            // Transcoding keeps the decoder's container format, so the output has the same image
            // format as the input.
            BitmapEncoder encoder2 = await BitmapEncoder.CreateForTranscodingAsync(ims, decoder);

            encoder2.BitmapTransform.InterpolationMode = BitmapInterpolationMode.Linear;
            // The float sizes are truncated by the uint cast, so 600.9 becomes 600.
            encoder2.BitmapTransform.ScaledHeight = (uint)height;
            encoder2.BitmapTransform.ScaledWidth = (uint)width;

            await encoder2.FlushAsync();

            // After FlushAsync the stream sits at its end, so it is rewound before reading. At
            // that point ims.Size is the full encoded length.
            ims.Seek(0);

            byte[] resultImage = new byte[ims.Size];
            await ims.ReadAsync(resultImage.AsBuffer(), (uint)ims.Size, InputStreamOptions.None);

            return resultImage;
        }
        finally
        {
            fileStream?.Dispose();
        }
    }
}
