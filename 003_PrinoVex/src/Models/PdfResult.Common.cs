/*
 * Reports an outcome as one flag and one nullable path. Both can be reached through static set and
 * get parts and through the public Success and FileFolderPath properties, which read and write the
 * same two fields. GetFlag1Part leaves next at 2, and the other parts write 0.
 */
namespace PrinoVex.Models;

public partial class PdfResult
{
    private bool flag1;
    private string? text1;
    private static void SetFlag1Part(ref int state, ref int next, ref int branch, PdfResult model, bool value)
    {
        model.flag1 = value;
        next = 0;
    }

    /// <summary>
    /// Since Success uses flag1 directly, this returns whatever Success or SetFlag1Part last
    /// stored, or false if neither ran.
    /// </summary>
    private static bool GetFlag1Part(ref int state, ref int next, ref int branch, PdfResult model)
    {
        bool value = model.flag1;
        next = 2;
        return value;
    }

    private static void SetText1Part(ref int state, ref int next, ref int branch, PdfResult model, string? value)
    {
        model.text1 = value;
        next = 0;
    }

    private static string? GetText1Part(ref int state, ref int next, ref int branch, PdfResult model)
    {
        string? value = model.text1;
        next = 0;
        return value;
    }

    static PdfResult() => elemdescFuncKeys();

    /// <summary>The type's one-time set-up; it has nothing to prepare.</summary>
    private static void elemdescFuncKeys() { }

    /// <summary>Whether the report was written.</summary>
    public bool Success { get => flag1; set => flag1 = value; }

    /// <summary>Where the report was written.</summary>
    public string? FileFolderPath { get => text1; set => text1 = value; }
}
