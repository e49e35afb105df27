// Replacement for the cloud image-analysis service (Azure.AI.Vision.ImageAnalysis), which can't be
// reached from here. It does what a served package can do on this machine: it decodes the picture
// (SkiaSharp) for its size, and its "Read" result holds the text of the barcodes ZXing.Net finds in
// it, one block and line per code, with the code's corner points. There is no vision model, so
// captions, people, objects, tags and crops come back empty, never made up.
using Azure.Core;
using SkiaSharp;
using ZXing;

namespace Azure.AI.Vision.ImageAnalysis;

[Flags]
public enum VisualFeatures
{
    None = 0,
    Tags = 1,
    Caption = 2,
    DenseCaptions = 4,
    Objects = 8,
    Read = 16,
    SmartCrops = 32,
    People = 64,
    Modifications = 128,
    All = Tags | Caption | DenseCaptions | Objects | Read | SmartCrops | People | Modifications,
}

public class ImageAnalysisOptions
{
    public bool? GenderNeutralCaption { get; set; }
    public string? Language { get; set; }
    public IEnumerable<float>? SmartCropsAspectRatios { get; set; }
}

public record ImagePoint(int X, int Y);

public record ImageBoundingBox(int X, int Y, int Width, int Height);

public record ImageMetadata(int Width, int Height);

public record CaptionResult(string Text, float Confidence);

public record DenseCaption(string Text, float Confidence, ImageBoundingBox BoundingBox)
{
    public string Caption => Text;
}

public record DetectedTag(string Name, float Confidence);

public record DetectedObject(ImageBoundingBox BoundingBox, IReadOnlyList<DetectedTag> Tags);

public record DetectedPerson(ImageBoundingBox BoundingBox, float Confidence);

public record CropRegion(float AspectRatio, ImageBoundingBox BoundingBox, float Confidence);

public record DetectedTextWord(string Text, IReadOnlyList<ImagePoint> BoundingPolygon, float Confidence);

public record DetectedTextLine(string Text, IReadOnlyList<ImagePoint> BoundingPolygon, IReadOnlyList<DetectedTextWord> Words);

public record DetectedTextBlock(IReadOnlyList<DetectedTextLine> Lines);

/// <summary>A list of found items, as each feature's result holds them.</summary>
public record FoundItems<T>(IReadOnlyList<T> Values);

public record ReadResult(IReadOnlyList<DetectedTextBlock> Blocks);

public class ImageAnalysisResult
{
    public string ModelVersion { get; init; } = "barcodes-only";
    public ImageMetadata Metadata { get; init; } = new(0, 0);
    public CaptionResult? Caption { get; init; }
    public FoundItems<DenseCaption>? DenseCaptions { get; init; }
    public FoundItems<DetectedObject>? Objects { get; init; }
    public FoundItems<DetectedPerson>? People { get; init; }
    public FoundItems<DetectedTag>? Tags { get; init; }
    public FoundItems<CropRegion>? SmartCrops { get; init; }
    public FoundItems<CropRegion>? CropRegions => SmartCrops;
    public ReadResult? Read { get; init; }
}

public class ImageAnalysisClient
{
    /// <summary>Nothing is sent anywhere, so the endpoint and key are not used.</summary>
    public ImageAnalysisClient(Uri endpoint, AzureKeyCredential credential)
    {
    }

    public Response<ImageAnalysisResult> Analyze(BinaryData image, VisualFeatures visualFeatures, ImageAnalysisOptions? options = null, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        using var picture = SKBitmap.Decode(image.ToArray())
            ?? throw new RequestFailedException(400, "The image could not be read.");
        var result = new ImageAnalysisResult
        {
            Metadata = new ImageMetadata(picture.Width, picture.Height),
            Caption = visualFeatures.HasFlag(VisualFeatures.Caption) ? new CaptionResult("", 0) : null,
            DenseCaptions = visualFeatures.HasFlag(VisualFeatures.DenseCaptions) ? new([]) : null,
            Objects = visualFeatures.HasFlag(VisualFeatures.Objects) ? new([]) : null,
            People = visualFeatures.HasFlag(VisualFeatures.People) ? new([]) : null,
            Tags = visualFeatures.HasFlag(VisualFeatures.Tags) ? new([]) : null,
            SmartCrops = visualFeatures.HasFlag(VisualFeatures.SmartCrops) ? new([]) : null,
            Read = visualFeatures.HasFlag(VisualFeatures.Read) ? ReadBarcodes(picture) : null,
        };
        return Response.FromValue(result, new AnalysisResponse());
    }

    public Task<Response<ImageAnalysisResult>> AnalyzeAsync(BinaryData image, VisualFeatures visualFeatures, ImageAnalysisOptions? options = null, CancellationToken cancellationToken = default)
        => Task.Run(() => Analyze(image, visualFeatures, options, cancellationToken), cancellationToken);

    public Task<Response<ImageAnalysisResult>> AnalyzeAsync(BinaryData image, IEnumerable<VisualFeatures> visualFeatures, ImageAnalysisOptions? options = null, CancellationToken cancellationToken = default)
        => AnalyzeAsync(image, visualFeatures.Aggregate(VisualFeatures.None, (all, f) => all | f), options, cancellationToken);

    private static ReadResult ReadBarcodes(SKBitmap picture)
    {
        using var rgba = picture.Copy(SKColorType.Rgba8888);
        var source = new RGBLuminanceSource(rgba.Bytes, rgba.Width, rgba.Height, RGBLuminanceSource.BitmapFormat.RGBA32);
        var reader = new BarcodeReaderGeneric { AutoRotate = true, Options = { TryHarder = true } };
        var blocks = new List<DetectedTextBlock>();
        foreach (var code in reader.DecodeMultiple(source) ?? [])
        {
            var polygon = code.ResultPoints.Select(p => new ImagePoint((int)p.X, (int)p.Y)).ToList();
            var words = code.Text.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(w => new DetectedTextWord(w, polygon, 1)).ToList();
            blocks.Add(new DetectedTextBlock([new DetectedTextLine(code.Text, polygon, words)]));
        }
        return new ReadResult(blocks);
    }

    /// <summary>The plain answer of a local call: status 200, no headers, no body.</summary>
    private sealed class AnalysisResponse : Response
    {
        public override int Status => 200;
        public override string ReasonPhrase => "OK";
        public override Stream? ContentStream { get; set; }
        public override string ClientRequestId { get; set; } = "";
        public override void Dispose() { }
        protected override bool ContainsHeader(string name) => false;
        protected override IEnumerable<HttpHeader> EnumerateHeaders() => [];
        protected override bool TryGetHeader(string name, out string? value) { value = null; return false; }
        protected override bool TryGetHeaderValues(string name, out IEnumerable<string>? values) { values = null; return false; }
    }
}
