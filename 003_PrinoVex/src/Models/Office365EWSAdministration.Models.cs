/*
 * Stores four nullable text values through static set and get parts, and also exposes four public
 * auto-properties for a username, password, sender address and description. The auto-properties
 * have their own compiler-generated backing fields. So values assigned through Username or the
 * other properties are never seen by the text1 to text4 parts, and values stored by those parts
 * never show up in the properties. GetText1Part is the only part that leaves next at 2; all others
 * write 0.
 */
namespace PrinoVex.Models;

internal partial class Office365EWSEmailSettingsModel
{
    private string? text1;
    private string? text2;
    private string? text3;
    private string? text4;
    private static void SetText4Part(ref int state, ref int next, ref int branch, Office365EWSEmailSettingsModel model, string? value)
    {
        model.text4 = value;
        next = 0;
    }

    private static string? GetText4Part(ref int state, ref int next, ref int branch, Office365EWSEmailSettingsModel model)
    {
        string? value = model.text4;
        next = 0;
        return value;
    }

    private static void SetText2Part(ref int state, ref int next, ref int branch, Office365EWSEmailSettingsModel model, string? value)
    {
        model.text2 = value;
        next = 0;
    }

    private static string? GetText2Part(ref int state, ref int next, ref int branch, Office365EWSEmailSettingsModel model)
    {
        string? value = model.text2;
        next = 0;
        return value;
    }

    private static void SetText1Part(ref int state, ref int next, ref int branch, Office365EWSEmailSettingsModel model, string? value)
    {
        model.text1 = value;
        next = 0;
    }

    /// <summary>
    /// Reads text1 and sets next to 2, the one nonzero value in this class; it returns null if
    /// SetText1Part never ran.
    /// </summary>
    private static string? GetText1Part(ref int state, ref int next, ref int branch, Office365EWSEmailSettingsModel model)
    {
        string? value = model.text1;
        next = 2;
        return value;
    }

    private static void SetText3Part(ref int state, ref int next, ref int branch, Office365EWSEmailSettingsModel model, string? value)
    {
        model.text3 = value;
        next = 0;
    }

    private static string? GetText3Part(ref int state, ref int next, ref int branch, Office365EWSEmailSettingsModel model)
    {
        string? value = model.text3;
        next = 0;
        return value;
    }

    /// <summary>
    /// Because the method this calls is empty, first use of the type does no extra work beyond the
    /// normal type initialisation.
    /// </summary>
    static Office365EWSEmailSettingsModel() => GuidArrayTypeInfoKernelObject();

    /// <summary>The type's one-time set-up; it has nothing to prepare.</summary>
    private static void GuidArrayTypeInfoKernelObject() { }

    public string? Username { get; set; }
    public string? Password { get; set; }
    public string? FromEmailAddress { get; set; }
    public string? Description { get; set; }
}
