/*
 * Turns Azure image-analysis results held in the page view model into an ID type, places overlay
 * buttons over recognised text on the scanned image, and finds the newest scan file over FTP.
 * ID_DetermineIdType collects captions, tags, object tags and text lines into lowercase lists,
 * falls back to smart tags when nothing was collected, then sets IdType from keyword checks.
 * ID_TransferVisionResults looks up fixed keys in the text-line dictionary to size and place two
 * buttons with AbsoluteLayout. GetFileName lists a fixed FTP folder on a background task and
 * returns the full name of the most recently modified .jpg, or null when cancelled or when no .jpg
 * is found.
 */
using Azure;
using Azure.AI.Vision.ImageAnalysis;
using PrinoVex.Enums;
using FluentFTP;
using System.Diagnostics;
using System.Xml.Linq;

namespace PrinoVex.Views;

public partial class EnrollMemberIntroduceePage : ContentPage
{
    /// <summary>
    /// Nothing here clears the view-model lists, so each call appends to whatever earlier calls
    /// left in them. The first three sources each have their own try, so a failure in one keeps the
    /// entries already added and moves on to the next source.
    /// </summary>
    private async Task ID_DetermineIdType() {
        try {
            // Dense captions go into ID_ImageDetailsList, kept apart from ID_DetailsList, and only
            // the "card" check below reads them. The log line runs inside the loop, so it prints
            // the growing list once per caption.
            foreach (DenseCaption denseCaption in _PageViewModel.ID_DenseCaptions_AI.Values) {
                _PageViewModel.ID_ImageDetailsList.Add(denseCaption.Text.ToLower());

                if (_Log.IsEnabled(Microsoft.Extensions.Logging.LogLevel.Information)) 
                    _Log.Information($"Dense captions are: '{string.Join(", ", _PageViewModel.ID_ImageDetailsList)}'");
            }
        }
        catch (Exception ex) {
            Trace.WriteLine($"Exception '{ex.Message}' reading image with AI: {ex}");
        }

        try {
            foreach (DetectedTag detectedTag in _PageViewModel.ID_Tags_AI.Values) {
                _PageViewModel.ID_DetailsList.Add(detectedTag.Name.ToLower());
                if (_Log.IsEnabled(Microsoft.Extensions.Logging.LogLevel.Information)) 
                    _Log.Information($"Tags are: '{string.Join(", ", _PageViewModel.ID_DetailsList)}'");
                 Debug.WriteLine($"AI Image responses are: {string.Join(", ", _PageViewModel.ID_DetailsList)}");   
            }
        }
        catch (Exception ex) {
            Trace.WriteLine($"Exception '{ex.Message}' reading image with AI: {ex}");
        }

        try {
            foreach (DetectedObject detectedObject in _PageViewModel.ID_Objects_AI.Values) {
                // Only the tags attached to each detected object are collected, not the object
                // itself.
                foreach (DetectedTag detectedTag in detectedObject.Tags) {
                    _PageViewModel.ID_DetailsList.Add(detectedTag.Name.ToLower());
                }
                if (_Log.IsEnabled(Microsoft.Extensions.Logging.LogLevel.Information)) 
                    _Log.Information($"Tags are: '{string.Join(", ", _PageViewModel.ID_DetailsList)}'");
                 Debug.WriteLine($"AI Image responses are: '{string.Join(", ", _PageViewModel.ID_DetailsList)}'");   
            }
        }
        catch (Exception ex) {
            Trace.WriteLine($"Exception '{ex.Message}' reading image with AI: {ex}");
        }

        // This loop has no try, so an exception while reading text lines leaves the method before
        // any IdType is set.
        foreach (DetectedTextLine detectedTextLine in _PageViewModel.ID_DetectedTextLine_AI.Values) {
            Trace.WriteLine($"   Line: '{detectedTextLine.Text}', Bounding Polygon: [{string.Join(" ", detectedTextLine.BoundingPolygon)}]");
            _PageViewModel.ID_DetailsList.Add(detectedTextLine.Text.ToLower());
        }

        // Go through the smart tags and see if we can find what we need
        if (_PageViewModel.ID_DetailsList.Count == 0) {
            // It looks like the image reader failed.
            // 'Smart Tags'
            foreach (var element in _PageViewModel.ID_SmartTags) {
                _Log.Information($"Adding smart tag ->'{element}'");
                _PageViewModel.ID_DetailsList.Add(element.ToLower());
                _Log.Information($"Now is: '{_PageViewModel.ID_DetailsList}'");
                Debug.WriteLine($"Smart Tags are -> :'{_PageViewModel.ID_DetailsList}'");
            }
        }

        if (_Log.IsEnabled(Microsoft.Extensions.Logging.LogLevel.Information)) {
            _Log.Information($"Tag details are: '{string.Join(", ", _PageViewModel.ID_DetailsList)}'");
            _Log.Information($"ID_ImageDetailsList details are: '{string.Join(", ", _PageViewModel.ID_ImageDetailsList)}'");
        }

        // The checks run in priority order: "register", then "card" in either list, then passport.
        // The first match sets IdType and returns. If none match, IdType keeps whatever value it
        // had before.
        if (ID_IsCard(_PageViewModel.ID_DetailsList, "register")) {
            _PageViewModel.IdType = GlobalDefaults.eIdTypes.id_card_front;
            return;
        }

        if (ID_IsCard(_PageViewModel.ID_DetailsList, "card") || ID_IsCard(_PageViewModel.ID_ImageDetailsList, "card")) {
            _PageViewModel.IdType = GlobalDefaults.eIdTypes.id_card_front;
            return;
        }

        if (ID_IsPassport(_PageViewModel.ID_DetailsList)) {
            _PageViewModel.IdType = GlobalDefaults.eIdTypes.id_passport;
            return;
        }

    }

