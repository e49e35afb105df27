/*
 * Declares an empty static class in the Windows printers namespace.
 */
using Windows.Storage;
using Windows.Storage.Streams;
using System.Runtime.InteropServices.WindowsRuntime;

namespace PrinoVex.Platforms.Windows.Printers;

public static class BrivevioPhomemoLabelPrinterWinRT {}
