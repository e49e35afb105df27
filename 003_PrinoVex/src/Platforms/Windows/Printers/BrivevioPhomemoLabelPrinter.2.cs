/*
 * Drives Windows label printing: it fetches a template file when that file is missing, lists print
 * queues whose names match fixed substrings, draws label data onto a bitmap, and sends that bitmap
 * to a print queue. A print request enters through DoPrintLabelsAsync(PrintLabelData), which
 * checks the label's active printer and then calls PrintPhomemoBitmapAsync. That method renders
 * through RenderPhomemoLabelBitmapAsync, picks a queue, may set a page ticket, and prints through
 * a PrintDocument. The label's DisableTextData0 flag steers both the bottom barcode layout and
 * whether a custom ticket is applied. Failures are logged through the shared _logger.
 */
namespace PrinoVex.Platforms.Windows.Printers;

#nullable disable

using PrinoVex.Helpers;
using PrinoVex.Printers.Interfaces;
using PrinoVex.Printers.Models;
using Microsoft.Extensions.Logging;
using System.Printing;
using System.Drawing;
using System.Drawing.Printing;
using Font = System.Drawing.Font;
using Image = System.Drawing.Image;
using Size = System.Drawing.Size;

internal partial class BrivevioPhomemoLabelPrinter : IDisposable, BrivevioPrinterDriverInterface
{
    #region Download templates

    /// <summary>
    /// Makes sure the template folder exists, queues a download only for a template that is absent,
    /// then waits until the helper reports completion; the helper is disposed when the using block
    /// ends.
    /// </summary>
    private async Task InitLabelPrinterAsync()
    {
        try
        {
            using (var _httpHelper = new HttpHelper())
            {
                // CreateDirectory does nothing when the folder already exists, so this can run on
                // every initialisation without failing.
                Directory.CreateDirectory(Path.Combine(PrinoVex.Core.Engine.GetBrivevioPath, "PrinterTemplates", "Phomemo"));

                Dictionary<string, string> downloadItems = new();

                //Create the download objects for all the templates
                string templateItemFile = Path.Combine(PrinoVex.Core.Engine.GetBrivevioPath, "PrinterTemplates", "Phomemo", "80x50.pho");
                // A template already on disk is never downloaded again; when nothing is missing,
                // the dictionary stays empty and is still passed to the helper.
                if (!File.Exists(templateItemFile))
                    downloadItems.Add("https://downloads.example/documenten/PrinterTemplates/Phomemo/80x50.pho", templateItemFile);

                var cancelTokenSource = new CancellationTokenSource();
                // The token cancels after 20 seconds and is handed to the helper, which decides
                // how a cancelled download ends.
                cancelTokenSource.CancelAfter(TimeSpan.FromSeconds(20));

                //Download all files for all label printers
                _httpHelper.DownloadFiles(downloadItems, cancelTokenSource.Token);

                // Completion is polled every 100 ms; the loop only exits once the helper sets
                // DownloadCompleted.
                while (!_httpHelper.DownloadCompleted)
                {
                    await Task.Delay(100);
                }
            }
        }
        catch (Exception ex)
        {
            // Any failure, including folder creation, is logged and swallowed, so the caller
            // carries on without the template.
            _logger.LogError(ex, "Error initializing label printer.");
        }
    }

    #endregion

    public async Task<bool> DoPrintLabelsAsync(SortedList<int, PrintLabelData> labels)
    {
        return false;
    }

    public async Task GetNextSelectorAsync()
    {
    }

