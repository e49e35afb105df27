/*
 * Stores a flat set of private values on the model: two ints, one uint, 45 strings, four DateTimes
 * and 20 bools. Static helpers read and write these values; each takes the model instance as an
 * explicit argument plus three ref int slots, and each accessor sets exit to 0 once its read or
 * write is done. A second group of static steps walks a PropertyInfo array by index. These steps
 * pick properties[index], test its name and declared type, assign a string through reflection,
 * advance the index and compare it with the array length, writing a small number into state after
 * each test. The loop variables are passed by ref, so they live in the caller and keep their
 * values between step calls. The static constructor calls InitializeMethodOffsets once before the
 * type is first used.
 */
using System;

namespace PrinoVex.Database.Models;

public partial class ShooterDataModel
{
    /// <summary>
    /// These instance fields have no initializers, so a new model starts with 0 in the ints, null
    /// in every string, false in every flag and default(DateTime), which is DateTime.MinValue, in
    /// the dates. The static Get and Set helpers further down read and write them directly, with no
    /// validation in between.
    /// </summary>
    private int number1;

    private string text1;

    /// <summary>
    /// This is an unsigned 32-bit value with range 0 to 4294967295. SetUnsignedNumber takes a uint,
    /// so a negative int can only reach it through an explicit cast at the caller; an unchecked
    /// cast of -1 would arrive as 4294967295.
    /// </summary>
    private uint unsignedNumber;

    private string text2;

    private string text3;

    private string text4;

    private string text5;

    private string text6;

    /// <summary>
    /// DateTime is a value type, so GetDate1 hands back a copy. Changing that copy leaves this
    /// field as it was until SetDate1 stores a value again, and the same holds for date2, date3 and
    /// date4.
    /// </summary>
    private DateTime date1;

    private string text7;

    private string text8;

    private string text9;

    private string text10;

    private string text11;

    private string text12;

    private string text13;

    private string text14;

    private string text15;

    private string text16;

    private DateTime date2;

    /// <summary>
    /// flag1 to flag20 each begin as false, so reading any of them on an untouched model gives the
    /// same result as reading one that was explicitly set to false.
    /// </summary>
    private bool flag1;

    private bool flag2;

    private DateTime date3;

    private string text17;

    private string text18;

    /// <summary>
    /// Like number1, this is a signed 32-bit value starting at 0, so a read of 0 cannot tell an
    /// unset value from a stored 0.
    /// </summary>
    private int number2;

    private string text19;

    private string text20;

    private string text21;

    private string text22;

    private string text23;

    private string text24;

    private string text25;

    private string text26;

    private string text27;

    private string text28;

    private string text29;

    private string text30;

    private string text31;

    private string text32;

    private string text33;

    private bool flag3;

    private string text34;

    private string text35;

    private string text36;

    private string text37;

    private string text38;

    private string text39;

    private string text40;

    private string text41;

    private string text42;

    private string text43;

    private bool flag4;

    private string text44;

    private bool flag5;

    private bool flag6;

    private bool flag7;

    private bool flag8;

    private bool flag9;

    private bool flag10;

    private string text45;

    private bool flag11;

    private bool flag12;

    private bool flag13;

    private bool flag14;

    private bool flag15;

    private bool flag16;

    private bool flag17;

    private bool flag18;

    private bool flag19;

    private DateTime date4;

    private bool flag20;

    /// <summary>
    /// Being static, this is a single array shared by all instances of the model rather than one
    /// held per object.
    /// </summary>
    private static nint[] methodOffsets;

    /// <summary>
    /// Reads the field straight off the given model; a null model throws NullReferenceException
    /// before exit is written. Like every getter here, it leaves state untouched and sets exit to 0
    /// only after the read.
    /// </summary>
    private static string GetText34(ref int state, ref int exit, ref int reserved, ShooterDataModel model)
    {
        string result = model.text34;
        exit = 0;
        return result;
    }

    /// <summary>
    /// Stores the whole DateTime as given, its Kind included, with no range or Kind check. A local
    /// value and a UTC value for the same instant are therefore kept as two different stored
    /// values.
    /// </summary>
    private static void SetDate1(ref int state, ref int exit, ref int reserved, ShooterDataModel model, DateTime value)
    {
        model.date1 = value;
        exit = 0;
    }

