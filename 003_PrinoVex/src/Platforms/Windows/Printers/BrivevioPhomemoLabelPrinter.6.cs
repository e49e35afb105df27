/*
 * Drives a Windows label printer through System.Drawing printing, taking jobs from the shared
 * _PrintQueue and printing each label as one page. StartPhomemoPrinterProcess loops until
 * cancelled: it moves every queued item into a local batch sorted by PrintIndex, then calls
 * PrintPhomemoLabel once per copy with fixed pauses between prints. PrintPhomemoLabel turns the
 * settings' LabelType into a PaperSize, hooks a PrintPage handler that draws either the cached
 * _ImageBitmap or a generated QR image, prints, and unhooks the handler. Readiness is the single
 * _printerReady flag, set by OpenBluetoothConnection and cleared by CloseConnection and
 * ReconnectBluetoothDevice.
 */
using PrinoVex.Printers;
using PrinoVex.Printers.Interfaces;
using PrinoVex.Printers.Models;

using Microsoft.Extensions.Logging;

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Color = System.Drawing.Color;
using Font = System.Drawing.Font;
using Point = System.Drawing.Point;
using Rectangle = System.Drawing.Rectangle;
using Size = System.Drawing.Size;
using SystemIOPath = System.IO.Path;

namespace PrinoVex.Platforms.Windows.Printers
{
    /// <summary>
    /// Windows Driver for Phomemmo M120 USB Label Printer
    /// </summary>
    internal class BrivevioPhomemoLabelPrinter : BrivevioPrinterDriverInterface, IDisposable
    {
        public BrivevioPhomemoLabelPrinter() : base()
        {
            // The LabelType of these settings is what PrintPhomemoLabel later parses into the page
            // size.
            _settings = new BrivevioLabelPrinterSettings(BrivevioQuickPrintingPrinter.PhomemoM120);
        }

        /// <summary>
        /// Implement the disposer from IDisposable
        /// </summary>
        public void Dispose()
        { }

        /// <summary>
        /// Async method to start label printing proces
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        public async Task StartPhomemoPrinterProcess(CancellationToken token)
        {
            // Deadline for the once-a-minute connection check; it is pushed forward by one minute
            // each time it passes.
            DateTime LockForReconnectExpires = DateTime.Now.AddMinutes(1);
            // Null means no batch is held. SortedList makes the batch print in PrintIndex order,
            // and a duplicate PrintIndex within one batch makes Add throw ArgumentException.
            SortedList<int, PrintLabelData>? PrintLabelQueue = null;      

            try
            {
                while (!token.IsCancellationRequested)
                {
                    // Runs only for a batch that exists and is empty; with a null batch the ?.
                    // yields null, which is not equal to 0.
                    if (PrintLabelQueue?.Count == 0 &&
                        _ImageBitmap != null)
                    {
                        _ImageBitmap?.Dispose();
                        _ImageBitmap = null;

                        GC.Collect();
                    }

                    // A new batch is taken only when nothing is pending locally, so jobs queued
                    // during printing wait for the next batch.
                    if (_PrintQueue.Count > 0 && 
                        _printerReady &&
                        (PrintLabelQueue == null || PrintLabelQueue.Count == 0) &&
                        !IsBusy())
                    {
                        PrintLabelQueue = [];

                        do
                        {
                            // Takes items from the head one by one until the shared queue is
                            // empty, so the whole queue goes into one batch.
                            var printLabelData = _PrintQueue.First();

                            PrintLabelQueue.Add(printLabelData.PrintIndex, printLabelData);
                            
                            _PrintQueue.RemoveAt(0);

                        } while (_PrintQueue.Count > 0);
                    }

                    if (PrintLabelQueue != null && PrintLabelQueue.Count > 0)
                    {
                        foreach (var labelPrintItem in PrintLabelQueue)
                        {
                            // Because the copy loop is do-while, at least one copy prints:
                            // NumberOfLabels 3 prints three times (3→2→1→0), while 0 prints once
                            // and leaves -1.
                            var stickers = labelPrintItem.Value.NumberOfLabels;

                            do 
                            {
                                // A failed print abandons the remaining copies of this item only;
                                // the foreach goes on to the next item.
                                if (!await PrintPhomemoLabel(labelPrintItem.Value))
                                {
                                    _logger.LogError("Error during Phomemo label printing...");
                                    break;
                                }

                                stickers--;
                                
                                // Only the first delay honours the token, throwing
                                // OperationCanceledException on cancellation, which the catch
                                // below does not handle; the 2800 ms wait runs regardless, giving
                                // about 3 s between copies.
                                await Task.Delay(250, token);
                                await Task.Delay(2800);

                            } while (stickers > 0 && !IsBusy());

                            // Extra pause between different batch items, after the last copy of
                            // each.
                            await Task.Delay(2800);
                        }

                        // Dropping the batch to null re-enables the intake check above on the next
                        // pass.
                        PrintLabelQueue.Clear();

                        _ImageBitmap?.Dispose();
                        _ImageBitmap = null;

                        PrintLabelQueue = null;
                    }

                    if (token.IsCancellationRequested)
                    {
                        break;
                    }

                    await Task.Delay(250, token);

                    if (DateTime.Now >= LockForReconnectExpires)
                    {
                        LockForReconnectExpires = DateTime.Now.AddMinutes(1);
                        PrintLabelQueue = null;

                        if (!_printerReady)
                        {
                            // Called only when the flag is false; it leaves the flag false.
                            ReconnectBluetoothDevice();
                        }
                        else
                        {
                            _logger.LogInformation("Phomemo printer connected...");
                        }
                    }
                }

                _logger.LogInformation("Phomemo printer queue processing stopped...");
            }
            catch (ThreadAbortException ex)
            {
                // Only ThreadAbortException is handled here, and it raises OnDriverError for
                // listeners.
                _logger.LogError(ex, "Phomemo printer processing job is terminated.");
                OnDriverError?.Invoke();
            }
        } 

