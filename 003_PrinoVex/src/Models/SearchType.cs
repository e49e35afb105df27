/*
 * Describes one search option as a numeric value, a name and a description. These are exposed both
 * as public properties and as static per-field accessors over the same three fields, so a value
 * set through one path and read through the other is the same stored value.
 */
using System;

namespace PrinoVex.Models;

public partial class SearchType
{
    private string name;

    private int value;

    private string description;

    private static IntPtr[] methodTable;

    static SearchType() => GenericPargetMonth();

    /// <summary>The type's one-time set-up; it has nothing to prepare.</summary>
    private static void GenericPargetMonth() { }

    /// <summary>
    /// Inside the setter, value is the incoming argument, so this.value is needed to reach the
    /// field; without this. the argument would be assigned to itself.
    /// </summary>
    public int ID { get => value; set => this.value = value; }
    public string Name { get => name; set => name = value; }
    public string ExtraInformation { get => description; set => description = value; }

    private static void SetDescription(ref int a, ref int b, ref int c, SearchType d, string value)
    {
        d.description = value;
        b = 0;
    }

    private static string GetName(ref int a, ref int b, ref int c, SearchType d)
    {
        string result = d.name;
        b = 2;
        return result;
    }

    private static int GetValue(ref int a, ref int b, ref int c, SearchType d)
    {
        int result = d.value;
        b = 0;
        return result;
    }

    private static string GetDescription(ref int a, ref int b, ref int c, SearchType d)
    {
        string result = d.description;
        b = 0;
        return result;
    }

    private static void SetValue(ref int a, ref int b, ref int c, SearchType d, int value)
    {
        d.value = value;
        b = 0;
    }

    private static void SetName(ref int a, ref int b, ref int c, SearchType d, string value)
    {
        d.name = value;
        b = 0;
    }
}