    /// <summary>
    /// Stores the reference as passed and accepts both null and empty strings. exit is assigned
    /// only after the store, so if the model is null the exception leaves the caller's exit
    /// unchanged.
    /// </summary>
    private static void SetText3(ref int state, ref int exit, ref int reserved, ShooterDataModel model, string value)
    {
        model.text3 = value;
        exit = 0;
    }

    private static void SetText45(ref int state, ref int exit, ref int reserved, ShooterDataModel model, string value)
    {
        model.text45 = value;
        exit = 0;
    }

    private static void SetText38(ref int state, ref int exit, ref int reserved, ShooterDataModel model, string value)
    {
        model.text38 = value;
        exit = 0;
    }

    /// <summary>
    /// Returns false for a model whose flag20 was never set, because bool fields default to false.
    /// </summary>
    private static bool GetFlag20(ref int state, ref int exit, ref int reserved, ShooterDataModel model)
    {
        bool result = model.flag20;
        exit = 0;
        return result;
    }

    private static bool GetFlag5(ref int state, ref int exit, ref int reserved, ShooterDataModel model)
    {
        bool result = model.flag5;
        exit = 0;
        return result;
    }

    private static void SetText10(ref int state, ref int exit, ref int reserved, ShooterDataModel model, string value)
    {
        model.text10 = value;
        exit = 0;
    }

    /// <summary>
    /// Returns the stored reference itself. Strings are immutable, so a caller cannot change the
    /// model's text through the returned value; only SetText18 replaces it.
    /// </summary>
    private static string GetText18(ref int state, ref int exit, ref int reserved, ShooterDataModel model)
    {
        string result = model.text18;
        exit = 0;
        return result;
    }

    private static void SetText14(ref int state, ref int exit, ref int reserved, ShooterDataModel model, string value)
    {
        model.text14 = value;
        exit = 0;
    }

    /// <summary>
    /// Computes the loop-exit test as arithmetic instead of a branch: the comparison becomes 1 or
    /// 0, is multiplied by -5 and has 7 added. With three properties and index 0 this gives 1*-5+7
    /// = 2; with index 3 it gives 0*-5+7 = 7. An empty array gives 7 at once, and a null array
    /// throws on Length. Only state changes here.
    /// </summary>
    private static void CheckLoopCondition(ref int state, ref int exit, ref int reserved, ref System.Reflection.PropertyInfo[] properties, ref int index, ref System.Reflection.PropertyInfo property, ShooterDataModel model, string value)
    {
        int next = ((index < properties.Length) ? 1 : 0) * -5 + 7;
        state = next;
    }

    /// <summary>
    /// Loads properties[index] into the caller's property variable through the ref. It then writes
    /// 5 when the name is exactly "Afbeelding" (1*2+3) and 3 otherwise (0*2+3).
    /// string.Equals(string) compares ordinally and case-sensitively, so "afbeelding" gives 3.
    /// index is not range-checked here, so an index at or past the end throws
    /// IndexOutOfRangeException.
    /// </summary>
    private static void SelectProperty(ref int state, ref int exit, ref int reserved, ref System.Reflection.PropertyInfo[] properties, ref int index, ref System.Reflection.PropertyInfo property, ShooterDataModel model, string value)
    {
        property = properties[index];
        int next = (property.Name.Equals("Afbeelding") ? 1 : 0) * 2 + 3;
        state = next;
    }

    /// <summary>
    /// Overwrites whatever text18 held; the earlier reference is simply dropped from the model.
    /// </summary>
    private static void SetText18(ref int state, ref int exit, ref int reserved, ShooterDataModel model, string value)
    {
        model.text18 = value;
        exit = 0;
    }

    private static void SetFlag15(ref int state, ref int exit, ref int reserved, ShooterDataModel model, bool value)
    {
        model.flag15 = value;
        exit = 0;
    }

    /// <summary>
    /// Moves past the current property without assigning anything, then repeats the bound test used
    /// by CheckLoopCondition. Because the increment comes first, the test checks the index that
    /// will be used next. With three properties, index 1 becomes 2 and writes 2, while index 2
    /// becomes 3 and writes 7.
    /// </summary>
    private static void AdvanceIndex(ref int state, ref int exit, ref int reserved, ref System.Reflection.PropertyInfo[] properties, ref int index, ref System.Reflection.PropertyInfo property, ShooterDataModel model, string value)
    {
        index++;
        int next = ((index < properties.Length) ? 1 : 0) * -5 + 7;
        state = next;
    }

    private static bool GetFlag10(ref int state, ref int exit, ref int reserved, ShooterDataModel model)
    {
        bool result = model.flag10;
        exit = 0;
        return result;
    }

