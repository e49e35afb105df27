/*
 * Builds the JSON replies sent when a canteen account status or statement report has finished, and
 * along the way runs the member's end-of-day bookkeeping and stores the report file. Each reply
 * method encodes the report stream as Base64, awaits GetCorrectStatusReportCodeAndSaveData, and
 * wraps the serialized inner response in a ClientServerRequestResponse built with the
 * communications password. The shared method finds the member whose pending report matches the
 * request string. For end-of-day requests it marks sales as processed, books a clearing
 * transaction, zeroes member and wallet credit and writes clear-out records, all inside one
 * database transaction. After the commit it syncs the clearing transaction, and in a separate step
 * writes the stream to disk.
 */
namespace PrinoVex.Communication;

internal partial class LiveSyncServer
{
    /// <summary>
    /// Encodes the report before the shared step runs, then nests the inner response as a JSON
    /// string in Data, so the reply is serialized twice. RequestID echoes the request as
    /// Response_{request}. The stream must be a MemoryStream or the cast throws. A null stream
    /// gives empty ReportData and ReportLength 0. ReportLength counts Base64 characters, not bytes,
    /// so a 3-byte report gives 4.
    /// </summary>
    private async Task<string> GetCanteenAccountStatusReportFinishedReport(string request, string reportFileName, string msg, string statusMessage, int responseNumber, int statusCode, Stream? reportStream, string additionalInfo)
    {
        var reportData = (reportStream == null) ? "" : Convert.ToBase64String(((MemoryStream)reportStream).ToArray());
        var statusCodeNew = await GetCorrectStatusReportCodeAndSaveData(request, statusCode, reportFileName, statusMessage, reportStream, additionalInfo);
        return Newtonsoft.Json.JsonConvert.SerializeObject(new Communication.Models.ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{request}", Data = Newtonsoft.Json.JsonConvert.SerializeObject(new Communication.Models.GetCanteenAccountStatusReportResponse() { StatusMessage = statusMessage, StatusNumber = responseNumber, StatusCode = statusCodeNew, ReportData = reportData, ReportLength = reportData.Length, ReportFileName = reportFileName, Msg = msg }) });
    }

    /// <summary>
    /// Mirrors the status report reply step for step and differs only in the inner response model
    /// it serializes.
    /// </summary>
    private async Task<string> GetCanteenAccountStatementReportFinishedReport(string request, string reportFileName, string msg, string statusMessage, int responseNumber, int statusCode, Stream? reportStream, string additionalInfo)
    {
        var reportData = (reportStream == null) ? "" : Convert.ToBase64String(((MemoryStream)reportStream).ToArray());
        var statusCodeNew = await GetCorrectStatusReportCodeAndSaveData(request, statusCode, reportFileName, statusMessage, reportStream, additionalInfo);
        return Newtonsoft.Json.JsonConvert.SerializeObject(new Communication.Models.ClientServerRequestResponse(App.Engine.CommunicationsPassword) { RequestID = $"Response_{request}", Data = Newtonsoft.Json.JsonConvert.SerializeObject(new Communication.Models.GetCanteenAccountStatementReportResponse() { StatusMessage = statusMessage, StatusNumber = responseNumber, StatusCode = statusCodeNew, ReportData = reportData, ReportLength = reportData.Length, ReportFileName = reportFileName, Msg = msg }) });
    }

    /// <summary>
    /// Returns the request string unchanged through an already completed task.
    /// </summary>
    private async Task<string> GetCorrectStatusReportCodeAndSaveDataPlaceholderGuard(string request) => await Task.FromResult(request);

    /// <summary>
    /// Returns statusCode exactly as passed in on every path, and failures in the database or file
    /// step are only logged. The database work and the file save sit in separate try blocks. A
    /// rolled-back booking still lets the report be written, and a failed write leaves committed
    /// bookings in place.
    /// </summary>
    private async Task<int> GetCorrectStatusReportCodeAndSaveData(string request, int statusCode, string reportFileName, string statuMessage, Stream? stream, string additionalInfo)
    {
        Database.Models.CanteenPresetTransactionHistory? ch = null;
        // All bookings below share this transaction. It is committed only when a matching member
        // is found, so a request with no match issues no commit.
        using var transaction = await App.Database.Database.BeginTransactionAsync();
        try
        {
            // The member is located by the request string stored in MemberRequestingReport, and
            // the first match is used.
            var sd = await App.Database.Database.Table<Database.Models.ShooterDataModel>().Where(c => c.MemberRequestingReport == request).FirstOrDefaultAsync();
            if (sd != null)
            {
                // Only end-of-day requests touch balances; other request types go straight to the
                // commit with nothing changed.
                if (sd.MemberRequestingReportType == (int)Controls.Pages.Canteen.GetCanteenReportRequestType.ViaEndOfDayProcess)
                {
                    sd.LastPerformedCanteenEndOfDay = DateTime.Now;
                    // Clearing the request marker means a later reply for the same request no
                    // longer finds this member, so the end-of-day booking runs once per request.
                    sd.MemberRequestingReport = "";
                    sd.MemberRequestingReportType = 0;
                    await App.Database.Database.UpdateAsync(sd);
                    // Only sales not yet processed are picked up. Each one is stamped with the
                    // report file name so a later end of day skips it.
                    var items = await App.Database.Database.Table<Database.Models.CanteenSalesHistory>().Where(c => c.ShooterIndex == sd.ShooterIndex && !c.EndOfDayProcessesDone).ToListAsync();
                    if (items.Count > 0)
                    {
                        Statics.SetCondition(items, (ref Database.Models.CanteenSalesHistory i) =>
                        {
                            i.EndOfDayProcessesDone = true;
                            i.EndOfDayProcessesDoneFileName = reportFileName;
                        });

                        await App.Database.Database.UpdateAllAsync(items);
                    }

                    Database.Models.CanteenPreset? ceod = null;
                    var presetsEod = await DataBaseTask.GetCanteenPresetTransactionHistory(Database.Models.PaymentTransactionType.EndOfDay);
                    // Today's end-of-day preset entry is keyed by the current date, and its first
                    // preset serves as the template for the clearing transaction.
                    var prs = presetsEod[DateTime.Now.Date];

                    var ws = await App.Database.Database.Table<Database.Models.Wallet>().ToListAsync();
                    var ws2 = ws.ToList().ToDictionary(w => w.ShooterIndex);

                    // Credit is rounded to cents before it is tested for zero, so a residue such
                    // as 0.004 counts as zero and books nothing.
                    var dpp = Math.Round(sd.MemberCredit, 2);

                    // A clearing transaction needs both a preset for today and a non-zero balance.
                    if (prs.presetList.Count > 0 && dpp != 0)
                    {
                        ceod = prs.presetList[0];
                        // Copies the preset's identity and export fields but books the opposite of
                        // the balance: a credit of 12.50 gives a mutation of -12.50, and a debt of
                        // -3.20 gives 3.20. Price stays 0, so the amount is carried only in the
                        // mutation.
                        ch = new()
                        {
                            IsCreated = true,
                            IsUpdated = false,
                            Guid = ceod.Guid,
                            Date = ceod.Date,
                            CanteenPresetType = ceod.CanteenPresetType,
                            TransactionType = ceod.TransactionType,
                            PresetType = ceod.PresetType,
                            PinNumber = ceod.PinNumber,
                            CardNumber = ceod.CardNumber,
                            ShooterIndex = ceod.ShooterIndex,
                            ShooterAlias = ceod.ShooterAlias,
                            Description = ceod.Description,
                            Exported = true,
                            ExportedDateTime = DateTime.Now,
                            ExportedInitiatedBy = new(),
                            ExportFileCreationDateTime = File.GetLastWriteTime(Path.Combine(App.Engine.CanteenExportFolder, ceod.ExportedInitiatedBy.ExportFilename)),
                            ExportFilename = ceod.ExportFilename,
                            BookingPeriod = Database.Models.BookingPeriodType.Yearly,
                            CreditAmountMutationAfterBooking = dpp > 0 ? -Math.Abs(dpp) : Math.Abs(dpp),
                            Name = ceod.Name,
                            Price = 0,
                            VatPercentage = 0,
                            ExternalTransactionIdentifier = ceod.ExternalTransactionIdentifier,
                            ExternalTransactionSubmitted = DateTime.Now,
                            ExternalTransactionCheckoutUrl = "",
                            ExternalTransactionFinishedUrl = "",
                            CanteenMode = ceod.CanteenMode,
                            BuyerIdentificationType = ceod.BuyerIdentificationType,
                            HasReversalTransaction = ceod.HasReversalTransaction,
                            ReversalTransaction = ceod.ReversalTransaction,
                            IsReversalTransaction = ceod.IsReversalTransaction,
                            ReversalTransactionGuid = ceod.ReversalTransactionGuid,
                            SalesData = []
                        };

                        await App.Database.Database.InsertAsync(ch);
                        // The new history Guid is attached to the wallet found under the preset's
                        // ShooterIndex in the dictionary built above.
                        ws2[ch.ShooterIndex].History.Add(ch.Guid);
                        await App.Database.Database.UpdateAsync(ws2[ch.ShooterIndex]);
                    }

                    if (!dpp.Equals(0))
                    {
                        // The member is written back here; the wallet is written back after the
                        // clear-out loop below so that loop still records its clear-out.
                        ws2[sd.ShooterIndex].Credit = 0;
                        sd.MemberCredit = 0;
                        await App.Database.Database.UpdateAsync(sd);
                    }

                    // Every stored preset history contributes its pin number, so one pin can
                    // appear many times in this list.
                    var presetHistories = await App.Database.Database.Table<Database.Models.CanteenPresetTransactionHistory>().ToListAsync();
                    var codes = presetHistories.Select(c => c.PinNumber).ToList();

                    var wallets = await App.Database.Database.Table<Database.Models.Wallet>().ToListAsync();

                    foreach (var code in codes)
                    {
                        var wallet = wallets.Where(w => w.PinNumber == code).FirstOrDefault();
                        // Only wallets of this member that still hold a balance are cleared, and
                        // pins of other members are ignored.
                        if (wallet != null && wallet.Credit != 0 && wallet.ShooterIndex == sd.ShooterIndex)
                        {
                            // Builds a clear-out record whose Price is the negated balance (a
                            // credit of 7.25 gives -7.25) while its mutation is 0. The identifier
                            // combines the member's end-of-day Guid with the current ticks so that
                            // repeated records differ. The name adds a line break only when
                            // ShooterIsAliasFor is not blank.
                            var cph = new Database.Models.CanteenPresetTransactionHistory()
                            {
                                IsCreated = true,
                                Date = DateTime.Now,
                                CanteenPresetType = Database.Models.CanteenPresetType.EndOfDay,
                                TransactionType = Database.Models.PaymentTransactionType.EndOfDay,
                                PresetType = Database.Models.PresetType.EndOfDay,
                                PinNumber = wallet.PinNumber,
                                CardNumber = wallet.CardNumber,
                                ShooterIndex = wallet.ShooterIndex,
                                ShooterAlias = wallet.ShooterAlias,
                                Description = $"Clearout {wallet.Credit} (disabled)",
                                Exported = true,
                                ExportedDateTime = DateTime.Now,
                                ExportFileCreationDateTime = File.GetLastWriteTime(Path.Combine(App.Engine.CanteenExportFolder, "")),
                                ExportFilename = "",
                                BookingPeriod = Database.Models.BookingPeriodType.Once,
                                CreditAmountMutationAfterBooking = 0,
                                Name = $"End of day for {sd.ShooterIsAliasFor}{(string.IsNullOrWhiteSpace(sd.ShooterIsAliasFor) ? "" : Environment.NewLine)}{wallet.ShooterAlias}",
                                Price = wallet.Credit * -1,
                                VatPercentage = 0,
                                ExternalTransactionIdentifier = $"ETI-{sd.LastPerformedCanteenEndOfDayGuid}-{DateTime.Now.Ticks}",
                                ExternalTransactionSubmitted = DateTime.Now,
                                ExternalTransactionCheckoutUrl = "",
                                ExternalTransactionFinishedUrl = "",
                                CanteenMode = Database.Models.CanteenType.CashLow,
                                BuyerIdentificationType = Database.Models.CodeType.None,
                                HasReversalTransaction = false,
                                ReversalTransaction = new(),
                                IsReversalTransaction = true,
                                ReversalTransactionGuid = Guid.Empty,
                                SalesData = []
                            };

                            // Falls back to the clearing transaction built above; if neither
                            // exists, an empty initiator is used.
                            ceod ??= ch;
                            cph.ExportedInitiatedBy = ceod?.ExportedInitiatedBy ?? new();
                            // Zeroing the loaded wallet object before saving makes later repeats
                            // of the same pin fail the non-zero credit test, so each wallet is
                            // cleared once.
                            wallet.Credit = 0;

                            await App.Database.Database.InsertAsync(cph);
                            await App.Database.Database.UpdateAsync(wallet);
                            await Database.DataBaseTask.UpdateMemberID(wallet.ShooterIndex);
                        }
                    }

                    if (!dpp.Equals(0))
                    {
                        await App.Database.Database.UpdateAsync(ws2[sd.ShooterIndex]);
                    }
                }

                // Committing before the sync means the record sent out is already stored.
                await transaction.CommitAsync();

                // The request type was reset above; the clearing transaction is only created in the
                // end-of-day branch, so its presence decides the sync.
                if (ch is not null)
                {
                    // Sends the clearing transaction to clients in EditingClient mode, tagged with
                    // the request string.
                    await App.Database.Database.SyncAsync<Database.Models.CanteenPresetTransactionHistory>(CommunicationSyncMode.EditingClient, $"{request}", [ch]);
                }
            }
        }
        catch (Exception ex)
        {
            // The rollback also undoes the member's cleared request marker, so the same request
            // can match again on a later reply.
            await transaction.RollbackAsync();
            Statics.DebugView($"{this}\nGetCorrectStatusReportCodeAndSaveData: {ex}");
        }

        try
        {
            if (stream is not null)
            {
                // The folder string and the file name are joined directly, with no separator added
                // between them.
                var saveFile = $"{FolderTask.SaveToDisk}{reportFileName}";
                if (!Directory.Exists(FolderTask.SaveToDisk))
                {
                    Directory.CreateDirectory(FolderTask.SaveToDisk);
                }

                // Rewinding makes the copy start at the first byte, whatever position earlier
                // readers left the stream at.
                stream.Seek(0, SeekOrigin.Begin);
                using Stream data = File.Create(saveFile);
                await stream.CopyToAsync(data);
            }
        }
        catch (Exception ex)
        {
            Statics.DebugView($"{this}\nGetCorrectStatusReportCodeAndSaveData: {ex}");
        }

        return statusCode;
    }
}
