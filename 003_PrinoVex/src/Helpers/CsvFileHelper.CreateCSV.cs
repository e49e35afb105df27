using System.Reflection;

namespace PrinoVex.Helpers;

internal partial class CsvFileHelper
{
    /// <summary>
    /// Writes the list to a CSV file: the header from CreateHeader, then one line per item with the
    /// values in the same order and quoting (semicolon separated, the last column unquoted).
    /// </summary>
    public static void CreateCSV<T>(List<T> list, string filePath)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(filePath)!);
        using StreamWriter sw = new StreamWriter(filePath, false);
        CreateHeader(list, sw);

        PropertyInfo[] properties = typeof(T).GetProperties();
        foreach (var item in list)
        {
            var values = properties.Select(p => Convert.ToString(p.GetValue(item)) ?? string.Empty).ToArray();
            for (int propIdx = 0; propIdx < values.Length; propIdx++)
            {
                if (propIdx < values.Length - 1)
                    sw.Write("\"" + values[propIdx] + "\";");
                else
                    sw.Write(values[propIdx] + sw.NewLine);
            }
        }
    }
}