    private static void SetText17(ref int state, ref int exit, ref int reserved, ShooterDataModel model, string value)
    {
        model.text17 = value;
        exit = 0;
    }

    private static bool GetFlag19(ref int state, ref int exit, ref int reserved, ShooterDataModel model)
    {
        bool result = model.flag19;
        exit = 0;
        return result;
    }

    private static string GetText45(ref int state, ref int exit, ref int reserved, ShooterDataModel model)
    {
        string result = model.text45;
        exit = 0;
        return result;
    }

    private static void SetText28(ref int state, ref int exit, ref int reserved, ShooterDataModel model, string value)
    {
        model.text28 = value;
        exit = 0;
    }

    private static void SetText25(ref int state, ref int exit, ref int reserved, ShooterDataModel model, string value)
    {
        model.text25 = value;
        exit = 0;
    }

    private static void SetText2(ref int state, ref int exit, ref int reserved, ShooterDataModel model, string value)
    {
        model.text2 = value;
        exit = 0;
    }

    private static string GetText28(ref int state, ref int exit, ref int reserved, ShooterDataModel model)
    {
        string result = model.text28;
        exit = 0;
        return result;
    }

    private static string GetText36(ref int state, ref int exit, ref int reserved, ShooterDataModel model)
    {
        string result = model.text36;
        exit = 0;
        return result;
    }

    private static void SetText32(ref int state, ref int exit, ref int reserved, ShooterDataModel model, string value)
    {
        model.text32 = value;
        exit = 0;
    }

    private static string GetText13(ref int state, ref int exit, ref int reserved, ShooterDataModel model)
    {
        string result = model.text13;
        exit = 0;
        return result;
    }

    /// <summary>
    /// Stores true or false exactly as given; writing the same value twice leaves the model as it
    /// was after the first call.
    /// </summary>
    private static void SetFlag7(ref int state, ref int exit, ref int reserved, ShooterDataModel model, bool value)
    {
        model.flag7 = value;
        exit = 0;
    }

    private static string GetText3(ref int state, ref int exit, ref int reserved, ShooterDataModel model)
    {
        string result = model.text3;
        exit = 0;
        return result;
    }

    /// <summary>
    /// Accepts any DateTime, MinValue and MaxValue included. Storing DateTime.MinValue makes date4
    /// read the same as a field that was never set.
    /// </summary>
    private static void SetDate4(ref int state, ref int exit, ref int reserved, ShooterDataModel model, DateTime value)
    {
        model.date4 = value;
        exit = 0;
    }

    private static void SetFlag13(ref int state, ref int exit, ref int reserved, ShooterDataModel model, bool value)
    {
        model.flag13 = value;
        exit = 0;
    }

    private static string GetText20(ref int state, ref int exit, ref int reserved, ShooterDataModel model)
    {
        string result = model.text20;
        exit = 0;
        return result;
    }

    private static void SetText15(ref int state, ref int exit, ref int reserved, ShooterDataModel model, string value)
    {
        model.text15 = value;
        exit = 0;
    }

    private static string GetText6(ref int state, ref int exit, ref int reserved, ShooterDataModel model)
    {
        string result = model.text6;
        exit = 0;
        return result;
    }

    private static void SetText11(ref int state, ref int exit, ref int reserved, ShooterDataModel model, string value)
    {
        model.text11 = value;
        exit = 0;
    }

    private static void SetText40(ref int state, ref int exit, ref int reserved, ShooterDataModel model, string value)
    {
        model.text40 = value;
        exit = 0;
    }

    private static string GetText11(ref int state, ref int exit, ref int reserved, ShooterDataModel model)
    {
        string result = model.text11;
        exit = 0;
        return result;
    }

    private static void SetText22(ref int state, ref int exit, ref int reserved, ShooterDataModel model, string value)
    {
        model.text22 = value;
        exit = 0;
    }

    private static string GetText35(ref int state, ref int exit, ref int reserved, ShooterDataModel model)
    {
        string result = model.text35;
        exit = 0;
        return result;
    }

    /// <summary>
    /// Like the other flag setters, this changes nothing but flag2 and exit; state and the other
    /// fields are left as they were.
    /// </summary>
    private static void SetFlag2(ref int state, ref int exit, ref int reserved, ShooterDataModel model, bool value)
    {
        model.flag2 = value;
        exit = 0;
    }