    /// <summary>
    /// Each of the two searches takes the first key found in the text-line dictionary, builds a box
    /// from that line's polygon and moves one button to it.
    /// </summary>
    private void ID_TransferVisionResults(string searchItems) {
        int locX   = 0;
        int locY   = 0;
        int locX2  = 0;
        int locY2  = 0;
        int found  = 0;

        // Keep order to have priority
        string[] search = { "policie", "vitalidad de", "driving", "permiso", "driebin", "mob" };

        // The break at the end of the loop body means only the first key that has an entry is
        // used. With both "driving" and "mob" present, "driving" wins.
        foreach (string item in search) {
            _PageViewModel.ID_DetectedTextLine_AI.TryGetValue(item, out DetectedTextLine? detectedLine);
            if (detectedLine == null) continue;

            found = 0;
            // The first polygon point gives the top-left corner and the largest X and Y of the
            // other points give the far corner. For points (10,20),(110,20),(110,50),(10,50) the
            // result is 10,20 to 110,50, whichever corner comes last.
            foreach (ImagePoint point in detectedLine.BoundingPolygon) {
                if (found == 0) {
                    locX = point.X;
                    locY = point.Y;
                    found = 1;
                    continue;
                }

                locX2 = Math.Max(locX2, point.X);
                locY2 = Math.Max(locY2, point.Y);
            }

            break;
        }

        // Calculate maximum width and height.
        var w = locX2 - locX;
        // If no key matched, every coordinate is still zero, so the button is placed at 0,0 with
        // zero width and height.
        var h = locY2 - locY;
        double width  = w;
        double height = h;
        
        if (_Log.IsEnabled(Microsoft.Extensions.Logging.LogLevel.Information)) 
            _Log.Information($"Line width is '{width}' and height is: '{height}'");

        // The button to be changed as well
        Rect rect1 = new() {
            X      = locX,
            Y      = locY,
            Width  = width,
            Height = height
        };

        // Find the correct layout bounds in absolute coordinates.
        if (BtnID_ScanRectangle != null) AbsoluteLayout.SetLayoutBounds(BtnID_ScanRectangle, rect1);

        // Search for the No in the image
        locX   = 0;
        // The reset is needed because Math.Max below only grows locX2 and locY2. Without it, a far
        // corner from the first line could carry over into this box.
        locY   = 0;
        locX2  = 0;
        locY2  = 0;
        found  = 0;

        // Keep order to have priority
        search = ["nr:", "no:"];

        foreach (string item in search) {
            _PageViewModel.ID_DetectedTextLine_AI.TryGetValue(item, out DetectedTextLine? detectedLine);
            if (detectedLine == null) continue;

            found = 0;
            foreach (ImagePoint point in detectedLine.BoundingPolygon) {
                if (found == 0) {
                    locX = point.X;
                    locY = point.Y;
                    found = 1;
                    continue;
                }

                locX2 = Math.Max(locX2, point.X);
                locY2 = Math.Max(locY2, point.Y);
            }

            break;
        }

        // Calculate maximum width and height.
        w = locX2 - locX;
        h = locY2 - locY;
        // The box is scaled from the label's own size, four times wider and three times taller,
        // and the Rect below moves it 780 right and 20 down from the label's top-left. A 40 by 15
        // label at 100,200 gives a button of 160 by 45 at 880,220.
        width  = w * 4;
        height = h * 3;

        if (_Log.IsEnabled(Microsoft.Extensions.Logging.LogLevel.Information)) 
            _Log.Information($"No width is '{width}' and height is: '{height}'");

        // The button to be changed as well
        Rect rect2 = new() {
            X      = locX + 780,
            Y      = locY + 20,
            Width  = width,
            Height = height
        };

        // Find the correct layout bounds in absolute coordinates.
        if (ID_Btn_No != null) AbsoluteLayout.SetLayoutBounds(ID_Btn_No, rect2);
    }

