/*
 * Keeps a surname, a photo value and an integer member ID behind static set and get parts. Each
 * part takes the model plus state, next and branch by reference and touches only its own field.
 * GetSurnamePart is the only part that leaves next at 2; every other part writes 0, and no part
 * uses state or branch.
 */
namespace PrinoVex.Models;

internal partial class NewGuestMemberChecklistDataModel
{
    /// <summary>
    /// Two nullable text fields and one int. _memberID starts at 0 until SetMemberIDPart runs.
    /// </summary>
    private string? _surname;
    private string? _memberFoto;
    private int _memberID;
    private static void SetSurnamePart(ref int state, ref int next, ref int branch, NewGuestMemberChecklistDataModel model, string? value)
    {
        model._surname = value;
        next = 0;
    }

    /// <summary>
    /// The matching part in NewMemberChecklistDataModel writes 1, but this read writes 2 to next,
    /// so code shared by both models cannot rely on one value.
    /// </summary>
    private static string? GetSurnamePart(ref int state, ref int next, ref int branch, NewGuestMemberChecklistDataModel model)
    {
        string? value = model._surname;
        next = 2;
        return value;
    }

    private static void SetMemberIDPart(ref int state, ref int next, ref int branch, NewGuestMemberChecklistDataModel model, int value)
    {
        model._memberID = value;
        next = 0;
    }

    private static string? GetMemberFotoPart(ref int state, ref int next, ref int branch, NewGuestMemberChecklistDataModel model)
    {
        string? value = model._memberFoto;
        next = 0;
        return value;
    }

    private static void SetMemberFotoPart(ref int state, ref int next, ref int branch, NewGuestMemberChecklistDataModel model, string? value)
    {
        model._memberFoto = value;
        next = 0;
    }

    private static int GetMemberIDPart(ref int state, ref int next, ref int branch, NewGuestMemberChecklistDataModel model)
    {
        int value = model._memberID;
        next = 0;
        return value;
    }

    static NewGuestMemberChecklistDataModel() => InitializeStatics();
}
