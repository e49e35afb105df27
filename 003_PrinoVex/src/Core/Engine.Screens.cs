namespace PrinoVex.Core;

/// <summary>
/// Engine members the shared screens and controls read: the entry the on-screen keypads type
/// into, the feedback icon and save colour of the mail settings, the icon of a mail sent, and the
/// cache folder the membership card reads its reminders from.
/// </summary>
internal partial class Engine
{
    /// <summary>
    /// The entry that last had the focus; the numeric and qwerty keypads type into it.
    /// </summary>
    public View? HadFocus { get; set; }

    public static ImageSource FeedbackIcon => ImageSource.FromFile("feedback.png");

    public static Color GreenColor => Colors.Green;

    public static ImageSource GetOkImage => ImageSource.FromFile("ok.png");

    /// <summary>
    /// The app's temporary files folder (Documents/Brivevio/temp, made at the start).
    /// </summary>
    public static string GetCachePath => Directory.CreateDirectory(Path.Combine(GetBrivevioPath, "temp")).FullName;
}