    /// <summary>
    /// If cancellation is already requested, the method returns null without contacting the server.
    /// </summary>
    private async Task<string> GetFileName(CancellationToken stoppingToken) {
        if (stoppingToken.IsCancellationRequested) {
            if (_Log.IsEnabled(Microsoft.Extensions.Logging.LogLevel.Information)) _Log.Information($"FTP to Fotomatrix File for page not loaded, cancellation requested");
            return null;
        }

        string filename1 = null;
        string filename = null;
        // The linked token follows stoppingToken only, so it is cancelled exactly when
        // stoppingToken is.
        var linkedToken = CancellationTokenSource.CreateLinkedTokenSource(stoppingToken).Token;

        // Only TaskCanceledException is caught, and that path returns null. Any other exception
        // from the listing reaches the caller.
        try {
            await Task.Run(async () => {

                // When cancellation is seen here, the main thread is held for two seconds. The
                // code then still goes on to the listing call.
                if (stoppingToken.IsCancellationRequested) {
                    if (_Log.IsEnabled(Microsoft.Extensions.Logging.LogLevel.Information)) _Log.Information($"Stopping task 0 " + "at check if cancellation requested");
                    await MainThread.InvokeOnMainThreadAsync(() => {
                        Thread.Sleep(2000); // Cancel with a delay - this delay is UI facing
                    });
                }

                var filepath = @"/DocumentScanning/Scans/drivers_licence/front/";
                IReadOnlyList<FtpListItem> files;

                // filename1 is still null when it is passed in. The loop below sets it afterwards.
                files = await new GlobalFtpOperations(_Log).GetDirectoryFilesListAsync(filepath, filename1, _SettingsApp, linkedToken);
                DateTime right = default;

                bool chk = linkedToken.IsCancellationRequested;
                if (_Log.IsEnabled(Microsoft.Extensions.Logging.LogLevel.Information)) 
                    _Log.Information($"GetFilename  Cancellation Requested CHK FTP? '{chk}'");

                // right starts at DateTime.MinValue, so the first .jpg always replaces it. The
                // strict less-than keeps the earlier-listed file when timestamps tie. Lowercasing
                // makes the extension test case-insensitive. For a.jpg at 10:00, b.JPG at 10:05
                // and c.png at 11:00, b.JPG is chosen.
                foreach (FtpListItem dt in files.ToList()) {
                    if (dt.Name.ToLower().EndsWith(".jpg")) {
                        // We found file left/right
                        if (right < dt.Modified) {
                            filename1 = dt.FullName;
                            right = dt.Modified;
                        }
                    }
                }
            }, linkedToken);

        }
        catch (TaskCanceledException) {
            // Task was canceled...
            return null;
        }

        if (stoppingToken.IsCancellationRequested) {
            if (_Log.IsEnabled(Microsoft.Extensions.Logging.LogLevel.Information)) _Log.Information($"Stopping task 2 " + "at check if cancellation requested");
            // filename has not yet been assigned at this point, so cancellation after the listing
            // also returns null.
            return filename;
        }

        if (_Log.IsEnabled(Microsoft.Extensions.Logging.LogLevel.Information)) _Log.Information($"newest file is: '{filename1}'");
        filename = filename1;

        // This branch only logs and does not change the returned name.
        if (filename is not null && linkedToken.IsCancellationRequested) {
            if (_Log.IsEnabled(Microsoft.Extensions.Logging.LogLevel.Information)) 
                _Log.Information($"GetFilename  Cancellation Requested CHK FTP? '{linkedToken.IsCancellationRequested}'");
        }

        return filename;
    }
}
