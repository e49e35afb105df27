/*
 * Holds the display data for one member entry: a color, four text lines, two dates, two integers
 * and an image source. Every field has a static getter and setter that take the instance
 * explicitly and write a status number into their second ref argument. The fields do not depend on
 * one another, and no accessor here raises a change notification.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using System;

namespace PrinoVex.Models;

public partial class TotalPresentMemberModel
{
    /// <summary>
    /// Color and ImageSource are reference types, so their setters store the reference passed in
    /// rather than a copy.
    /// </summary>
    private Color color;

    private string firstText;

    /// <summary>
    /// Both dates are DateTime values, so they are copied on set and get, and they read as
    /// DateTime.MinValue on a new instance.
    /// </summary>
    private DateTime firstDate;

    private DateTime secondDate;

    private string secondText;

    private string thirdText;

    /// <summary>
    /// Both numbers are plain ints that start at 0; no accessor limits their range, so negative
    /// values are kept as given.
    /// </summary>
    private int firstNumber;

    private int secondNumber;

    private string fourthText;

    /// <summary>
    /// Null is stored as given, and GetImage then returns null, so callers must handle that case.
    /// </summary>
    private ImageSource image;

    private static IntPtr[] methodTable;

    /// <summary>
    /// The static constructor runs HOSTEDPhi once, before the type is first used.
    /// </summary>
    static TotalPresentMemberModel() => HOSTEDPhi();

    /// <summary>The type's one-time set-up: its step table starts empty.</summary>
    private static void HOSTEDPhi() => methodTable = [];

    private static string GetFourthText(ref int a, ref int b, ref int c, TotalPresentMemberModel d)
    {
        string result = d.fourthText;
        b = 0;
        return result;
    }

    private static string GetThirdText(ref int a, ref int b, ref int c, TotalPresentMemberModel d)
    {
        string result = d.thirdText;
        b = 0;
        return result;
    }

    /// <summary>
    /// Setters only assign the field and clear b; they do not compare with the old value, so
    /// setting the same date again still writes.
    /// </summary>
    private static void SetSecondDate(ref int a, ref int b, ref int c, TotalPresentMemberModel d, DateTime value)
    {
        d.secondDate = value;
        b = 0;
    }

    private static void SetColor(ref int a, ref int b, ref int c, TotalPresentMemberModel d, Color value)
    {
        d.color = value;
        b = 0;
    }

    private static void SetThirdText(ref int a, ref int b, ref int c, TotalPresentMemberModel d, string value)
    {
        d.thirdText = value;
        b = 0;
    }

    private static DateTime GetFirstDate(ref int a, ref int b, ref int c, TotalPresentMemberModel d)
    {
        DateTime result = d.firstDate;
        b = 0;
        return result;
    }

    private static void SetSecondText(ref int a, ref int b, ref int c, TotalPresentMemberModel d, string value)
    {
        d.secondText = value;
        b = 0;
    }

    private static int GetFirstNumber(ref int a, ref int b, ref int c, TotalPresentMemberModel d)
    {
        int result = d.firstNumber;
        b = 0;
        return result;
    }

    private static string GetFirstText(ref int a, ref int b, ref int c, TotalPresentMemberModel d)
    {
        string result = d.firstText;
        b = 0;
        return result;
    }

    private static void SetImage(ref int a, ref int b, ref int c, TotalPresentMemberModel d, ImageSource value)
    {
        d.image = value;
        b = 0;
    }

    private static void SetFirstText(ref int a, ref int b, ref int c, TotalPresentMemberModel d, string value)
    {
        d.firstText = value;
        b = 0;
    }

    private static DateTime GetSecondDate(ref int a, ref int b, ref int c, TotalPresentMemberModel d)
    {
        DateTime result = d.secondDate;
        b = 0;
        return result;
    }

    private static void SetFirstDate(ref int a, ref int b, ref int c, TotalPresentMemberModel d, DateTime value)
    {
        d.firstDate = value;
        b = 0;
    }

    private static string GetSecondText(ref int a, ref int b, ref int c, TotalPresentMemberModel d)
    {
        string result = d.secondText;
        b = 0;
        return result;
    }

    private static void SetFourthText(ref int a, ref int b, ref int c, TotalPresentMemberModel d, string value)
    {
        d.fourthText = value;
        b = 0;
    }

    private static void SetSecondNumber(ref int a, ref int b, ref int c, TotalPresentMemberModel d, int value)
    {
        d.secondNumber = value;
        b = 0;
    }

    private static void SetFirstNumber(ref int a, ref int b, ref int c, TotalPresentMemberModel d, int value)
    {
        d.firstNumber = value;
        b = 0;
    }

    private static ImageSource GetImage(ref int a, ref int b, ref int c, TotalPresentMemberModel d)
    {
        ImageSource result = d.image;
        b = 0;
        return result;
    }

    /// <summary>
    /// Returns the stored Color unchanged, but unlike every other getter in this class it leaves 1
    /// in b rather than 0.
    /// </summary>
    private static Color GetColor(ref int a, ref int b, ref int c, TotalPresentMemberModel d)
    {
        Color result = d.color;
        b = 1;
        return result;
    }

    private static int GetSecondNumber(ref int a, ref int b, ref int c, TotalPresentMemberModel d)
    {
        int result = d.secondNumber;
        b = 0;
        return result;
    }
}
