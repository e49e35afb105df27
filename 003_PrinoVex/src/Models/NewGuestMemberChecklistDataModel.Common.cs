namespace PrinoVex.Models;

internal partial class NewGuestMemberChecklistDataModel
{
    /// <summary>
    /// Two nullable text fields and one int. number1 starts at 0 until SetNumber1Part runs.
    /// </summary>
    private string? text1;
    private string? text2;
    private int number1;
    private static void SetText1Part(ref int state, ref int next, ref int branch, NewGuestMemberChecklistDataModel model, string? value)
    {
        model.text1 = value;
        next = 0;
    }

    /// <summary>
    /// The only getter here that sets next to 2 instead of 0. Code that reads next after this call
    /// depends on that difference.
    /// </summary>
    private static string? GetText1Part(ref int state, ref int next, ref int branch, NewGuestMemberChecklistDataModel model)
    {
        string? value = model.text1;
        next = 2;
        return value;
    }

    private static void SetNumber1Part(ref int state, ref int next, ref int branch, NewGuestMemberChecklistDataModel model, int value)
    {
        model.number1 = value;
        next = 0;
    }

    private static string? GetText2Part(ref int state, ref int next, ref int branch, NewGuestMemberChecklistDataModel model)
    {
        string? value = model.text2;
        next = 0;
        return value;
    }

    private static void SetText2Part(ref int state, ref int next, ref int branch, NewGuestMemberChecklistDataModel model, string? value)
    {
        model.text2 = value;
        next = 0;
    }

    /// <summary>
    /// Returns 0 for a model whose number has never been set.
    /// </summary>
    private static int GetNumber1Part(ref int state, ref int next, ref int branch, NewGuestMemberChecklistDataModel model)
    {
        int value = model.number1;
        next = 0;
        return value;
    }

    /// <summary>
    /// Static initialiser, run once before the first use of the type.
    /// </summary>
    static NewGuestMemberChecklistDataModel() => InitializeStatics();
}
