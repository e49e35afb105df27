using System;

namespace PrinoVex.Models;

public partial class Settings
{
    /// <summary>
    /// The thirteen settings are all strings held as given. Nothing here parses, trims or checks
    /// them.
    /// </summary>
    private string valueA;

    private string valueB;

    private string valueC;

    private string valueD;

    private string valueE;

    private string valueF;

    private string valueG;

    private string valueH;

    private string valueI;

    private string valueJ;

    private string valueK;

    private string valueL;

    private string valueM;

    /// <summary>
    /// Each getter and setter is a static method that takes the instance as the fourth argument and
    /// reports through the ref ints.
    /// </summary>
    private static IntPtr[] methodTable;

    static Settings() => ThrowOnEventWriteErrorsOnlyIfNeededForRegistration();

    private static void ThrowOnEventWriteErrorsOnlyIfNeededForRegistration() => methodTable = [];

    /// <summary>
    /// The club name, as Settings.json stores it.
    /// </summary>
    public string Name { get => valueA; set => valueA = value; }

    private static string GetValueJ(ref int a, ref int b, ref int c, Settings d)
    {
        string result = d.valueJ;
        b = 0;
        return result;
    }

    private static string GetValueF(ref int a, ref int b, ref int c, Settings d)
    {
        string result = d.valueF;
        b = 0;
        return result;
    }

    private static void SetValueK(ref int a, ref int b, ref int c, Settings d, string value)
    {
        d.valueK = value;
        b = 0;
    }

    /// <summary>
    /// This is the only accessor in Settings that writes 1 to b. All 25 other getters and setters
    /// write 0, so b identifies this read.
    /// </summary>
    private static string GetValueA(ref int a, ref int b, ref int c, Settings d)
    {
        string result = d.valueA;
        b = 1;
        return result;
    }

    private static string GetValueH(ref int a, ref int b, ref int c, Settings d)
    {
        string result = d.valueH;
        b = 0;
        return result;
    }

    private static string GetValueG(ref int a, ref int b, ref int c, Settings d)
    {
        string result = d.valueG;
        b = 0;
        return result;
    }

    private static string GetValueC(ref int a, ref int b, ref int c, Settings d)
    {
        string result = d.valueC;
        b = 0;
        return result;
    }

    private static string GetValueE(ref int a, ref int b, ref int c, Settings d)
    {
        string result = d.valueE;
        b = 0;
        return result;
    }

    private static void SetValueF(ref int a, ref int b, ref int c, Settings d, string value)
    {
        d.valueF = value;
        b = 0;
    }

    private static void SetValueG(ref int a, ref int b, ref int c, Settings d, string value)
    {
        d.valueG = value;
        b = 0;
    }

    private static void SetValueB(ref int a, ref int b, ref int c, Settings d, string value)
    {
        d.valueB = value;
        b = 0;
    }

    private static string GetValueI(ref int a, ref int b, ref int c, Settings d)
    {
        string result = d.valueI;
        b = 0;
        return result;
    }

    private static void SetValueI(ref int a, ref int b, ref int c, Settings d, string value)
    {
        d.valueI = value;
        b = 0;
    }

    private static void SetValueH(ref int a, ref int b, ref int c, Settings d, string value)
    {
        d.valueH = value;
        b = 0;
    }

    private static void SetValueC(ref int a, ref int b, ref int c, Settings d, string value)
    {
        d.valueC = value;
        b = 0;
    }

    private static void SetValueL(ref int a, ref int b, ref int c, Settings d, string value)
    {
        d.valueL = value;
        b = 0;
    }

    private static void SetValueD(ref int a, ref int b, ref int c, Settings d, string value)
    {
        d.valueD = value;
        b = 0;
    }

    private static string GetValueM(ref int a, ref int b, ref int c, Settings d)
    {
        string result = d.valueM;
        b = 0;
        return result;
    }

    private static string GetValueB(ref int a, ref int b, ref int c, Settings d)
    {
        string result = d.valueB;
        b = 0;
        return result;
    }

    private static string GetValueK(ref int a, ref int b, ref int c, Settings d)
    {
        string result = d.valueK;
        b = 0;
        return result;
    }

    /// <summary>
    /// Null and empty strings are stored unchanged. Any check on a value has to happen before this
    /// call.
    /// </summary>
    private static void SetValueA(ref int a, ref int b, ref int c, Settings d, string value)
    {
        d.valueA = value;
        b = 0;
    }

    private static void SetValueM(ref int a, ref int b, ref int c, Settings d, string value)
    {
        d.valueM = value;
        b = 0;
    }

    private static void SetValueE(ref int a, ref int b, ref int c, Settings d, string value)
    {
        d.valueE = value;
        b = 0;
    }

    private static string GetValueL(ref int a, ref int b, ref int c, Settings d)
    {
        string result = d.valueL;
        b = 0;
        return result;
    }

    private static string GetValueD(ref int a, ref int b, ref int c, Settings d)
    {
        string result = d.valueD;
        b = 0;
        return result;
    }

    private static void SetValueJ(ref int a, ref int b, ref int c, Settings d, string value)
    {
        d.valueJ = value;
        b = 0;
    }
}
