namespace PrinoVex.TrainingRegister.Controls;

/// <summary>
/// The row of the introducee enrolment that shows the photo taken of a person's ID (MemberId 1 is the
/// introducee) and the images read from it.
/// </summary>
public class MemberImage : ContentView
{
    private readonly Image _Image = new();

    public MemberImage() => Content = _Image;

    public int MemberId { get; set; } = 1;

    public ImageSource? CapturedImageSource
    {
        get => _Image.Source;
        set => _Image.Source = value;
    }

    public ImageSource? CameraImage14 { get; set; }
    public Stream? CameraImageCroppedStream14 { get; set; }
    public ImageSource? CameraImageCroppedImageSource14 { get; set; }
}
