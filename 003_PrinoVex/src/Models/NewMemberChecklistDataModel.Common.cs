namespace PrinoVex.Models;

internal partial class NewMemberChecklistDataModel
{
    /// <summary>
    /// Same field layout as the guest checklist: two texts and one int.
    /// </summary>
    private string? text1;
    private string? text2;
    private int number1;
    /// <summary>
    /// Sets next to 1, where the guest checklist's matching getter sets 2. The two models are not
    /// interchangeable for callers that branch on next.
    /// </summary>
    private static string? GetText1Part(ref int state, ref int next, ref int branch, NewMemberChecklistDataModel model)
    {
        string? value = model.text1;
        next = 1;
        return value;
    }

    private static void SetNumber1Part(ref int state, ref int next, ref int branch, NewMemberChecklistDataModel model, int value)
    {
        model.number1 = value;
        next = 0;
    }

    private static void SetText1Part(ref int state, ref int next, ref int branch, NewMemberChecklistDataModel model, string? value)
    {
        model.text1 = value;
        next = 0;
    }

    private static void SetText2Part(ref int state, ref int next, ref int branch, NewMemberChecklistDataModel model, string? value)
    {
        model.text2 = value;
        next = 0;
    }

    private static string? GetText2Part(ref int state, ref int next, ref int branch, NewMemberChecklistDataModel model)
    {
        string? value = model.text2;
        next = 0;
        return value;
    }

    /// <summary>
    /// Returns 0 if number1 was never set.
    /// </summary>
    private static int GetNumber1Part(ref int state, ref int next, ref int branch, NewMemberChecklistDataModel model)
    {
        int value = model.number1;
        next = 0;
        return value;
    }

    /// <summary>
    /// Runs once before the first use of the type.
    /// </summary>
    static NewMemberChecklistDataModel() => InitializeStatics();
}
