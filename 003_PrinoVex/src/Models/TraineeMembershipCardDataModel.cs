using System;

namespace PrinoVex.Models;

public partial class TraineeMembershipCardDataModel
{
    /// <summary>
    /// These nine strings are held as given for the card. Nothing here limits their length or
    /// rejects null, so any length limit the card needs is the caller's responsibility.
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

    private static IntPtr[] methodTable;

    /// <summary>
    /// The type initializer runs once before any accessor in this class is used.
    /// </summary>
    static TraineeMembershipCardDataModel() => InitializeMethodTable();

    private static void SetValueH(ref int a, ref int b, ref int c, TraineeMembershipCardDataModel d, string value)
    {
        d.valueH = value;
        b = 0;
    }

    private static void SetValueI(ref int a, ref int b, ref int c, TraineeMembershipCardDataModel d, string value)
    {
        d.valueI = value;
        b = 0;
    }

    private static void SetValueE(ref int a, ref int b, ref int c, TraineeMembershipCardDataModel d, string value)
    {
        d.valueE = value;
        b = 0;
    }

    private static void SetValueG(ref int a, ref int b, ref int c, TraineeMembershipCardDataModel d, string value)
    {
        d.valueG = value;
        b = 0;
    }

    private static string GetValueG(ref int a, ref int b, ref int c, TraineeMembershipCardDataModel d)
    {
        string result = d.valueG;
        b = 0;
        return result;
    }

    private static string GetValueI(ref int a, ref int b, ref int c, TraineeMembershipCardDataModel d)
    {
        string result = d.valueI;
        b = 0;
        return result;
    }

    private static void SetValueC(ref int a, ref int b, ref int c, TraineeMembershipCardDataModel d, string value)
    {
        d.valueC = value;
        b = 0;
    }

    private static void SetValueB(ref int a, ref int b, ref int c, TraineeMembershipCardDataModel d, string value)
    {
        d.valueB = value;
        b = 0;
    }

    private static string GetValueD(ref int a, ref int b, ref int c, TraineeMembershipCardDataModel d)
    {
        string result = d.valueD;
        b = 0;
        return result;
    }

    private static void SetValueF(ref int a, ref int b, ref int c, TraineeMembershipCardDataModel d, string value)
    {
        d.valueF = value;
        b = 0;
    }

    private static string GetValueC(ref int a, ref int b, ref int c, TraineeMembershipCardDataModel d)
    {
        string result = d.valueC;
        b = 0;
        return result;
    }

    /// <summary>
    /// This is the only accessor in this class that leaves 2 in b. The other seventeen leave 0.
    /// </summary>
    private static string GetValueA(ref int a, ref int b, ref int c, TraineeMembershipCardDataModel d)
    {
        string result = d.valueA;
        b = 2;
        return result;
    }

    private static string GetValueF(ref int a, ref int b, ref int c, TraineeMembershipCardDataModel d)
    {
        string result = d.valueF;
        b = 0;
        return result;
    }

    private static void SetValueD(ref int a, ref int b, ref int c, TraineeMembershipCardDataModel d, string value)
    {
        d.valueD = value;
        b = 0;
    }

    private static string GetValueB(ref int a, ref int b, ref int c, TraineeMembershipCardDataModel d)
    {
        string result = d.valueB;
        b = 0;
        return result;
    }

    private static string GetValueE(ref int a, ref int b, ref int c, TraineeMembershipCardDataModel d)
    {
        string result = d.valueE;
        b = 0;
        return result;
    }

    private static string GetValueH(ref int a, ref int b, ref int c, TraineeMembershipCardDataModel d)
    {
        string result = d.valueH;
        b = 0;
        return result;
    }

    /// <summary>
    /// Setting a value overwrites the earlier one, and no notification is raised.
    /// </summary>
    private static void SetValueA(ref int a, ref int b, ref int c, TraineeMembershipCardDataModel d, string value)
    {
        d.valueA = value;
        b = 0;
    }
}
