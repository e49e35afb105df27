using System;

namespace PrinoVex.Models;

public partial class RestoreResultsArgs
{
    /// <summary>
    /// The four flags are private and are read and written only through the static accessors below,
    /// which take the instance as their fourth argument.
    /// </summary>
    private bool firstOption;

    private bool secondOption;

    private bool thirdOption;

    private bool fourthOption;

    private static IntPtr[] methodTable;

    /// <summary>
    /// The type initializer runs once, before any accessor here is used.
    /// </summary>
    static RestoreResultsArgs() => getExceptionFallbackReleaseComObject();

    /// <summary>The type's one-time set-up: its step table starts empty.</summary>
    private static void getExceptionFallbackReleaseComObject() => methodTable = [];

    private static bool GetThirdOption(ref int a, ref int b, ref int c, RestoreResultsArgs d)
    {
        bool result = d.thirdOption;
        b = 0;
        return result;
    }

    private static void SetSecondOption(ref int a, ref int b, ref int c, RestoreResultsArgs d, bool value)
    {
        d.secondOption = value;
        b = 0;
    }

    private static void SetFourthOption(ref int a, ref int b, ref int c, RestoreResultsArgs d, bool value)
    {
        d.fourthOption = value;
        b = 0;
    }

    private static void SetFirstOption(ref int a, ref int b, ref int c, RestoreResultsArgs d, bool value)
    {
        d.firstOption = value;
        b = 0;
    }

    private static bool GetFourthOption(ref int a, ref int b, ref int c, RestoreResultsArgs d)
    {
        bool result = d.fourthOption;
        b = 0;
        return result;
    }

    private static bool GetSecondOption(ref int a, ref int b, ref int c, RestoreResultsArgs d)
    {
        bool result = d.secondOption;
        b = 0;
        return result;
    }

    private static void SetThirdOption(ref int a, ref int b, ref int c, RestoreResultsArgs d, bool value)
    {
        d.thirdOption = value;
        b = 0;
    }

    /// <summary>
    /// This is the only accessor in this class that leaves 2 in b. Every other one leaves 0, so a
    /// caller reading b can tell this getter apart from the rest.
    /// </summary>
    private static bool GetFirstOption(ref int a, ref int b, ref int c, RestoreResultsArgs d)
    {
        bool result = d.firstOption;
        b = 2;
        return result;
    }
}