    private static string GetText38(ref int state, ref int exit, ref int reserved, ShooterDataModel model)
    {
        string result = model.text38;
        exit = 0;
        return result;
    }

    /// <summary>
    /// Stores the uint unchanged across its full range; 0 and uint.MaxValue are both kept as they
    /// are.
    /// </summary>
    private static void SetUnsignedNumber(ref int state, ref int exit, ref int reserved, ShooterDataModel model, uint value)
    {
        model.unsignedNumber = value;
        exit = 0;
    }

    private static string GetText29(ref int state, ref int exit, ref int reserved, ShooterDataModel model)
    {
        string result = model.text29;
        exit = 0;
        return result;
    }

    private static bool GetFlag2(ref int state, ref int exit, ref int reserved, ShooterDataModel model)
    {
        bool result = model.flag2;
        exit = 0;
        return result;
    }

    /// <summary>
    /// Accepts any int, including zero and negatives; no range is enforced before the store.
    /// </summary>
    private static void SetNumber1(ref int state, ref int exit, ref int reserved, ShooterDataModel model, int value)
    {
        model.number1 = value;
        exit = 0;
    }

    private static void SetFlag11(ref int state, ref int exit, ref int reserved, ShooterDataModel model, bool value)
    {
        model.flag11 = value;
        exit = 0;
    }

    private static void SetFlag16(ref int state, ref int exit, ref int reserved, ShooterDataModel model, bool value)
    {
        model.flag16 = value;
        exit = 0;
    }

    private static void SetText42(ref int state, ref int exit, ref int reserved, ShooterDataModel model, string value)
    {
        model.text42 = value;
        exit = 0;
    }

    private static string GetText12(ref int state, ref int exit, ref int reserved, ShooterDataModel model)
    {
        string result = model.text12;
        exit = 0;
        return result;
    }

    private static string GetText10(ref int state, ref int exit, ref int reserved, ShooterDataModel model)
    {
        string result = model.text10;
        exit = 0;
        return result;
    }

    private static void SetFlag18(ref int state, ref int exit, ref int reserved, ShooterDataModel model, bool value)
    {
        model.flag18 = value;
        exit = 0;
    }

    private static void SetText37(ref int state, ref int exit, ref int reserved, ShooterDataModel model, string value)
    {
        model.text37 = value;
        exit = 0;
    }

    private static string GetText43(ref int state, ref int exit, ref int reserved, ShooterDataModel model)
    {
        string result = model.text43;
        exit = 0;
        return result;
    }

    private static void SetText8(ref int state, ref int exit, ref int reserved, ShooterDataModel model, string value)
    {
        model.text8 = value;
        exit = 0;
    }

    private static void SetText43(ref int state, ref int exit, ref int reserved, ShooterDataModel model, string value)
    {
        model.text43 = value;
        exit = 0;
    }

    private static void SetText24(ref int state, ref int exit, ref int reserved, ShooterDataModel model, string value)
    {
        model.text24 = value;
        exit = 0;
    }

    private static void SetText5(ref int state, ref int exit, ref int reserved, ShooterDataModel model, string value)
    {
        model.text5 = value;
        exit = 0;
    }

    private static string GetText26(ref int state, ref int exit, ref int reserved, ShooterDataModel model)
    {
        string result = model.text26;
        exit = 0;
        return result;
    }

    private static string GetText17(ref int state, ref int exit, ref int reserved, ShooterDataModel model)
    {
        string result = model.text17;
        exit = 0;
        return result;
    }

    private static string GetText44(ref int state, ref int exit, ref int reserved, ShooterDataModel model)
    {
        string result = model.text44;
        exit = 0;
        return result;
    }

    private static string GetText33(ref int state, ref int exit, ref int reserved, ShooterDataModel model)
    {
        string result = model.text33;
        exit = 0;
        return result;
    }

    /// <summary>
    /// Pairs with GetText34; calling that getter right after this call on the same model returns
    /// the very reference passed here, null included.
    /// </summary>
    private static void SetText34(ref int state, ref int exit, ref int reserved, ShooterDataModel model, string value)
    {
        model.text34 = value;
        exit = 0;
    }

    private static void SetText36(ref int state, ref int exit, ref int reserved, ShooterDataModel model, string value)
    {
        model.text36 = value;
        exit = 0;
    }

    private static string GetText39(ref int state, ref int exit, ref int reserved, ShooterDataModel model)
    {
        string result = model.text39;
        exit = 0;
        return result;
    }