    public async Task<List<PrinterDetails>> GetPrinterDetailsAsync()
    {
        List<PrinterDetails> _returnValue = new();

        try
        {
            LocalPrintServer _printServer = new LocalPrintServer();
            // Both local queues and connections to shared printers are enumerated, so network
            // printers added to this machine are found as well.
            var _printers = _printServer.GetPrintQueues(new[]
            {
                EnumeratedPrintQueueTypes.Connections,
                EnumeratedPrintQueueTypes.Local
            }).ToList();

            List<string> _printerNames = _printers.Cast<PrintQueue>().Select(x => x.Name).ToList();

            foreach (string _printerName in _printerNames)
            {
                //Find Phomemo printers, like "M120-889386" or "Phomemo M220-118FB9".
                if (_printerName.ToLower().Contains("phomemo") || _printerName.ToLower().Contains("m120") || _printerName.ToLower().Contains("m220"))
                {
                    _returnValue.Add(new PrinterDetails()
                    {
                        Name = _printerName,
                        PrinterType = PrinterDetails.ePrinterType.Phomemo
                    });
                }
            }
        }
        catch(Exception ex)
        {
            // An enumeration error is logged at information level, and the entries collected
            // before the error are returned, so the caller gets a possibly empty list instead of
            // an exception.
            _logger.LogInformation("Error reading Phomemo printers. " + ex.Message);
        }

        return _returnValue;
    }

    #region Handeling

    private string[] ProductTagSplitter(string value)
    {
        // Splits on the platform newline, which is "\r\n" on Windows, and drops empty pieces, so
        // "A\r\n\r\nB" yields ["A", "B"]; a lone "\n" does not split.
        return value.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
    }

    #endregion

    public async Task<Size> PrintPhomemoLabelPreviewAsync(SortedList<int, PrintLabelData> _labels)
    {
        return new Size();
    }

