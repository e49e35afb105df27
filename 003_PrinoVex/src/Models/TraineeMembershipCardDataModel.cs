/*
 * Holds the text for a trainee membership card as strings: names, birth date and place, address,
 * membership and knsa numbers, membership date and a _memberFoto value. Each field has a static
 * getter and setter that take the instance explicitly and write a status number into the second
 * ref argument. Nothing here parses or formats a value, so dates and numbers come back exactly as
 * they were set.
 */
using System;

namespace PrinoVex.Models;

public partial class TraineeMembershipCardDataModel
{
    private string _surname;

    private string _firstname;

    /// <summary>
    /// Birth date and place share one string, so any split between them is left to the code that
    /// builds or reads it.
    /// </summary>
    private string _dobAndPlace;

    private string _adres;

    /// <summary>
    /// Zip code and city are also combined in one string, while _adres holds the street line on its
    /// own.
    /// </summary>
    private string _zipcodeCity;

    private string _membershipNumber;

    private string _knsaNumber;

    /// <summary>
    /// Kept as text rather than a DateTime, so no date check happens and an unparseable value is
    /// stored unchanged.
    /// </summary>
    private string _dateOfMembership;

    /// <summary>
    /// A plain string, not an image object; SetMemberFoto and GetMemberFoto pass it through without
    /// checking its contents.
    /// </summary>
    private string _memberFoto;

    private static IntPtr[] methodTable;

    /// <summary>
    /// The static constructor runs once, before the type is first used.
    /// </summary>
    static TraineeMembershipCardDataModel() => InitializeMethodTable();

    private static void SetDateOfMembership(ref int a, ref int b, ref int c, TraineeMembershipCardDataModel d, string value)
    {
        d._dateOfMembership = value;
        b = 0;
    }

    private static void SetMemberFoto(ref int a, ref int b, ref int c, TraineeMembershipCardDataModel d, string value)
    {
        d._memberFoto = value;
        b = 0;
    }

    private static void SetZipcodeCity(ref int a, ref int b, ref int c, TraineeMembershipCardDataModel d, string value)
    {
        d._zipcodeCity = value;
        b = 0;
    }

    private static void SetKnsaNumber(ref int a, ref int b, ref int c, TraineeMembershipCardDataModel d, string value)
    {
        d._knsaNumber = value;
        b = 0;
    }

    private static string GetKnsaNumber(ref int a, ref int b, ref int c, TraineeMembershipCardDataModel d)
    {
        string result = d._knsaNumber;
        b = 0;
        return result;
    }

    private static string GetMemberFoto(ref int a, ref int b, ref int c, TraineeMembershipCardDataModel d)
    {
        string result = d._memberFoto;
        b = 0;
        return result;
    }

    private static void SetDobAndPlace(ref int a, ref int b, ref int c, TraineeMembershipCardDataModel d, string value)
    {
        d._dobAndPlace = value;
        b = 0;
    }

    private static void SetFirstname(ref int a, ref int b, ref int c, TraineeMembershipCardDataModel d, string value)
    {
        d._firstname = value;
        b = 0;
    }

    private static string GetAdres(ref int a, ref int b, ref int c, TraineeMembershipCardDataModel d)
    {
        string result = d._adres;
        b = 0;
        return result;
    }

    private static void SetMembershipNumber(ref int a, ref int b, ref int c, TraineeMembershipCardDataModel d, string value)
    {
        d._membershipNumber = value;
        b = 0;
    }

    private static string GetDobAndPlace(ref int a, ref int b, ref int c, TraineeMembershipCardDataModel d)
    {
        string result = d._dobAndPlace;
        b = 0;
        return result;
    }

    /// <summary>
    /// The only getter in this class that leaves 2 in b; every other accessor here leaves 0.
    /// </summary>
    private static string GetSurname(ref int a, ref int b, ref int c, TraineeMembershipCardDataModel d)
    {
        string result = d._surname;
        b = 2;
        return result;
    }

    private static string GetMembershipNumber(ref int a, ref int b, ref int c, TraineeMembershipCardDataModel d)
    {
        string result = d._membershipNumber;
        b = 0;
        return result;
    }

    private static void SetAdres(ref int a, ref int b, ref int c, TraineeMembershipCardDataModel d, string value)
    {
        d._adres = value;
        b = 0;
    }

    private static string GetFirstname(ref int a, ref int b, ref int c, TraineeMembershipCardDataModel d)
    {
        string result = d._firstname;
        b = 0;
        return result;
    }

    private static string GetZipcodeCity(ref int a, ref int b, ref int c, TraineeMembershipCardDataModel d)
    {
        string result = d._zipcodeCity;
        b = 0;
        return result;
    }

    private static string GetDateOfMembership(ref int a, ref int b, ref int c, TraineeMembershipCardDataModel d)
    {
        string result = d._dateOfMembership;
        b = 0;
        return result;
    }

    /// <summary>
    /// Overwrites the previous surname without any comparison; a null argument is stored, and
    /// GetSurname then returns null.
    /// </summary>
    private static void SetSurname(ref int a, ref int b, ref int c, TraineeMembershipCardDataModel d, string value)
    {
        d._surname = value;
        b = 0;
    }
}
