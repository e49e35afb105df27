// Stand-in for Camera.MAUI's ZXing helper: the decode options and the decoder, which reads a frame
// with ZXing.Net after SkiaSharp has turned the picture into pixels.
using SkiaSharp;
using ZXing;
using ZXing.Common;

namespace Camera.MAUI
{
    /// <summary>The formats the app asks for, by ZXing.Net's names.</summary>
    public enum BarcodeFormat
    {
        DATA_MATRIX,
        PDF_417,
    }

    public class BarcodeDecodeOptions
    {
        public IList<BarcodeFormat> PossibleFormats { get; set; } = [];
        public bool AutoRotate { get; set; }
        public bool ReadMultipleCodes { get; set; }
        public bool TryHarder { get; set; }
        public bool TryInverted { get; set; }
    }
}

namespace Camera.MAUI.ZXing
{
    public class ZXingBarcodeDecoder : IBarcodeDecoder
    {
        public Result[] Decode(byte[] image, BarcodeDecodeOptions? options)
        {
            using var picture = SKBitmap.Decode(image);
            if (picture == null)
                return [];
            using var rgba = picture.Copy(SKColorType.Rgba8888);
            var source = new RGBLuminanceSource(rgba.Bytes, rgba.Width, rgba.Height, RGBLuminanceSource.BitmapFormat.RGBA32);
            var reader = new BarcodeReaderGeneric { AutoRotate = options?.AutoRotate ?? false };
            if (options != null)
            {
                reader.Options = new DecodingOptions
                {
                    TryHarder = options.TryHarder,
                    TryInverted = options.TryInverted,
                    PossibleFormats = options.PossibleFormats.Select(f => Enum.Parse<global::ZXing.BarcodeFormat>(f.ToString())).ToList(),
                };
            }
            if (options?.ReadMultipleCodes == true)
                return reader.DecodeMultiple(source) ?? [];
            var result = reader.Decode(source);
            return result == null ? [] : [result];
        }
    }
}

namespace Camera.MAUI.ZXingHelper
{
    // The app names this namespace; what it uses of the helper lives in Camera.MAUI and Camera.MAUI.ZXing.
    internal static class ZXingHelperNamespace
    {
    }
}