    private static string GetText4(ref int state, ref int exit, ref int reserved, ShooterDataModel model)
    {
        string result = model.text4;
        exit = 0;
        return result;
    }

    private static string GetText40(ref int state, ref int exit, ref int reserved, ShooterDataModel model)
    {
        string result = model.text40;
        exit = 0;
        return result;
    }

    private static void SetFlag14(ref int state, ref int exit, ref int reserved, ShooterDataModel model, bool value)
    {
        model.flag14 = value;
        exit = 0;
    }

    /// <summary>
    /// Writes value into the current property through reflection, then advances index and applies
    /// the same 2-or-7 bound test. The increment runs only after SetValue returns. If SetValue
    /// throws, for example ArgumentException when the property has no set accessor, index still
    /// points at the property that failed. value is passed on as is, null included.
    /// </summary>
    private static void AssignValueAndAdvance(ref int state, ref int exit, ref int reserved, ref System.Reflection.PropertyInfo[] properties, ref int index, ref System.Reflection.PropertyInfo property, ShooterDataModel model, string value)
    {
        property.SetValue(model, value);
        index++;
        int next = ((index < properties.Length) ? 1 : 0) * -5 + 7;
        state = next;
    }

    private static void SetText41(ref int state, ref int exit, ref int reserved, ShooterDataModel model, string value)
    {
        model.text41 = value;
        exit = 0;
    }

    private static string GetText31(ref int state, ref int exit, ref int reserved, ShooterDataModel model)
    {
        string result = model.text31;
        exit = 0;
        return result;
    }

    private static void SetText13(ref int state, ref int exit, ref int reserved, ShooterDataModel model, string value)
    {
        model.text13 = value;
        exit = 0;
    }

    private static void SetText23(ref int state, ref int exit, ref int reserved, ShooterDataModel model, string value)
    {
        model.text23 = value;
        exit = 0;
    }

    private static string GetText24(ref int state, ref int exit, ref int reserved, ShooterDataModel model)
    {
        string result = model.text24;
        exit = 0;
        return result;
    }

    private static void SetText44(ref int state, ref int exit, ref int reserved, ShooterDataModel model, string value)
    {
        model.text44 = value;
        exit = 0;
    }

    private static void SetText16(ref int state, ref int exit, ref int reserved, ShooterDataModel model, string value)
    {
        model.text16 = value;
        exit = 0;
    }

    private static bool GetFlag4(ref int state, ref int exit, ref int reserved, ShooterDataModel model)
    {
        bool result = model.flag4;
        exit = 0;
        return result;
    }

    private static void SetText21(ref int state, ref int exit, ref int reserved, ShooterDataModel model, string value)
    {
        model.text21 = value;
        exit = 0;
    }

    private static bool GetFlag3(ref int state, ref int exit, ref int reserved, ShooterDataModel model)
    {
        bool result = model.flag3;
        exit = 0;
        return result;
    }

    /// <summary>
    /// Returns the raw uint. A caller that casts it to int without checking will see values above
    /// int.MaxValue come out negative; for example, 4294967295 becomes -1.
    /// </summary>
    private static uint GetUnsignedNumber(ref int state, ref int exit, ref int reserved, ShooterDataModel model)
    {
        uint result = model.unsignedNumber;
        exit = 0;
        return result;
    }

    private static bool GetFlag6(ref int state, ref int exit, ref int reserved, ShooterDataModel model)
    {
        bool result = model.flag6;
        exit = 0;
        return result;
    }

    /// <summary>
    /// Returns DateTime.MinValue for a model whose date2 was never set, since that is
    /// default(DateTime).
    /// </summary>
    private static DateTime GetDate2(ref int state, ref int exit, ref int reserved, ShooterDataModel model)
    {
        DateTime result = model.date2;
        exit = 0;
        return result;
    }

    private static bool GetFlag14(ref int state, ref int exit, ref int reserved, ShooterDataModel model)
    {
        bool result = model.flag14;
        exit = 0;
        return result;
    }

    private static void SetText26(ref int state, ref int exit, ref int reserved, ShooterDataModel model, string value)
    {
        model.text26 = value;
        exit = 0;
    }

    private static string GetText32(ref int state, ref int exit, ref int reserved, ShooterDataModel model)
    {
        string result = model.text32;
        exit = 0;
        return result;
    }

    private static void SetFlag12(ref int state, ref int exit, ref int reserved, ShooterDataModel model, bool value)
    {
        model.flag12 = value;
        exit = 0;
    }