    /// <summary>
    /// Renders the given label data into a printable bitmap:
    /// logo + name + storage location at the top, and either the serial number text
    /// (single barcode) or barcode images (part + revision) at the bottom.
    /// </summary>
    private async Task<System.Drawing.Bitmap> RenderPhomemoLabelBitmapAsync(PrintLabelData _label, System.Drawing.Size _size, float _lineHeight)
    {
        // Drawing happens in reading orientation on a canvas of the given pixel size; the bitmap
        // is only turned at the end.
        System.Drawing.Bitmap _labelBmp = new System.Drawing.Bitmap(_size.Width, _size.Height);

        using (System.Drawing.Graphics _labelGraphic = System.Drawing.Graphics.FromImage(_labelBmp))
        {
            // A new Bitmap starts transparent, so the whole area is painted white before anything
            // else is drawn.
            _labelGraphic.FillRectangle(System.Drawing.Brushes.White, new System.Drawing.Rectangle(0, 0, _labelBmp.Width, _labelBmp.Height));

            //The logo on the label, scaled to ~80% if its a large image.
            System.Drawing.Bitmap? _bitLogo = _label.LabelLogoBitmap;
            if (_bitLogo != null)
            {
                // Only logos taller than 100 px are scaled; a 150 px logo comes out at about 120
                // px with factor 0.80. If the resize fails or returns null, the original logo is
                // kept.
                if (_bitLogo.Height > 100)
                {
                    try
                    {
                        float _factor = 0.80f;
                        System.Drawing.Bitmap? _factoredLogo = BitmapResizerFactor(_bitLogo, _factor);
                        if (_factoredLogo != null)
                            _bitLogo = _factoredLogo;
                    }
                    catch (Exception _ex)
                    {
                        _logger.LogError(_ex, "Error resizing logo.");
                    }
                }
            }

            //The top text lines (logo, product name, storage location)
            System.Drawing.Font _fntData = new System.Drawing.Font("Arial", 8.0f);
            System.Drawing.Font _fntLabel = new System.Drawing.Font("Arial", 8.0f);
            System.Drawing.Font _fntBold = new System.Drawing.Font("Arial", 8.0f, System.Drawing.FontStyle.Bold);

            // _insertTop is a fixed top margin, and _insertAdjustment is a running offset that
            // grows as items are stacked, so the first item lands at y = 16.
            int _insertTop = 8;
            int _insertAdjustment = 8;

            //Add the logo
            if (_bitLogo != null)
            {
                int _xpos = 9;
                int _yPos = (int)(_insertTop + _insertAdjustment);
                _labelGraphic.DrawImage(_bitLogo, _xpos, _yPos);
                // The logo height pushes the name line down: with a 120 px logo, the name is drawn
                // at y = 8 + 8 + 120 = 136.
                _insertAdjustment += _bitLogo.Height;
            }

            //Product name ("Part description"), must fit, so use a smaller font if needed.
            string _partDescription = _label.GetLabelProductTagValues("Part description");
            double _sizeValue = 0;
            // Only a description that parses as a number is rebuilt from SplitOnCharacter(1) and
            // SplitOnCharacter(2) joined by a dash; any other text is drawn as it is.
            if (double.TryParse(_partDescription, out _sizeValue))
                _partDescription = _partDescription.SplitOnCharacter(1) + "-" + _partDescription.SplitOnCharacter(2);
            // The value fonts are reset to 8 pt, then dropped to 6 pt when the measured text plus
            // a 10 px margin is wider than the label. On a 274 px canvas, a name 270 px wide gives
            // 280 > 274 and switches to 6 pt. The bold captions stay at 8 pt.
            _fntData = new System.Drawing.Font("Arial", 8f);
            _fntLabel = new System.Drawing.Font("Arial", 8f);
            System.Drawing.SizeF _partDimension = _labelGraphic.MeasureString(_partDescription, _fntData);
            if (_partDimension.Width + 10 > _size.Width)
            {
                _fntData = new System.Drawing.Font("Arial", 6.0f);
                _fntLabel = new System.Drawing.Font("Arial", 6.0f);
            }

            // Values start at x = 6 + lineHeight + 30, which is 72 px with a line height of 36,
            // leaving room for the captions drawn at x = 10.
            int _xPosTextData = (int)(6 + _lineHeight);
            int _xPosPartNumber = 10;
            int _headerSize = 30;
            int _yAdjustPartName = _insertTop + _insertAdjustment;
            _labelGraphic.DrawString(_partDescription, _fntData, System.Drawing.Brushes.Black, _xPosTextData + _headerSize, _yAdjustPartName);
            _labelGraphic.DrawString("Name:", _fntBold, System.Drawing.Brushes.Black, _xPosPartNumber, _yAdjustPartName);

            // The next line moves down by lineHeight - 8, so with 36 the location sits 28 px below
            // the name.
            _insertAdjustment += (int)(_lineHeight - 8);

            //Storage location ("Stock place")
            string _partLocation = _label.GetLabelProductTagValues("Stock place");
            int _yAdjustPartLocation = _insertTop + _insertAdjustment;
            _labelGraphic.DrawString(_partLocation, _fntData, System.Drawing.Brushes.Black, _xPosTextData + _headerSize, _yAdjustPartLocation);
            _labelGraphic.DrawString("Location:", _fntBold, System.Drawing.Brushes.Black, _xPosPartNumber, _yAdjustPartLocation);

            //The bottom of the label, either a single serial barcode or a part/revision barcode pair.
            int _barcodeSpacer = 12;
            // A serial number takes precedence. The part and revision barcodes are drawn only when
            // there is no serial and both tags are present; otherwise the bottom of the label
            // stays empty.
            if (_label.HasLabelProductTagValues("Serial number"))
            {
                _xPosPartNumber++;
                string _serNumber = _label.GetLabelProductTagValues("Serial number");
                // The serial row is anchored to the bottom edge: with a height of 177 and a font
                // height of 13, y = 177 - 13 - 20 = 144, and the barcode starts 10 px lower at
                // 154.
                int _yAdjustSerNumber = (int)_size.Height - (int)_fntData.Height - 20;

                _labelGraphic.DrawString(_serNumber, _fntData, System.Drawing.Brushes.Black, _xPosTextData, _yAdjustSerNumber);
                _labelGraphic.DrawString("SER#:", _fntBold, System.Drawing.Brushes.Black, _xPosPartNumber, _yAdjustSerNumber);

                // Barcode
                try
                {
                    string _labelType = "long";
                    BarcodeLib.TYPE _barcodeType = BarcodeLib.TYPE.CODE39;
                    if (_labelType.Contains("long"))
                        _barcodeType = BarcodeLib.TYPE.CODE128;

                    using var _barcode = new BarcodeLib.Barcode();
                    _barcode.BackColor = System.Drawing.Color.White;
                    _barcode.Alignment = BarcodeLib.AlignmentPositions.LEFT;
                    _barcode.IncludeLabel = false;
                    _barcode.Height = 40;

                    // The barcode is 40 px high and carries no human-readable text, since the
                    // value is already printed beside the caption. Encoding errors in this branch
                    // are caught, so the label still renders with text only.
                    System.Drawing.Image? _barcodeImg = _barcode.Encode(_barcodeType, _serNumber, System.Drawing.Color.Black, System.Drawing.Color.White);
                    if (_barcodeImg != null)
                    {
                        int _xPos = _xPosTextData - 10;
                        int _xSize = _barcodeImg.Width;
                        int _yPos = (int)_yAdjustSerNumber + 10;

                        // DrawImageUnscaled keeps the barcode at its native pixel size, so bar
                        // widths are not resampled on the canvas.
                        _labelGraphic.DrawImageUnscaled(_barcodeImg, _xPos, _yPos);

                        //Adjust is needed for multiple barcodes
                        _barcodeSpacer += _barcodeImg.Width;
                    }
                }
                catch (Exception _ex)
                {
                    _logger.LogError(_ex, "Error generating barcode.");
                }
            }
            else if (_label.HasLabelProductTagValues("Part number") && _label.HasLabelProductTagValues("Revision"))
            {
                _labelGraphic.DrawString("PART#:", _fntBold, System.Drawing.Brushes.Black, _xPosPartNumber, _size.Height - _fntData.Height - 20);

                // Barcode - part number
                int _xSize = 0;
                // DisableTextData0 picks the part barcode source. When it is true, the part-number
                // tag is printed as text and encoded near the bottom edge. When it is false,
                // _label.Barcode is encoded without text just below the top text block.
                if (_label.DisableTextData0)
                {
                    _xPosPartNumber++;
                    var _text = _label.GetLabelProductTagValues("Part number");
                    int _yAdjustPartNumberForBarcode = (int)_size.Height - (int)_fntData.Height - 20;

                    _labelGraphic.DrawString(_text, _fntData, System.Drawing.Brushes.Black, _xPosTextData, _yAdjustPartNumberForBarcode);
                    _labelGraphic.DrawString("PART#:", _fntBold, System.Drawing.Brushes.Black, _xPosPartNumber, _yAdjustPartNumberForBarcode);

                    // Barcode
                    string _labelType = "long";
                    BarcodeLib.TYPE _barcodeType = BarcodeLib.TYPE.CODE39;
                    if (_labelType.Contains("long"))
                        _barcodeType = BarcodeLib.TYPE.CODE128;

                    using var _barcode = new BarcodeLib.Barcode();
                    _barcode.BackColor = System.Drawing.Color.White;
                    _barcode.Alignment = BarcodeLib.AlignmentPositions.LEFT;
                    _barcode.IncludeLabel = false;
                    _barcode.Height = 40;

                    System.Drawing.Image? _barcodeImg = _barcode.Encode(_barcodeType, _text, System.Drawing.Color.Black, System.Drawing.Color.White);
                    if (_barcodeImg != null)
                    {
                        int _xPos = _xPosTextData - 10;
                        _xSize = _barcodeImg.Width;
                        int _yPos = (int)_yAdjustPartNumberForBarcode + 10;

                        _labelGraphic.DrawImageUnscaled(_barcodeImg, _xPos, _yPos);
                        // The spacer becomes 12 plus the barcode width and later moves the
                        // revision block upward; a 150 px wide barcode gives a spacer of 162.
                        _barcodeSpacer = 12 + _barcodeImg.Width;
                    }
                }
                else
                {
                    _xPosPartNumber++;
                    var _text = _label.Barcode;
                    // This branch positions the barcode from the top stack rather than the bottom
                    // edge: y = 8 + running offset + 10, with the image another 10 px lower.
                    int _yAdjustBarcode = _insertTop + _insertAdjustment + 10;

                    // Barcode
                    string _labelType = "long";
                    BarcodeLib.TYPE _barcodeType = BarcodeLib.TYPE.CODE39;
                    if (_labelType.Contains("long"))
                        _barcodeType = BarcodeLib.TYPE.CODE128;

                    using var _barcode = new BarcodeLib.Barcode();
                    _barcode.BackColor = System.Drawing.Color.White;
                    _barcode.Alignment = BarcodeLib.AlignmentPositions.LEFT;
                    _barcode.IncludeLabel = false;
                    _barcode.Height = 40;

                    System.Drawing.Image? _barcodeImg = _barcode.Encode(_barcodeType, _text, System.Drawing.Color.Black, System.Drawing.Color.White);
                    if (_barcodeImg != null)
                    {
                        int _xPos = _xPosTextData - 10;
                        _xSize = _barcodeImg.Width;
                        int _yPos = (int)_yAdjustBarcode + 10;

                        _labelGraphic.DrawImageUnscaled(_barcodeImg, _xPos, _yPos);
                        _barcodeSpacer = 12 + _barcodeImg.Width;
                    }
                }

                // Barcode - revision
                _labelGraphic.DrawString("REV#:", _fntBold, System.Drawing.Brushes.Black, _xPosPartNumber, _size.Height - _fntData.Height - 50 - _barcodeSpacer + 12);

                var _textRev = _label.GetLabelProductTagValues("Revision");
                // The revision row rises as the spacer grows. With a height of 177, a font height
                // of 13 and the initial spacer of 12, y = 177 - 13 - 50 - 12 = 102. Encoding in
                // this branch is not wrapped in try/catch, so an exception here leaves the method
                // and reaches DoPrintLabelsAsync's handler.
                int _yAdjustRevBarcode = (int)_size.Height - (int)_fntData.Height - 50 - _barcodeSpacer;

                _labelGraphic.DrawString(_textRev, _fntData, System.Drawing.Brushes.Black, _xPosTextData, _yAdjustRevBarcode);
                _labelGraphic.DrawString("REV#:", _fntBold, System.Drawing.Brushes.Black, _xPosPartNumber, _yAdjustRevBarcode);

                // Barcode
                string _labelTypeRev = "long";
                BarcodeLib.TYPE _barcodeTypeRev = BarcodeLib.TYPE.CODE39;
                if (_labelTypeRev.Contains("long"))
                    _barcodeTypeRev = BarcodeLib.TYPE.CODE128;

                using var _barcodeRev = new BarcodeLib.Barcode();
                _barcodeRev.BackColor = System.Drawing.Color.White;
                _barcodeRev.Alignment = BarcodeLib.AlignmentPositions.LEFT;
                _barcodeRev.IncludeLabel = false;
                _barcodeRev.Height = 40;

                System.Drawing.Image? _barcodeRevImg = _barcodeRev.Encode(_barcodeTypeRev, _textRev, System.Drawing.Color.Black, System.Drawing.Color.White);
                if (_barcodeRevImg != null)
                {
                    int _xPos = _xPosTextData - 10;
                    _xSize = _barcodeRevImg.Width;
                    int _yPos = (int)_yAdjustRevBarcode + 10;

                    _labelGraphic.DrawImageUnscaled(_barcodeRevImg, _xPos, _yPos);
                }
            }
        }

        //Rotate the bitmap 90°.
        _labelBmp.RotateFlip(RotateFlipType.Rotate90FlipNone);

        return _labelBmp;
    }

