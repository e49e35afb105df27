/*
 * Holds four independent yes/no flags for a RestoreResultsArgs instance and exposes each through a
 * static get or set accessor that takes the instance as an argument. Every accessor also receives
 * three ints by reference and writes a status number into the second of them, named exit; all four
 * setters leave 0 there. No accessor reads or writes more than one flag, so the flags can be set
 * in any order.
 */
using System;

namespace PrinoVex.Models;

public partial class RestoreResultsArgs
{
    /// <summary>
    /// All four flags start false on a new instance, and only the matching Set accessor changes
    /// them.
    /// </summary>
    private bool firstOption;

    private bool secondOption;

    private bool thirdOption;

    private bool fourthOption;

    /// <summary>
    /// Static, so one table is shared by every instance; the static constructor fills it before the
    /// type is first used.
    /// </summary>
    private static IntPtr[] methodTable;

    static RestoreResultsArgs() => InitializeMethodTable();

    /// <summary>The type's one-time set-up: its step table starts empty.</summary>
    private static void InitializeMethodTable() => methodTable = [];

    /// <summary>
    /// Reads the flag and changes nothing on the instance; state and reserved keep whatever the
    /// caller passed in.
    /// </summary>
    private static bool GetThirdOption(ref int state, ref int exit, ref int reserved, RestoreResultsArgs model)
    {
        bool result = model.thirdOption;
        exit = 0;
        return result;
    }

    private static void SetSecondOption(ref int state, ref int exit, ref int reserved, RestoreResultsArgs model, bool value)
    {
        model.secondOption = value;
        exit = 0;
    }

    private static void SetFourthOption(ref int state, ref int exit, ref int reserved, RestoreResultsArgs model, bool value)
    {
        model.fourthOption = value;
        exit = 0;
    }

    private static void SetFirstOption(ref int state, ref int exit, ref int reserved, RestoreResultsArgs model, bool value)
    {
        model.firstOption = value;
        exit = 0;
    }

    private static bool GetFourthOption(ref int state, ref int exit, ref int reserved, RestoreResultsArgs model)
    {
        bool result = model.fourthOption;
        exit = 0;
        return result;
    }

    private static bool GetSecondOption(ref int state, ref int exit, ref int reserved, RestoreResultsArgs model)
    {
        bool result = model.secondOption;
        exit = 0;
        return result;
    }

    private static void SetThirdOption(ref int state, ref int exit, ref int reserved, RestoreResultsArgs model, bool value)
    {
        model.thirdOption = value;
        exit = 0;
    }

    /// <summary>
    /// This is the only accessor in this class that leaves 2 in exit. Every other one leaves 0, so a
    /// caller reading exit can tell this getter apart from the rest.
    /// </summary>
    private static bool GetFirstOption(ref int state, ref int exit, ref int reserved, RestoreResultsArgs model)
    {
        bool result = model.firstOption;
        exit = 2;
        return result;
    }
}