        /// <summary>
        /// Prints label via WinForms and GDI Code mechanism
        /// </summary>
        /// <param name="phomemoLabelInfo"></param>        
        PrintPageEventHandler eventHandler = null;

        /// <summary>
        /// Returns false on missing settings, an unparsable or non-positive LabelType, a failure
        /// building the handler or a print exception; returns true once Print returns.
        /// </summary>
        public async Task<bool> PrintPhomemoLabel(PrintLabelData phomemoLabelInfo)
        {
            PaperSize? newLabelSize;
            PrintDocument pd = this.GetPrinterDocument();
            int dotsPerInchX;
            int dotsPerInchY;

            if (_settings == null )
            {
                _logger.LogInformation("Settings not initialized.");
                return false;
            }

            // LabelType must hold two numbers separated by 'x'; parts after the second are
            // ignored, and non-numeric parts make Convert.ToInt32 throw and the method return
            // false.
            string[] size = _settings.LabelType.Split('x');
            Size printSize;

            if (size.Length < 2)
            {
                _logger.LogError("Incorrect label type file name used.");
                return false;
            }

            try
            {
                dotsPerInchX = Convert.ToInt32(size[0]);                
            }
            catch (Exception)
            {
                _logger.LogInformation("Incorrect vertical labelsize elements.");
                return false;
            }
            
            try
            {
                dotsPerInchY = Convert.ToInt32(size[1]);
            }
            catch (Exception)
            {
                _logger.LogInformation("Incorrect horizontal labelsize elements.");
                return false;
            }

            if (dotsPerInchX <= 0 || dotsPerInchY <= 0)
            {
                _logger.LogInformation("Incorrect dimensions...");
                return false;
            }

            // Two sizes override the first number: a second number of 25 forces 40, and "30x30"
            // becomes 25 by 30, giving width 3.0 × 0.3937 → 118 and height 2.5 × 0.3937 → 98.
            if (dotsPerInchY == 25)
            {
                dotsPerInchX = 40;
            }
            else 
            if (dotsPerInchY == 30 && 
                dotsPerInchX == 30)
            {
                dotsPerInchX = 25;
            }
        
            try
            {
                // Millimetres are turned into inches. For "42x25", Y=25 forces X=40, giving width
                // 2.5 * 0.3937 ≈ 0.98 → 98 and height 4.0 * 0.3937 ≈ 1.57 → 157, the hundredths of
                // an inch PaperSize takes.
                double width = ((double)dotsPerInchY / 10) * 0.39370078740157;
                double height = ((double)dotsPerInchX / 10) * 0.39370078740157;

                // The cast truncates, so 118.11 becomes 118.
                printSize = new Size((int)(width * 100), (int)(height * 100));
                newLabelSize = new PaperSize("BrivevioDymoLabel", printSize.Width, printSize.Height);                
            
            }
            catch (Exception ex)
            {
                _logger.LogInformation(ex.Message);

                _logger.LogWarning(string.Format("Kan de te gebruiken labelformaat {0} en 42mm x 25mm niet kleven.", phomemoLabelInfo.DymoLabelFileName));
                return false;
            }

            pd.DefaultPageSettings.PaperSize = newLabelSize;
            pd.DefaultPageSettings.PaperSource = pd.PrinterSettings.PaperSources[0];
            // With zero margins and OriginAtMargins set, drawing coordinates start at the label's
            // corner.
            pd.OriginAtMargins = true;
            pd.DefaultPageSettings.Margins = new Margins(0, 0, 0, 0);
            pd.PrintController = new StandardPrintController();

            GC.Collect();

            try
            {
                 eventHandler = new PrintPageEventHandler((object sender, PrintPageEventArgs e) =>
                {
                    if (_ImageBitmap != null)
                    {
                        // PaperSize values are hundredths of an inch, and × 0.254 turns them into
                        // millimetres: 118 × 0.254 ≈ 29.97 mm and 98 × 0.254 ≈ 24.89 mm, so the
                        // bitmap is stretched over the whole label.
                        RectangleF RectF = new(0, 0, printSize.Width * 0.254f, printSize.Height * 0.254f);
                        e.Graphics.PageUnit = GraphicsUnit.Millimeter;
                        e.Graphics.DrawImage(_ImageBitmap, RectF);
                    }
                    else
                    {
                        var pageSize = pd.DefaultPageSettings.Bounds.Size;
                        // Bounds are in hundredths of an inch; a page wider than it is tall is
                        // drawn with the image shifted 100 units right.
                        var pageLandscape = (pageSize.Height < pageSize.Width) ? true : false;

                        var imageRect = new Rectangle(0, 0, pageSize.Width, pageSize.Height);
                        var imagePos = (pageLandscape == true) ? new Point(100,0) : new Point(0, 0);
                        var myImage = GenerateQRCode(phomemoLabelInfo, DpiX, DpiY, pageSize.Width, pageSize.Height);
                        var myscaledBitmap = ScaleImage(myImage, imageRect);

                        e.Graphics.DrawImage(myscaledBitmap, new Rectangle(imagePos.X, imagePos.Y, myscaledBitmap.Width, myscaledBitmap.Height));
                    }

                    // Each Print call produces exactly one page.
                    e.HasMorePages = false;
                });
                                                
                pd.PrintPage += eventHandler;
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex.Message);
                
                return false;
            }

