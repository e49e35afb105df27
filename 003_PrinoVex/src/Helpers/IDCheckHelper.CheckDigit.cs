namespace PrinoVex.Helpers;

// The check-digit calls that IDCheckHelper's steps are parts of: a character's value (GetCheckInt), the
// weight of a position (GetCheckWeight) and the check of a machine-readable field whose last character is
// its check digit (GetCheckDigit).
public partial class IDCheckHelper
{
    private static void InitializeStepTable() => stepTable = [];

    /// <summary>Digits count their face value, lowercase letters 10 and up, the filler '<' 0; any other character -1.</summary>
    private static int GetCheckInt(char character)
    {
        int a = 0, b = 0, c = 0;
        byte d = 0;
        IMessageSinkIServerChannelSink(ref a, ref b, ref c, ref d, character);
        if (a == 16)
            RecursiveSafeLsaMemoryHandle(ref a, ref b, ref c, ref d, character);
        if (a == 17)
            return IIteratorgetIsSystemAclCanonical(ref a, ref b, ref c, ref d, character);
        MemberGetAt(ref a, ref b, ref c, ref d, character);
        if (a == 19)
            ClaimsPrincipalCLSCompliantAttribute(ref a, ref b, ref c, ref d, character);
        if (a == 20)
            return AssemblyBuilderDataReadOnlyDictionary(ref a, ref b, ref c, ref d, character);
        TargetTypeFReplaceable(ref a, ref b, ref c, ref d, character);
        return a == 22
            ? IsControlsetYearMonthPattern(ref a, ref b, ref c, ref d, character)
            : IsInheritedTypeName(ref a, ref b, ref c, ref d, character);
    }

    /// <summary>The weights 7, 3, 1 repeat from position 1 on.</summary>
    private static int GetCheckWeight(int position)
    {
        int a = 0, b = 0, c = 0, d = 0;
        getCodebaseBeginInvoke(ref a, ref b, ref c, ref d, position);
        return a switch
        {
            30 => getOptionalCalendarsIsPathRooted(ref a, ref b, ref c, ref d, position),
            31 => TYPEFLAGFHIDDENToLocalTime(ref a, ref b, ref c, ref d, position),
            32 => getEndOffsetChangeId(ref a, ref b, ref c, ref d, position),
            _ => SystemXStandardName(ref a, ref b, ref c, ref d, position),
        };
    }

    /// <summary>
    /// Checks a field whose last character is its check digit. Returns the field without that digit; isValid
    /// tells whether the digit matches. A character without a value gives an empty string and false.
    /// </summary>
    public static string GetCheckDigit(string text, out bool isValid)
    {
        int a = 0, b = 0, c = 0, e = 0, f = 0, g = 0, i = 0, p = 0, q = 0, s = 0;
        string k = string.Empty;
        char n = default;
        isValid = false;
        if (string.IsNullOrEmpty(text))
            return getElementIndexReadLineAsync(ref a, ref b, ref c, null!, ref e, ref f, ref g, ref i, ref k, ref n, ref p, ref q, ref s, text, ref isValid);
        try
        {
            OriginPortIReference(ref a, ref b, ref c, null!, ref e, ref f, ref g, ref i, ref k, ref n, ref p, ref q, ref s, text, ref isValid);
            while (g < text.Length - 1)
            {
                TypeNameGetView(ref a, ref b, ref c, null!, ref e, ref f, ref g, ref i, ref k, ref n, ref p, ref q, ref s, text, ref isValid);
                if (a == 8)
                {
                    OpCodeValuesgetPrivateBinPathProbe(ref a, ref b, ref c, null!, ref e, ref f, ref g, ref i, ref k, ref n, ref p, ref q, ref s, text, ref isValid);
                    return SuppressChangeTypeSTOREASSEMBLYFILESTATUSFLAGS(ref a, ref b, ref c, null!, ref e, ref f, ref g, ref i, ref k, ref n, ref p, ref q, ref s, text, ref isValid);
                }
                CopyToBinaryReader(ref a, ref b, ref c, null!, ref e, ref f, ref g, ref i, ref k, ref n, ref p, ref q, ref s, text, ref isValid);
            }
            SorterObjectArrayStreamWriterBufferedDataLost(ref a, ref b, ref c, null!, ref e, ref f, ref g, ref i, ref k, ref n, ref p, ref q, ref s, text, ref isValid);
            return SuppressChangeTypeSTOREASSEMBLYFILESTATUSFLAGS(ref a, ref b, ref c, null!, ref e, ref f, ref g, ref i, ref k, ref n, ref p, ref q, ref s, text, ref isValid);
        }
        catch (Exception ex)
        {
            return DangerousGetHandleIsNewCapture(ref a, ref b, ref c, ex, ref e, ref f, ref g, ref i, ref k, ref n, ref p, ref q, ref s, text, ref isValid);
        }
    }

    /// <summary>The text to show for a message; there are no translations, so it is the message itself.</summary>
    public static bool GetString(string text, out string message)
    {
        message = text;
        return !string.IsNullOrEmpty(text);
    }
}
