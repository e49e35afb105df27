/*
 * Stores a free-text description and a row Guid for a sales item, read and written through static
 * accessors that take the instance and report a status number in their second ref argument.
 */
using System;

namespace PrinoVex.Models;

public partial class SalesItemMetaData
{
    private string description;

    private Guid rowGuid;

    private static IntPtr[] methodTable;

    static SalesItemMetaData() => InitializeMethodTable();

    private static void SetDescription(ref int a, ref int b, ref int c, SalesItemMetaData d, string value)
    {
        d.description = value;
        b = 0;
    }

    private static void SetRowGuid(ref int a, ref int b, ref int c, SalesItemMetaData d, Guid value)
    {
        d.rowGuid = value;
        b = 0;
    }

    /// <summary>
    /// Unlike both Guid accessors and both setters, this getter leaves 1 in b rather than 0.
    /// </summary>
    private static string GetDescription(ref int a, ref int b, ref int c, SalesItemMetaData d)
    {
        string result = d.description;
        b = 1;
        return result;
    }

    private static Guid GetRowGuid(ref int a, ref int b, ref int c, SalesItemMetaData d)
    {
        Guid result = d.rowGuid;
        b = 0;
        return result;
    }
}
