/*
 * Carries the outcome of writing a workbook as a success flag and a string. Each value can be
 * reached by a public property or by private static step methods, and both work on the same two
 * fields.
 */
namespace PrinoVex.Models;

public partial class XlsxResult
{
    private bool succeeded;

    private string message;

    private static nint[] stateHandlers;

    static XlsxResult()
    {
        DiscretionaryAclsetMonthDayPattern();
    }

    /// <summary>The type's one-time set-up; it has nothing to prepare.</summary>
    private static void DiscretionaryAclsetMonthDayPattern() { }

    /// <summary>Whether the workbook was written.</summary>
    public bool Success { get => succeeded; set => succeeded = value; }

    /// <summary>Where the workbook was written.</summary>
    public string FileFolderPath { get => message; set => message = value; }

    /// <summary>
    /// Writes the field named message, which is the field behind FileFolderPath, then sets exit to
    /// 0.
    /// </summary>
    private static void SetMessageStep(ref int state, ref int exit, ref int resume, XlsxResult target, string value)
    {
        target.message = value;
        exit = 0;
    }

    private static string GetMessageStep(ref int state, ref int exit, ref int resume, XlsxResult target)
    {
        string value = target.message;
        exit = 0;
        return value;
    }

    private static void SetSucceededStep(ref int state, ref int exit, ref int resume, XlsxResult target, bool value)
    {
        target.succeeded = value;
        exit = 0;
    }

    /// <summary>
    /// Reads the flag behind Success, and writes 1 into exit where the other three steps write 0.
    /// </summary>
    private static bool GetSucceededStep(ref int state, ref int exit, ref int resume, XlsxResult target)
    {
        bool value = target.succeeded;
        exit = 1;
        return value;
    }
}
