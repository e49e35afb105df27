/*
 * Builds a sorted print queue for the label printer by clearing the new-label flag and then
 * letting ProcessLabelAsync fill a fresh list from the pending labels.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PrinoVex.Printers.Interfaces;
using PrinoVex.Printers.Models;
using Microsoft.Maui.Storage;

namespace PrinoVex.Platforms.Windows.Printers;

internal partial class BrivevioPhomemoLabelPrinter : BrivevioPrinterDriverInterface
{
    async Task<SortedList<int, PrintLabelData>> GetPrintQueue()
    {
        DateTime now = DateTime.Now;
        DateTime maxTime = now.AddMinutes(1);
        NewLabelAdded = false;
        SortedList<int, PrintLabelData> printQueue = new();

        // With no pending labels, ProcessLabelAsync is skipped and the caller gets an empty list.
        if (_PrintQueue.Count > 0)
        {
            // Verwerk __eerst__ rustig de bestaande queue
            await ProcessLabelAsync(printQueue);
        }

        return printQueue;
    }
}
