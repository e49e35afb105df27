/*
 * Writes a list of objects to a semicolon-separated text file, overwriting it: CreateCSV opens the
 * writer, has CreateHeader write the first line, then writes each item's public property values in
 * the same order.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using static System.Net.Mime.MediaTypeNames;

namespace PrinoVex.Helpers;

internal partial class CsvFileHelper
{
    /// <summary>
    /// Writes the list to the file: a header line with the property names, then one line per item,
    /// laid out as the header is.
    /// </summary>
    public static void CreateCSV<T>(List<T> list, string filePath)
    {
        using StreamWriter sw = new(filePath, false);
        // The header goes first through the same writer, so it precedes every row.
        CreateHeader(list, sw);
        PropertyInfo[] properties = typeof(T).GetProperties();
        foreach (T item in list)
        {
            // All but the last value are quoted and followed by a semicolon; a null value
            // concatenates as an empty string.
            for (int propIdx = 0; propIdx < properties.Length - 1; propIdx++)
                sw.Write("\"" + properties[propIdx].GetValue(item) + "\";");
            // The last value is unquoted and ends the line, so three properties give "a";"b";c.
            if (properties.Length > 0)
                sw.Write(properties[^1].GetValue(item) + sw.NewLine);
        }
    }

    private static void CreateHeader<T>(List<T> list, StreamWriter sw)
    {
        PropertyInfo[] properties = typeof(T).GetProperties();
        for (int propIdx = 0; propIdx < properties.Length; propIdx++)
        {
            // With no properties nothing is written here or for any row.
            if (propIdx < properties.Length - 1)
                sw.Write("\"" + properties[propIdx].Name + "\";");
            else
            {
                var p = properties[properties.Length - 1];
                var name = p.Name;
                sw.Write(name + sw.NewLine);
            }
        }
    }
}