    private static string GetText30(ref int state, ref int exit, ref int reserved, ShooterDataModel model)
    {
        string result = model.text30;
        exit = 0;
        return result;
    }

    private static string GetText37(ref int state, ref int exit, ref int reserved, ShooterDataModel model)
    {
        string result = model.text37;
        exit = 0;
        return result;
    }

    private static string GetText16(ref int state, ref int exit, ref int reserved, ShooterDataModel model)
    {
        string result = model.text16;
        exit = 0;
        return result;
    }

    private static bool GetFlag16(ref int state, ref int exit, ref int reserved, ShooterDataModel model)
    {
        bool result = model.flag16;
        exit = 0;
        return result;
    }

    private static void SetText4(ref int state, ref int exit, ref int reserved, ShooterDataModel model, string value)
    {
        model.text4 = value;
        exit = 0;
    }

    private static bool GetFlag8(ref int state, ref int exit, ref int reserved, ShooterDataModel model)
    {
        bool result = model.flag8;
        exit = 0;
        return result;
    }

    private static void SetFlag3(ref int state, ref int exit, ref int reserved, ShooterDataModel model, bool value)
    {
        model.flag3 = value;
        exit = 0;
    }

    private static DateTime GetDate3(ref int state, ref int exit, ref int reserved, ShooterDataModel model)
    {
        DateTime result = model.date3;
        exit = 0;
        return result;
    }

    private static string GetText27(ref int state, ref int exit, ref int reserved, ShooterDataModel model)
    {
        string result = model.text27;
        exit = 0;
        return result;
    }

    private static string GetText7(ref int state, ref int exit, ref int reserved, ShooterDataModel model)
    {
        string result = model.text7;
        exit = 0;
        return result;
    }

    private static void SetText9(ref int state, ref int exit, ref int reserved, ShooterDataModel model, string value)
    {
        model.text9 = value;
        exit = 0;
    }

    private static void SetFlag9(ref int state, ref int exit, ref int reserved, ShooterDataModel model, bool value)
    {
        model.flag9 = value;
        exit = 0;
    }

    private static string GetText5(ref int state, ref int exit, ref int reserved, ShooterDataModel model)
    {
        string result = model.text5;
        exit = 0;
        return result;
    }

    private static void SetText12(ref int state, ref int exit, ref int reserved, ShooterDataModel model, string value)
    {
        model.text12 = value;
        exit = 0;
    }

    private static void SetText27(ref int state, ref int exit, ref int reserved, ShooterDataModel model, string value)
    {
        model.text27 = value;
        exit = 0;
    }

    private static void SetText20(ref int state, ref int exit, ref int reserved, ShooterDataModel model, string value)
    {
        model.text20 = value;
        exit = 0;
    }

    private static bool GetFlag1(ref int state, ref int exit, ref int reserved, ShooterDataModel model)
    {
        bool result = model.flag1;
        exit = 0;
        return result;
    }

    private static void SetDate3(ref int state, ref int exit, ref int reserved, ShooterDataModel model, DateTime value)
    {
        model.date3 = value;
        exit = 0;
    }

    private static string GetText21(ref int state, ref int exit, ref int reserved, ShooterDataModel model)
    {
        string result = model.text21;
        exit = 0;
        return result;
    }

    private static void SetText1(ref int state, ref int exit, ref int reserved, ShooterDataModel model, string value)
    {
        model.text1 = value;
        exit = 0;
    }

    private static string GetText25(ref int state, ref int exit, ref int reserved, ShooterDataModel model)
    {
        string result = model.text25;
        exit = 0;
        return result;
    }

    private static bool GetFlag18(ref int state, ref int exit, ref int reserved, ShooterDataModel model)
    {
        bool result = model.flag18;
        exit = 0;
        return result;
    }

    private static void SetFlag10(ref int state, ref int exit, ref int reserved, ShooterDataModel model, bool value)
    {
        model.flag10 = value;
        exit = 0;
    }

    private static bool GetFlag15(ref int state, ref int exit, ref int reserved, ShooterDataModel model)
    {
        bool result = model.flag15;
        exit = 0;
        return result;
    }

    private static string GetText9(ref int state, ref int exit, ref int reserved, ShooterDataModel model)
    {
        string result = model.text9;
        exit = 0;
        return result;
    }

    private static void SetText35(ref int state, ref int exit, ref int reserved, ShooterDataModel model, string value)
    {
        model.text35 = value;
        exit = 0;
    }

