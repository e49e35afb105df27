// Device stand-in for Camera.MAUI's camera view. This machine has no camera: the view lists none,
// and a test hands it the frames it "sees" through ShowFrame. With barcode detection on, each frame
// goes to the decoder (ZXing.Net), and what it reads is raised as BarcodeDetected; snapshots and
// photos are the last frame shown.
using System.Collections.ObjectModel;

namespace Camera.MAUI;

public enum CameraPosition
{
    Back,
    Front,
    Rear = Back,
}

public enum CameraResult
{
    Success,
    NoCameraSelected,
}

public enum CameraAvailable
{
    No,
    Yes,
}

public enum ImageFormat
{
    JPEG,
}

public class CameraInfo
{
    public string Name { get; set; } = "";
    public string DeviceId { get; set; } = "";
    public CameraPosition Position { get; set; }
    public List<Size> AvailableResolutions { get; set; } = new();
}

public class BarcodeEventArgs : EventArgs
{
    public global::ZXing.Result[] Result { get; init; } = [];
}

public interface IBarcodeDecoder
{
    global::ZXing.Result[] Decode(byte[] image, BarcodeDecodeOptions? options);
}

public class CameraView : ContentView
{
    private byte[]? _frame;

    public ObservableCollection<CameraInfo> Cameras { get; } = new();
    public CameraInfo? Camera { get; set; }
    public float ZoomFactor { get; set; }
    public bool IsBusy { get; set; }
    public bool BarCodeDetectionEnabled { get; set; }
    public IBarcodeDecoder? BarCodeDecoder { get; set; }
    public BarcodeDecodeOptions? BarCodeOptions { get; set; }
    public int BarCodeDetectionFrameRate { get; set; }

    /// <summary>True between a successful start and the stop.</summary>
    public bool IsRunning { get; private set; }

    public event EventHandler<BarcodeEventArgs>? BarcodeDetected;

    public Task<CameraResult> StartCameraAsync(Size size = default)
    {
        IsRunning = Camera != null;
        return Task.FromResult(IsRunning ? CameraResult.Success : CameraResult.NoCameraSelected);
    }

    public void Start() => _ = StartCameraAsync();

    public Task<CameraResult> StopCameraAsync()
    {
        IsRunning = false;
        return Task.FromResult(CameraResult.Success);
    }

    /// <summary>Writes the last frame to the file; false when the camera has shown none.</summary>
    public async Task<bool> SaveSnapShot(ImageFormat format, string path)
    {
        if (_frame == null)
            return false;
        await File.WriteAllBytesAsync(path, _frame);
        return true;
    }

    public Task<Stream?> TakePhotoAsync(ImageFormat format = ImageFormat.JPEG)
        => Task.FromResult<Stream?>(_frame == null ? null : new MemoryStream(_frame));

    /// <summary>The test's part: the image (an encoded picture) the running camera sees now.</summary>
    public void ShowFrame(byte[] image)
    {
        if (!IsRunning)
            return;
        _frame = image;
        if (BarCodeDetectionEnabled && BarCodeDecoder != null)
        {
            var results = BarCodeDecoder.Decode(image, BarCodeOptions);
            if (results.Length > 0)
                BarcodeDetected?.Invoke(this, new BarcodeEventArgs { Result = results });
        }
    }
}

public static class AppBuilderExtensions
{
    /// <summary>The platform's camera handler is what the real call registers; there is none here.</summary>
    public static Microsoft.Maui.Hosting.MauiAppBuilder UseMauiCameraView(this Microsoft.Maui.Hosting.MauiAppBuilder builder) => builder;
}
