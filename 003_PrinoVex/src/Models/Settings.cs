/*
 * Keeps the club's contact details as thirteen plain strings: a street address block, a separate
 * postbox block, bank account data, a chamber of commerce number, a knsa number and a phone
 * number. Each field has a static getter and setter that take the Settings instance explicitly and
 * report a status number in the second ref argument. No accessor validates or trims its input, so
 * null and empty strings are stored and returned as given.
 */
using System;

namespace PrinoVex.Models;

public partial class Settings
{
    /// <summary>
    /// Backs both the public Name property and the GetName and SetName accessors, so either path
    /// updates the same value.
    /// </summary>
    private string _name;

    /// <summary>
    /// The street address is split over _address, _zipCode and _city; nothing here combines them,
    /// so each must be set on its own.
    /// </summary>
    private string _address;

    private string _zipCode;

    private string _city;

    /// <summary>
    /// Account number and account holder name are stored independently; setting one does not clear
    /// or check the other.
    /// </summary>
    private string _bankAccountNumber;

    private string _bankAccountName;

    private string _chamberOfCommerceNumber;

    private string _knsaNumber;

    private string _phoneNumber;

    /// <summary>
    /// The postbox block repeats the street address layout in four fields with its own name line;
    /// its getters return these fields as stored, with no fallback to the street address when they
    /// are null.
    /// </summary>
    private string _postboxName;

    private string _postboxAddress;

    private string _postboxZipCode;

    private string _postboxCity;

    /// <summary>
    /// Shared by all instances; InitializeMethodTable gives it an empty array when the type is
    /// first used, so it is non-null but has no entries.
    /// </summary>
    private static IntPtr[] methodTable;

    static Settings() => InitializeMethodTable();

    private static void InitializeMethodTable() => methodTable = [];

    /// <summary>
    /// The club name, as Settings.json stores it.
    /// </summary>
    public string Name { get => _name; set => _name = value; }

    /// <summary>
    /// Each getter returns its field as stored, so a field that was never set reads as null.
    /// </summary>
    private static string GetPostboxName(ref int a, ref int b, ref int c, Settings d)
    {
        string result = d._postboxName;
        b = 0;
        return result;
    }

    private static string GetBankAccountName(ref int a, ref int b, ref int c, Settings d)
    {
        string result = d._bankAccountName;
        b = 0;
        return result;
    }

    private static void SetPostboxAddress(ref int a, ref int b, ref int c, Settings d, string value)
    {
        d._postboxAddress = value;
        b = 0;
    }

    /// <summary>
    /// The only accessor here that leaves 1 in b; the other twelve getters and all thirteen setters
    /// leave 0.
    /// </summary>
    private static string GetName(ref int a, ref int b, ref int c, Settings d)
    {
        string result = d._name;
        b = 1;
        return result;
    }

    private static string GetKnsaNumber(ref int a, ref int b, ref int c, Settings d)
    {
        string result = d._knsaNumber;
        b = 0;
        return result;
    }

    private static string GetChamberOfCommerceNumber(ref int a, ref int b, ref int c, Settings d)
    {
        string result = d._chamberOfCommerceNumber;
        b = 0;
        return result;
    }

    private static string GetZipCode(ref int a, ref int b, ref int c, Settings d)
    {
        string result = d._zipCode;
        b = 0;
        return result;
    }

    private static string GetBankAccountNumber(ref int a, ref int b, ref int c, Settings d)
    {
        string result = d._bankAccountNumber;
        b = 0;
        return result;
    }

    private static void SetBankAccountName(ref int a, ref int b, ref int c, Settings d, string value)
    {
        d._bankAccountName = value;
        b = 0;
    }

    private static void SetChamberOfCommerceNumber(ref int a, ref int b, ref int c, Settings d, string value)
    {
        d._chamberOfCommerceNumber = value;
        b = 0;
    }

    private static void SetAddress(ref int a, ref int b, ref int c, Settings d, string value)
    {
        d._address = value;
        b = 0;
    }

    private static string GetPhoneNumber(ref int a, ref int b, ref int c, Settings d)
    {
        string result = d._phoneNumber;
        b = 0;
        return result;
    }

    private static void SetPhoneNumber(ref int a, ref int b, ref int c, Settings d, string value)
    {
        d._phoneNumber = value;
        b = 0;
    }

    private static void SetKnsaNumber(ref int a, ref int b, ref int c, Settings d, string value)
    {
        d._knsaNumber = value;
        b = 0;
    }

    private static void SetZipCode(ref int a, ref int b, ref int c, Settings d, string value)
    {
        d._zipCode = value;
        b = 0;
    }

    private static void SetPostboxZipCode(ref int a, ref int b, ref int c, Settings d, string value)
    {
        d._postboxZipCode = value;
        b = 0;
    }

    private static void SetCity(ref int a, ref int b, ref int c, Settings d, string value)
    {
        d._city = value;
        b = 0;
    }

    private static string GetPostboxCity(ref int a, ref int b, ref int c, Settings d)
    {
        string result = d._postboxCity;
        b = 0;
        return result;
    }

    private static string GetAddress(ref int a, ref int b, ref int c, Settings d)
    {
        string result = d._address;
        b = 0;
        return result;
    }

    private static string GetPostboxAddress(ref int a, ref int b, ref int c, Settings d)
    {
        string result = d._postboxAddress;
        b = 0;
        return result;
    }

    /// <summary>
    /// Writes the same field as the Name property's setter, and leaves 0 in b, unlike GetName.
    /// </summary>
    private static void SetName(ref int a, ref int b, ref int c, Settings d, string value)
    {
        d._name = value;
        b = 0;
    }

    private static void SetPostboxCity(ref int a, ref int b, ref int c, Settings d, string value)
    {
        d._postboxCity = value;
        b = 0;
    }

    private static void SetBankAccountNumber(ref int a, ref int b, ref int c, Settings d, string value)
    {
        d._bankAccountNumber = value;
        b = 0;
    }

    private static string GetPostboxZipCode(ref int a, ref int b, ref int c, Settings d)
    {
        string result = d._postboxZipCode;
        b = 0;
        return result;
    }

    private static string GetCity(ref int a, ref int b, ref int c, Settings d)
    {
        string result = d._city;
        b = 0;
        return result;
    }

    private static void SetPostboxName(ref int a, ref int b, ref int c, Settings d, string value)
    {
        d._postboxName = value;
        b = 0;
    }
}
