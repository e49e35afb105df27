namespace PrinoVex.Core;

/// <summary>
/// Engine members the shared screens and controls read: the entry the on-screen keypads type
/// into, and the feedback icon and save colour of the mail settings, and the icon of a mail sent.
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
    /// The station type control's "back to default": the settings are erased (the users stay),
    /// then the application closes, as the control's Edit_Clicked does in two steps.
    /// </summary>
    public async Task EraseAndShutdown()
    {
        await Database.ToDefault();
        await ShutdownApplication();
    }
}