    private static string GetText14(ref int state, ref int exit, ref int reserved, ShooterDataModel model)
    {
        string result = model.text14;
        exit = 0;
        return result;
    }

    private static void SetText19(ref int state, ref int exit, ref int reserved, ShooterDataModel model, string value)
    {
        model.text19 = value;
        exit = 0;
    }

    /// <summary>
    /// Returns null, not an empty string, for a model whose text1 was never set. Calling Length or
    /// another member on that result without a check throws NullReferenceException.
    /// </summary>
    private static string GetText1(ref int state, ref int exit, ref int reserved, ShooterDataModel model)
    {
        string result = model.text1;
        exit = 0;
        return result;
    }

    private static string GetText23(ref int state, ref int exit, ref int reserved, ShooterDataModel model)
    {
        string result = model.text23;
        exit = 0;
        return result;
    }

    private static bool GetFlag13(ref int state, ref int exit, ref int reserved, ShooterDataModel model)
    {
        bool result = model.flag13;
        exit = 0;
        return result;
    }

    private static bool GetFlag11(ref int state, ref int exit, ref int reserved, ShooterDataModel model)
    {
        bool result = model.flag11;
        exit = 0;
        return result;
    }

    private static void SetFlag8(ref int state, ref int exit, ref int reserved, ShooterDataModel model, bool value)
    {
        model.flag8 = value;
        exit = 0;
    }

    private static void SetText6(ref int state, ref int exit, ref int reserved, ShooterDataModel model, string value)
    {
        model.text6 = value;
        exit = 0;
    }

    private static void SetFlag1(ref int state, ref int exit, ref int reserved, ShooterDataModel model, bool value)
    {
        model.flag1 = value;
        exit = 0;
    }

    private static string GetText8(ref int state, ref int exit, ref int reserved, ShooterDataModel model)
    {
        string result = model.text8;
        exit = 0;
        return result;
    }

    private static void SetFlag6(ref int state, ref int exit, ref int reserved, ShooterDataModel model, bool value)
    {
        model.flag6 = value;
        exit = 0;
    }

    /// <summary>
    /// Stores the int as is; int.MinValue and int.MaxValue are kept without clamping.
    /// </summary>
    private static void SetNumber2(ref int state, ref int exit, ref int reserved, ShooterDataModel model, int value)
    {
        model.number2 = value;
        exit = 0;
    }

    private static string GetText2(ref int state, ref int exit, ref int reserved, ShooterDataModel model)
    {
        string result = model.text2;
        exit = 0;
        return result;
    }

    private static void SetFlag20(ref int state, ref int exit, ref int reserved, ShooterDataModel model, bool value)
    {
        model.flag20 = value;
        exit = 0;
    }

    private static void SetFlag17(ref int state, ref int exit, ref int reserved, ShooterDataModel model, bool value)
    {
        model.flag17 = value;
        exit = 0;
    }

    private static void SetFlag5(ref int state, ref int exit, ref int reserved, ShooterDataModel model, bool value)
    {
        model.flag5 = value;
        exit = 0;
    }

    private static bool GetFlag7(ref int state, ref int exit, ref int reserved, ShooterDataModel model)
    {
        bool result = model.flag7;
        exit = 0;
        return result;
    }

    /// <summary>
    /// Ends the walk by setting exit to 0. It leaves state, index and property as they were, the
    /// same way the accessors leave state alone when they finish.
    /// </summary>
    private static void FinishLoop(ref int state, ref int exit, ref int reserved, ref System.Reflection.PropertyInfo[] properties, ref int index, ref System.Reflection.PropertyInfo property, ShooterDataModel model, string value)
    {
        exit = 0;
    }

    private static void SetText29(ref int state, ref int exit, ref int reserved, ShooterDataModel model, string value)
    {
        model.text29 = value;
        exit = 0;
    }

    private static void SetDate2(ref int state, ref int exit, ref int reserved, ShooterDataModel model, DateTime value)
    {
        model.date2 = value;
        exit = 0;
    }

    private static bool GetFlag12(ref int state, ref int exit, ref int reserved, ShooterDataModel model)
    {
        bool result = model.flag12;
        exit = 0;
        return result;
    }

    private static string GetText42(ref int state, ref int exit, ref int reserved, ShooterDataModel model)
    {
        string result = model.text42;
        exit = 0;
        return result;
    }