            pd.PrintController = new StandardPrintController();

            try
            {                   
                // StandardPrintController prints without a status dialog; PrintPage fires during
                // this call.
                pd.Print();

                _logger.LogInformation("Wachten op printqueue...");
            }
            catch (InvalidPrinterException ex)
            {
                _logger.LogInformation(ex.Message);
                return false;
            }
            catch (Exception exp)
            {
                _logger.LogInformation(exp.Message);
                return false;
            }
            finally
            {
                // Detaching prevents handlers from piling up and drawing twice if
                // GetPrinterDocument hands back the same document on a later call.
                pd.PrintPage -= eventHandler;
                pd.PrintController = null;
            }

            return true;
        }

        [SuppressMessage("Interoperability", "CA1416:Platformcompatibiliteit valideren", Justification = "<In behandeling>")]
        public override void UnlockPrintQueue()
        {
            _logger.LogInformation("Phomemo printer queue processing stopped...");

            // Resets the failure timer before CloseConnection clears the ready flag, which stops
            // new batches from being taken.
            ResetOnFailureTimer();
            CloseConnection();
        }

        protected bool IsLabelLoaded()
        {
            return true;
        }

        public async Task StopProcessPrintingQueueProcess(CancellationToken token)
        {
            // Only logs; the processing loop stops through the token given to
            // StartPhomemoPrinterProcess.
            _logger.LogInformation("Phomemo printer stopped...");                                    
        }

        public bool IsBusy()
        {
            // With a constant false, the busy checks in the loop never hold back a batch or a
            // copy, so copies run by count alone.
            return false;
        }

        public void CloseConnection()
        {
            _printerReady = false;
        }

        public void ReconnectBluetoothDevice()
        {
            _printerReady = false;
        }

        private void OpenBluetoothConnection()
        {
            _printerReady = true;
        }
    }
}