    /// <summary>
    /// Sends the rendered label to the Phomemo printer through a PrintDocument.
    /// </summary>
    private async Task PrintPhomemoBitmapAsync(PrintLabelData _label, PrinterDetails _activePrinter)
    {
        // The canvas is fixed at 274×177 px with a 36 px line height, the same pixel sizes used
        // for the capture area in the print ticket below.
        System.Drawing.Size _size = new System.Drawing.Size(274, 177);
        float _lineHeight = 36f;

        var _labelBitmap = await RenderPhomemoLabelBitmapAsync(_label, _size, _lineHeight);

        LocalPrintServer _printServer = new LocalPrintServer();

        // Find the matching print queue by name
        var _printQueue = _printServer.GetPrintQueues().FirstOrDefault(q =>
            string.Equals(q.Name, _activePrinter.Name, StringComparison.OrdinalIgnoreCase) ||
            q.Name.Contains(_activePrinter.Name)) ?? LocalPrintServer.GetDefaultPrintQueue();

        // This is reached only when there is neither a match nor a default queue.
        if (_printQueue == null)
        {
            throw new Exception("No Phomemo printer found in the local print server.");
        }

        // A custom ticket is set only when DisableTextData0 is false; otherwise the queue prints
        // with whatever default ticket it already has.
        if (_label.DisableTextData0 == false)
        {
            // Horizontal (print direction) capture area
            int _devHoriCapAreaSize = 274;
            // Vertical (print width) capture area
            int _devVertCapAreaSize = 177;

            // Set print setting : resolution, print direction, print width assuming 300dpi printing
            PrintTicket _ticket = new PrintTicket()
            {
                PageResolution = new PageResolution(300, 300),
                CopyCount = 1,
                PageOrientation = PageOrientation.Landscape,
                PageMediaSize = new PageMediaSize(PageMediaSizeName.Unknown,
                    ConvertPxToHundredthOfMm(_devHoriCapAreaSize, 300),
                    ConvertPxToHundredthOfMm(_devVertCapAreaSize, 300))
            };

            // Assign print setting to print queue
            _printQueue.DefaultPrintTicket = _ticket;
        }

        try
        {
            // Create print document
            PrintDocument _doc = new PrintDocument();
            // The document name is taken from the label description and identifies the job in the
            // spooler.
            _doc.DocumentName = _label.Description;
            // FullName points PrinterSettings at the same queue found above.
            _doc.PrinterSettings.PrinterName = _printQueue.FullName;

            // Assign print On PrintQueue Event
            _doc.BeginPrint += (_sender, _e) =>
            {
                _logger.LogInformation("BRIVEVIO BPHO begin print");
                _e.Cancel = false;
            };

            // Assign print On PrintQueue Event
            _doc.PrintPage += new PrintPageEventHandler((_sender, _e) =>
            {
                _logger.LogInformation("BRIVEVIO BPHO print page");
                _e.Cancel = false;
                // The bitmap is drawn at the page origin. HasMorePages is left at its default of
                // false, so each call prints exactly one page.
                _e.Graphics.DrawImage(_labelBitmap, 0, 0);
            });

            // Assign print On PrintQueue Event
            _doc.EndPrint += (_sender, _e) =>
            {
                _logger.LogInformation("BRIVEVIO BPHO end print");
            };

            PrintController? _controller = _doc.PrintController;
            // The custom controller is wrapped in the WinForms status-dialog controller, so a
            // progress dialog is shown while the job spools.
            _doc.PrintController = new System.Windows.Forms.PrintControllerWithStatusDialog(new CustomPrintController(), "Printing... Step2");

            // Print document
            _doc.Print();
        }
        finally
        {
            try
            {
                // This runs even when printing throws, replacing the queue's default ticket with
                // an empty one so the label's settings do not stay on the queue; a failed reset is
                // logged and rethrown.
                _printQueue.DefaultPrintTicket = new PrintTicket();
            }
            catch (Exception _disposeEx)
            {
                _logger.LogWarning(_disposeEx, "Failed to reset default print ticket.");
                throw;
            }
        }
    }

