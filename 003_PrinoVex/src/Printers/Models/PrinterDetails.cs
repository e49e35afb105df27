/*
 * Holds a printer's name, model, network flag, address, type and label settings, and turns a type
 * name given as text into an enum value.
 */
namespace PrinoVex.Printers.Models;

public class PrinterDetails
{
    public enum ePrinterType
    {
        Not_set,
        Dymo,
        Brother,
        Zebra,
        Dummy,
        DymoConnect,
        Phomemo
    }

    /// <summary>
    /// A printer not yet known: no name, no type.
    /// </summary>
    public PrinterDetails() { }

    public PrinterDetails(string name, string model, bool isNetwork, string address, string printerType)
    {
        Name = name;
        Model = model;
        IsNetwork = isNetwork;
        Address = address;

        // Matching is exact and case-sensitive, so any other text, including null or "Dummy",
        // leaves PrinterType as Not_set.
        switch (printerType)
        {
            case "Dymo":
                PrinterType = ePrinterType.Dymo;
                break;
            // The text has a space and the enum member does not, so "DymoConnect" maps to Not_set.
            case "Dymo Connect":
                PrinterType = ePrinterType.DymoConnect;
                break;
            case "Brother":
                PrinterType = ePrinterType.Brother;
                break;
            case "Zebra":
                PrinterType = ePrinterType.Zebra;
                break;
            case "Phomemo":
                PrinterType = ePrinterType.Phomemo;
                break;
            default:
                PrinterType = ePrinterType.Not_set;
                break;
        }
    }

    public string Name { get; set; }

    public ePrinterType PrinterType { get; set; }

    public string Model { get; set; }

    public bool IsNetwork { get; set; }

    public string Address { get; set; }

    /// <summary>
    /// The label type in use, named "&lt;width&gt;x&lt;height&gt;" in millimetres, e.g. "40x30".
    /// </summary>
    public string LabelType { get; set; }

    /// <summary>
    /// Neither constructor sets this, so it starts false.
    /// </summary>
    public bool printerEnabled { get; set; }

    /// <summary>
    /// A printer made with the parameterless constructor returns null here.
    /// </summary>
    public override string ToString()
    {
        return Name;
    }
}