    /// <summary>
    /// Compares the property's declared type with string by exact Type equality, so only properties
    /// declared as string match. The result is 4 for string (0*1+4) and 5 for any other type
    /// (1*1+4). SelectProperty also writes 5 when it meets the "Afbeelding" name, so a non-string
    /// property and that named property end in the same state value.
    /// </summary>
    private static void CheckPropertyType(ref int state, ref int exit, ref int reserved, ref System.Reflection.PropertyInfo[] properties, ref int index, ref System.Reflection.PropertyInfo property, ShooterDataModel model, string value)
    {
        int num = ((property.PropertyType == typeof(string)) ? 0 : 1);
        int next = num * 1 + 4;
        state = next;
    }

    /// <summary>
    /// Returns 0 for a fresh model, the same value a stored 0 would give.
    /// </summary>
    private static int GetNumber2(ref int state, ref int exit, ref int reserved, ShooterDataModel model)
    {
        int result = model.number2;
        exit = 0;
        return result;
    }

    private static string GetText41(ref int state, ref int exit, ref int reserved, ShooterDataModel model)
    {
        string result = model.text41;
        exit = 0;
        return result;
    }

    private static void SetText30(ref int state, ref int exit, ref int reserved, ShooterDataModel model, string value)
    {
        model.text30 = value;
        exit = 0;
    }

    private static void SetText7(ref int state, ref int exit, ref int reserved, ShooterDataModel model, string value)
    {
        model.text7 = value;
        exit = 0;
    }

    private static string GetText22(ref int state, ref int exit, ref int reserved, ShooterDataModel model)
    {
        string result = model.text22;
        exit = 0;
        return result;
    }

    private static string GetText19(ref int state, ref int exit, ref int reserved, ShooterDataModel model)
    {
        string result = model.text19;
        exit = 0;
        return result;
    }

    private static int GetNumber1(ref int state, ref int exit, ref int reserved, ShooterDataModel model)
    {
        int result = model.number1;
        exit = 0;
        return result;
    }

    private static bool GetFlag9(ref int state, ref int exit, ref int reserved, ShooterDataModel model)
    {
        bool result = model.flag9;
        exit = 0;
        return result;
    }

    /// <summary>
    /// Overwrites flag19 with no check of the old value, so calling it with true on a flag that is
    /// already true is harmless.
    /// </summary>
    private static void SetFlag19(ref int state, ref int exit, ref int reserved, ShooterDataModel model, bool value)
    {
        model.flag19 = value;
        exit = 0;
    }

    private static bool GetFlag17(ref int state, ref int exit, ref int reserved, ShooterDataModel model)
    {
        bool result = model.flag17;
        exit = 0;
        return result;
    }

    private static void SetText31(ref int state, ref int exit, ref int reserved, ShooterDataModel model, string value)
    {
        model.text31 = value;
        exit = 0;
    }

    private static void SetFlag4(ref int state, ref int exit, ref int reserved, ShooterDataModel model, bool value)
    {
        model.flag4 = value;
        exit = 0;
    }

    private static void SetText39(ref int state, ref int exit, ref int reserved, ShooterDataModel model, string value)
    {
        model.text39 = value;
        exit = 0;
    }

    /// <summary>
    /// Returns a copy of date4. On a new model this is DateTime.MinValue, with Kind Unspecified.
    /// </summary>
    private static DateTime GetDate4(ref int state, ref int exit, ref int reserved, ShooterDataModel model)
    {
        DateTime result = model.date4;
        exit = 0;
        return result;
    }

    private static void SetText33(ref int state, ref int exit, ref int reserved, ShooterDataModel model, string value)
    {
        model.text33 = value;
        exit = 0;
    }

    private static string GetText15(ref int state, ref int exit, ref int reserved, ShooterDataModel model)
    {
        string result = model.text15;
        exit = 0;
        return result;
    }

    /// <summary>
    /// Returns a copy of date1 with the Kind that SetDate1 stored. The value is not converted, so a
    /// UTC value comes back as UTC and a local value comes back as local.
    /// </summary>
    private static DateTime GetDate1(ref int state, ref int exit, ref int reserved, ShooterDataModel model)
    {
        DateTime result = model.date1;
        exit = 0;
        return result;
    }

    /// <summary>
    /// The static constructor runs once per app domain, before the first static member is used or
    /// the first instance is created. If InitializeMethodOffsets throws, the type becomes unusable for
    /// the rest of the process and every later access fails with a TypeInitializationException.
    /// </summary>
    static ShooterDataModel() => InitializeMethodOffsets();
}
