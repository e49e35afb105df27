/*
 * Holds five flags, one int and one double behind static set and get parts. Each part takes the
 * model and the state, next and branch counters by reference, and touches only its own field. Set
 * parts store the value and write 0 to next. Get parts return the field and also write 0, except
 * GetFlag1Part, which writes 1. No part checks ranges or combinations, so any bool, int or double,
 * including negative numbers or NaN, is kept as given.
 */
namespace PrinoVex.Models;

public partial class PasswordValidationModel
{
    /// <summary>
    /// Flags default to false, number1 to 0 and amount1 to 0.0 until their set parts run, so a read
    /// before any write yields those values.
    /// </summary>
    private bool flag1;
    private bool flag2;
    private bool flag3;
    private bool flag4;
    private int number1;
    private double amount1;
    private bool flag5;
    private static void SetFlag1Part(ref int state, ref int next, ref int branch, PasswordValidationModel model, bool value)
    {
        model.flag1 = value;
        next = 0;
    }

    /// <summary>
    /// Writes 1 to next, so a caller that tests next after this read sees a value that differs from
    /// every other part here.
    /// </summary>
    private static bool GetFlag1Part(ref int state, ref int next, ref int branch, PasswordValidationModel model)
    {
        bool value = model.flag1;
        next = 1;
        return value;
    }

    private static void SetFlag3Part(ref int state, ref int next, ref int branch, PasswordValidationModel model, bool value)
    {
        model.flag3 = value;
        next = 0;
    }

    private static void SetFlag2Part(ref int state, ref int next, ref int branch, PasswordValidationModel model, bool value)
    {
        model.flag2 = value;
        next = 0;
    }

    private static bool GetFlag2Part(ref int state, ref int next, ref int branch, PasswordValidationModel model)
    {
        bool value = model.flag2;
        next = 0;
        return value;
    }

    private static void SetNumber1Part(ref int state, ref int next, ref int branch, PasswordValidationModel model, int value)
    {
        model.number1 = value;
        next = 0;
    }

    private static int GetNumber1Part(ref int state, ref int next, ref int branch, PasswordValidationModel model)
    {
        int value = model.number1;
        next = 0;
        return value;
    }

    private static void SetFlag4Part(ref int state, ref int next, ref int branch, PasswordValidationModel model, bool value)
    {
        model.flag4 = value;
        next = 0;
    }

    private static bool GetFlag4Part(ref int state, ref int next, ref int branch, PasswordValidationModel model)
    {
        bool value = model.flag4;
        next = 0;
        return value;
    }

    /// <summary>
    /// Stores the double unchanged, with no rounding; NaN and infinity are kept too.
    /// </summary>
    private static void SetAmount1Part(ref int state, ref int next, ref int branch, PasswordValidationModel model, double value)
    {
        model.amount1 = value;
        next = 0;
    }

    private static double GetAmount1Part(ref int state, ref int next, ref int branch, PasswordValidationModel model)
    {
        double value = model.amount1;
        next = 0;
        return value;
    }

    private static void SetFlag5Part(ref int state, ref int next, ref int branch, PasswordValidationModel model, bool value)
    {
        model.flag5 = value;
        next = 0;
    }

    private static bool GetFlag3Part(ref int state, ref int next, ref int branch, PasswordValidationModel model)
    {
        bool value = model.flag3;
        next = 0;
        return value;
    }

    private static bool GetFlag5Part(ref int state, ref int next, ref int branch, PasswordValidationModel model)
    {
        bool value = model.flag5;
        next = 0;
        return value;
    }

    static PasswordValidationModel() => getDeclaringTypeDescriptionMetadataEntry();

    /// <summary>The type's one-time set-up; it has nothing to prepare.</summary>
    private static void getDeclaringTypeDescriptionMetadataEntry() { }
}