    /// <summary>
    /// Returns false when there is no active printer (after showing a translated error dialog) or
    /// when the printer type does not match. Otherwise it prints once and returns true only if the
    /// print path finishes; any exception is logged and reported as false.
    /// </summary>
    public async Task<bool> DoPrintLabelsAsync(PrintLabelData _labelData, int _numberOfLabels = 1)
    {
        try
        {
            var _activePrinter = _labelData.ActivePrinter;
            if (_activePrinter == null)
            {
                _logger.LogError("No active printer found.");
                await LabelPrintCommunicationDialog.ShowWithDialogAsync(LanguageHelper.GetTranslation("No label printer available."), PrinoVex.Common.Dialog.DialogInfo.DialogAction.Error);
                return false;
            }

            if (_labelData.ActivePrinter.PrinterType != PrinterDetails.ePrinterType.Phomemo)
            {
                _logger.LogInformation("Phomemo driver can handle the Phomemo printer.");
                return false;
            }

            await PrintPhomemoBitmapAsync(_labelData, _activePrinter);
            return true;
        }
        catch (Exception _ex)
        {
            _logger.LogError(_ex, "Error printing label.");
            return false;
        }
    }

    public void Dispose()
    {
        // Stop runs first; SuppressFinalize then tells the runtime not to finalize this instance,
        // since disposal has already run.
        Stop();
        GC.SuppressFinalize(this);
    }
}
