/*
 * Has the same layout as the guest checklist model: a surname, a photo value and an int member ID,
 * each with a static set and get part that writes only its own field. Here GetSurnamePart leaves
 * next at 1 instead of 2, and every other part resets it to 0.
 */
namespace PrinoVex.Models;

internal partial class NewMemberChecklistDataModel
{
    private string? _surname;
    private string? _memberFoto;
    private int _memberID;
    /// <summary>
    /// Returns null until SetSurnamePart has stored a value; the 1 it writes to next is the only
    /// nonzero value any part in this class sets.
    /// </summary>
    private static string? GetSurnamePart(ref int state, ref int next, ref int branch, NewMemberChecklistDataModel model)
    {
        string? value = model._surname;
        next = 1;
        return value;
    }

    private static void SetMemberIDPart(ref int state, ref int next, ref int branch, NewMemberChecklistDataModel model, int value)
    {
        model._memberID = value;
        next = 0;
    }

    private static void SetSurnamePart(ref int state, ref int next, ref int branch, NewMemberChecklistDataModel model, string? value)
    {
        model._surname = value;
        next = 0;
    }

    private static void SetMemberFotoPart(ref int state, ref int next, ref int branch, NewMemberChecklistDataModel model, string? value)
    {
        model._memberFoto = value;
        next = 0;
    }

    private static string? GetMemberFotoPart(ref int state, ref int next, ref int branch, NewMemberChecklistDataModel model)
    {
        string? value = model._memberFoto;
        next = 0;
        return value;
    }

    /// <summary>
    /// Returns 0 if _memberID was never set.
    /// </summary>
    private static int GetMemberIDPart(ref int state, ref int next, ref int branch, NewMemberChecklistDataModel model)
    {
        int value = model._memberID;
        next = 0;
        return value;
    }

    static NewMemberChecklistDataModel() => InitializeStatics();
}
