/*
 * Prints a label through bpac: the singleton, on a thread-pool task, opens a label template, puts
 * the card text into its "code" object, prints and closes it.
 */
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using System.Drawing.Imaging;
using bpac;

namespace PrinoVex.Platforms.Windows.Printers;

public class BrivevioPhomemoLabelPrinterEngine
{
    public static BrivevioPhomemoLabelPrinterEngine Instance { get; } = new();

    private BrivevioPhomemoLabelPrinterEngine()
    {

    }

    public async Task PrinterLabel(string labelFile, string shooterDataCard)
    {
        await Task.Run(() =>
        {
            var doc = new Document();

            if (!doc.Open(labelFile))
            {
                throw new InvalidOperationException($"Kan label file niet openen: {labelFile}");
            }

            var obj = doc.GetObject("code");
            obj.Text = shooterDataCard;

            int success = doc.Print();
            doc.Close();

            // The print result is checked only after Close, so the document is already closed when
            // a 0 result is thrown as a failure.
            if (success == 0)
            {
                throw new InvalidOperationException("Printen mislukt.");
            }
        });
    }

}
