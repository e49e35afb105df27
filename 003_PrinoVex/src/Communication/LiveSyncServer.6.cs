/*
 * Serves one parsed request from a sync peer by choosing a branch on the single action character
 * of the request model, and most branches write exactly one reply through DispatchResponse. Three
 * branches receive a zipped database in the request body and unpack it into the cache directory.
 * They answer first, then hand the unpacked file to an install, merge or event-hub routine. Most
 * other branches read one record by the GUID carried in the raw content, serialize it and send it
 * as an octet stream, or send the invalid-JSON reply when serialization yields nothing. An
 * exception not caught inside a branch is logged, and no reply is written.
 */
using CommunityToolkit.Mvvm.Messaging;
using PrinoVex.Communication.Enums;
using PrinoVex.Communication.Models;
using PrinoVex.Database;
using PrinoVex.Database.Enums;
using PrinoVex.Database.Models;
using PrinoVex.Helpers;
using PrinoVex.Messages;
using PrinoVex.Models;
using PrinoVex.Services;
using PrinoVex.Utilities;
using System;
using System.IO;
using System.IO.Compression;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace PrinoVex.Communication
{
    internal partial class LiveSyncServer
    {
        /// <summary>
        /// Each branch returns right after its reply, so only the first matching action runs, and
        /// an action that matches no branch gets the default HTML page. This method does not
        /// dispose the client or the stream itself.
        /// </summary>
        async Task ProcessClientRequest(RequestLiveSyncClientConnect model, TcpClient client, Stream stream)
        {
            // The outer try covers every branch, so any exception, such as a malformed GUID or a
            // missing zip entry, ends in logging and is not passed to the caller.
            try
            {
                string htmlResponse;
                string responseContent;
                string match;
                // Copied once so every branch compares the same value; the comparisons are
                // case-sensitive, so 'V' falls through to the default page.
                char action = model.Action;

                // FULL DATABASE INSTALL - alternative
                if (action == 'v')
                {
                    // Read the body in chunks using a ReadAll helper
                    using var bodyStream = new MemoryStream();
                    byte[] buffer = new byte[64 * 1024]; // 64 KB chunks
                    // Reads until at least ContentLength bytes are held; for example, a 150,000
                    // byte body arriving in full chunks takes reads of 65,536, 65,536 and 18,928
                    // bytes. A ContentLength of zero or less skips the loop and leaves an empty
                    // body.
                    while (bodyStream.Length < model.ContentLength)
                    {
                        int bytesRead = await stream.ReadAsync(buffer, 0, buffer.Length);
                        if (bytesRead == 0) break; // client disconnected
                        bodyStream.Write(buffer, 0, bytesRead);
                    }

                    // Decompress to a temp file
                    string zipPath = Path.Combine(FileSystem.CacheDirectory, $"{Guid.NewGuid():N}.zip");
                    // The whole body is written to a randomly named .zip so ZipFile.OpenRead can
                    // open it by path; the N format gives 32 hex digits with no dashes. If the
                    // read loop stopped early, the partial body is still written, ZipFile.OpenRead
                    // throws on it, and the outer catch logs that with no reply sent.
                    await File.WriteAllBytesAsync(zipPath, bodyStream.ToArray());
                    string tempDbPath = Path.Combine(FileSystem.CacheDirectory, $"{Guid.NewGuid():N}.db");

                    using (var archive = ZipFile.OpenRead(zipPath))
                    {
                        // Only the entry with this exact name is extracted; GetEntry returns null
                        // when it is absent, and the Open call then throws into the outer catch.
                        ZipArchiveEntry entry = archive.GetEntry("brivevio.db");
                        // The using declarations dispose both streams when this block ends, so the
                        // extracted database file is complete and closed before it is handed on
                        // below.
                        await using var extractedStream = entry.Open();
                        await using var fileStream = File.Create(tempDbPath);
                        await extractedStream.CopyToAsync(fileStream);
                        await fileStream.FlushAsync();
                    }

                    // The success status is sent before the database is applied, so the peer is
                    // acknowledged even if ApplyDatabaseUpdate later fails; such a failure only
                    // reaches the outer catch and the log.
                    await DispatchResponse(client, stream, XApplicationOcetStream, "{\"Status\":1}");

                    // Receives the path of the extracted database file, not the zip.
                    await InitDatabase.Instance.ApplyDatabaseUpdate(tempDbPath);
                    return;
                }

                // FULL DATABASE INSTALL - alternative
                if (action == 'w')
                {
                    // Read the body in chunks using a ReadAll helper
                    using var bodyStream = new MemoryStream();
                    byte[] buffer = new byte[64 * 1024]; // 64 KB chunks
                    // Same read, save and extract steps as the 'v' branch; only the call made with
                    // the extracted file differs.
                    while (bodyStream.Length < model.ContentLength)
                    {
                        int bytesRead = await stream.ReadAsync(buffer, 0, buffer.Length);
                        if (bytesRead == 0) break; // client disconnected
                        bodyStream.Write(buffer, 0, bytesRead);
                    }

                    // Decompress to a temp file
                    string zipPath = Path.Combine(FileSystem.CacheDirectory, $"{Guid.NewGuid():N}.zip");
                    await File.WriteAllBytesAsync(zipPath, bodyStream.ToArray());
                    string tempDbPath = Path.Combine(FileSystem.CacheDirectory, $"{Guid.NewGuid():N}.db");

                    using (var archive = ZipFile.OpenRead(zipPath))
                    {
                        ZipArchiveEntry entry = archive.GetEntry("brivevio.db");
                        await using var extractedStream = entry.Open();
                        await using var fileStream = File.Create(tempDbPath);
                        await extractedStream.CopyToAsync(fileStream);
                        await fileStream.FlushAsync();
                    }

                    await DispatchResponse(client, stream, XApplicationOcetStream, "{\"Status\":1}");

                    // The received database is passed to Login.Instance.MergeData instead of
                    // ApplyDatabaseUpdate as in the 'v' branch, and the UI is opened only once the
                    // merge has completed.
                    await Login.Instance.MergeData(tempDbPath);

                    // Runs after the reply has been sent, so the client does not wait for the UI
                    // to open.
                    await App.OpenUI();
                    return;
                }

                // FULL DATABASE REQUEST
                if (action == 'q')
                {
                    // Sends whatever GetCurrentDatabase returns straight back; no request body is
                    // read in this branch.
                    await DispatchResponse(client, stream, XApplicationOcetStream, InitDatabase.Instance.GetCurrentDatabase());
                    return;
                }

                // SYNC SHOOTER - DATA
                if (action == 's')
                {
                    // Read the body in chunks using a ReadAll helper
                    using var bodyStream = new MemoryStream();
                    byte[] buffer = new byte[64 * 1024]; // 64 KB chunks
                    // Same read, save and extract steps as the 'v' branch.
                    while (bodyStream.Length < model.ContentLength)
                    {
                        int bytesRead = await stream.ReadAsync(buffer, 0, buffer.Length);
                        if (bytesRead == 0) break; // client disconnected
                        bodyStream.Write(buffer, 0, bytesRead);
                    }

                    // Decompress to a temp file
                    string zipPath = Path.Combine(FileSystem.CacheDirectory, $"{Guid.NewGuid():N}.zip");
                    await File.WriteAllBytesAsync(zipPath, bodyStream.ToArray());
                    string tempDbPath = Path.Combine(FileSystem.CacheDirectory, $"{Guid.NewGuid():N}.db");

                    using (var archive = ZipFile.OpenRead(zipPath))
                    {
                        ZipArchiveEntry entry = archive.GetEntry("brivevio.db");
                        await using var extractedStream = entry.Open();
                        await using var fileStream = File.Create(tempDbPath);
                        await extractedStream.CopyToAsync(fileStream);
                        await fileStream.FlushAsync();
                    }

                    await DispatchResponse(client, stream, XApplicationOcetStream, "{\"Status\":1}");

                    // The extracted file goes to the transfer service's event hub receiver only
                    // after the peer has been acknowledged.
                    await TransferService.Instance.InitEventHubReceiver(tempDbPath);
                    return;
                }

                // AUTO DERIVE SHOOTER FROM URL
                if (action == 'r')
                {
                    int mStrLen = 11;
                    string path = model.MajorResourcePath;

                    match = "ElrabexOnderbouw/";
                    int i = path.IndexOf(match);
                    if (i == -1)
                    {
                        match = "MelroLinBasisAdministratie/";
                        i = path.IndexOf(match);
                    }
                    match = "ElrabexScanner/";
                    int j = path.IndexOf(match);

                    if (i != -1 || j != -1)
                    {
                        mStrLen = 18;
                    }

                    match = "WPF/api/v1/db/shooter/derive-access/";
                    // The route segment may appear anywhere in the path, not only at its start;
                    // when it is absent the invalid-JSON reply is sent.
                    int k = path.IndexOf(match);

                    if (k == -1)
                    {
                        await DispatchResponse(client, stream, ApplicationJson, GetInvalidJsonResponse());
                    }
                    else
                    {
                        // Everything after the route segment is taken as the encrypted token, so
                        // ".../shooter/derive-access/XYZ" gives "XYZ", including any trailing text
                        // after it.
                        string reqEncrypted = path[(k + match.Length)..];
                        // The decrypted bytes are read as UTF-8 and the resulting string is used
                        // directly as the lookup key for ShooterDao.Read.
                        byte[] reqDecrypted = EncryptAndDecrypt.Decrypt(reqEncrypted);
                        var str = Encoding.UTF8.GetString(reqDecrypted);

                        var shooter = await ShooterDao.Instance.Read(str);
                        // An Id of zero is treated as no matching shooter and answered with the
                        // invalid-JSON reply; a null result here would throw into the outer catch.
                        if (shooter.Id != 0)
                        {
                            string response = GetShooterJson(shooter);
                            await DispatchResponse(client, stream, ApplicationJson, response);
                        }
                        else
                        {
                            await DispatchResponse(client, stream, ApplicationJson, GetInvalidJsonResponse());
                        }
                    }
                    return;
                }

                // ATTENDANCE EXPORT AND UPDATE FILE
                if (action == 't')
                {
                    // new Guid throws FormatException when the raw content is not a GUID string,
                    // and the outer catch then logs it with no reply sent; the same holds for
                    // every branch below that parses RawContentString.
                    var attendance = await AttendanceDao.Instance.Read(new Guid(model.RawContentString));

                    responseContent = JsonAttendance.Serialize(attendance);

                    // An empty serialization goes out as the invalid-JSON reply under the JSON
                    // content type, while a found record goes out as an octet stream, so the
                    // client can tell the two apart by content type.
                    if (string.IsNullOrEmpty(responseContent))
                    {
                        await DispatchResponse(client, stream, ApplicationJson, GetInvalidJsonResponse());
                    }
                    else
                    {
                        await DispatchResponse(client, stream, XApplicationOcetStream, responseContent);
                    }
                    return;
                }

                // WEAPON CATEGORY EXPORT AND UPDATE FILE
                if (action == 'u')
                {
                    // Same read-by-GUID, serialize and reply steps as the attendance branch, as
                    // are the other single-record branches below.
                    responseContent = JsonWeaponCategory.Serialize(await WeaponCategoriesDao.Instance.Read(new Guid(model.RawContentString)));

                    if (string.IsNullOrEmpty(responseContent))
                    {
                        await DispatchResponse(client, stream, ApplicationJson, GetInvalidJsonResponse());
                    }
                    else
                    {
                        await DispatchResponse(client, stream, XApplicationOcetStream, responseContent);
                    }
                    return;
                }

                // CALIBER EXPORT AND UPDATE FILE
                if (action == 'i')
                {
                    responseContent = JsonCaliber.Serialize(await CalibersDao.Instance.Read(new Guid(model.RawContentString)));

                    if (string.IsNullOrEmpty(responseContent))
                    {
                        await DispatchResponse(client, stream, ApplicationJson, GetInvalidJsonResponse());
                    }
                    else
                    {
                        await DispatchResponse(client, stream, XApplicationOcetStream, responseContent);
                    }
                    return;
                }

                // WEAPON EXPORT AND UPDATE FILE
                if (action == 'o')
                {
                    var weaponId = new Guid(model.RawContentString);
                    var transferService = TransferService.Instance;

                    // Unlike the other record branches, this one has the transfer service
                    // serialize the weapon together with the records it depends on, and it returns
                    // the finished string.
                    responseContent = await transferService.LiveSyncWeaponWithDependencies(weaponId);
                
                    if (string.IsNullOrEmpty(responseContent))
                    {
                        await DispatchResponse(client, stream, ApplicationJson, GetInvalidJsonResponse());
                    }
                    else
                    {
                        await DispatchResponse(client, stream, XApplicationOcetStream, responseContent);
                    }
                    return;
                }

                // AMMUNITION CATEGORY EXPORT AND UPDATE FILE
                if (action == 'a')
                {
                    responseContent = JsonAmmunitionCategory.Serialize(await AmmunitionCategoriesDao.Instance.Read(new Guid(model.RawContentString)));

                    if (string.IsNullOrEmpty(responseContent))
                    {
                        await DispatchResponse(client, stream, ApplicationJson, GetInvalidJsonResponse());
                    }
                    else
                    {
                        await DispatchResponse(client, stream, XApplicationOcetStream, responseContent);
                    }
                    return;
                }

                // AMMUNITION EXPORT AND UPDATE FILE
                if (action == 'b')
                {
                    // Here the raw content is a serialized ammunition record, not a GUID; its
                    // RowGuid is used to read the stored copy.
                    var ammunition = JsonAmmunition.Deserialize(model.RawContentString);
                    var storedAmmunition = await AmmunitionDao.Instance.Read(ammunition.RowGuid);

                    // LastChangeDate is formatted as year, month and day with no separators, eight
                    // digits in all, for the acknowledgement text sent to non-hub peers.
                    string ammunitionMessage = "Succesfully updated / added: " + ammunition.RowGuid.ToString() + " ( change date: " + ammunition.LastChangeDate.ToString("yyyyMMdd") + ")";

                    // A hub returns its stored record so the sender can compare it with its own,
                    // while other peers send back only the plain acknowledgement text built above.
                    if (App.Engine.IsHubProcessor)
                    {
                        responseContent = JsonAmmunition.Serialize(storedAmmunition);

                        if (string.IsNullOrEmpty(responseContent))
                        {
                            await DispatchResponse(client, stream, ApplicationJson, GetInvalidJsonResponse());
                        }
                        else
                        {
                            await DispatchResponse(client, stream, XApplicationOcetStream, responseContent);
                        }
                    }
                    else
                    {
                        // The acknowledgement is plain text, not JSON, although it goes out as an
                        // octet stream.
                        await DispatchResponse(client, stream, XApplicationOcetStream, ammunitionMessage);
                    }
                    return;
                }

                // TARGET EXPORT AND UPDATE FILE
                if (action == 'c')
                {
                    responseContent = JsonTarget.Serialize(await TargetsDao.Instance.Read(new Guid(model.RawContentString)));

                    if (string.IsNullOrEmpty(responseContent))
                    {
                        await DispatchResponse(client, stream, ApplicationJson, GetInvalidJsonResponse());
                    }
                    else
                    {
                        await DispatchResponse(client, stream, XApplicationOcetStream, responseContent);
                    }
                    return;
                }

                // WALLET TRANSACTION HISTORY EXPORT AND UPDATE FILE
                if (action == 'd')
                {
                    var list = await WalletTransactionHistoryDao.Instance.Read(new Guid(model.RawContentString));

                    // A null list and an empty list both get the invalid-JSON reply.
                    if (list == null || list.Count == 0)
                    {
                        await DispatchResponse(client, stream, ApplicationJson, GetInvalidJsonResponse());
                    }
                    else
                    {
                        // Builds a JSON array by joining the serialized entries with commas;
                        // entries A and B give "[A,B]", and a single entry gives "[A]" with no
                        // comma.
                        var sb = new StringBuilder();
                        sb.Append('[');
                        for (int k = 0; k < list.Count; k++)
                        {
                            if (k > 0)
                                sb.Append(',');
                            sb.Append(JsonWalletTransactionHistory.Serialize(list[k]));
                        }
                        sb.Append(']');

                        // The array text goes out as an octet stream, just like a single record.
                        await DispatchResponse(client, stream, XApplicationOcetStream, sb.ToString());
                    }
                    return;
                }

                // SALES TRANSACTION HISTORY EXPORT AND UPDATE FILE
                if (action == 'f')
                {
                    responseContent = JsonSalesTransactionHistory.Serialize(await SalesDataHistoryDao.Instance.Read(new Guid(model.RawContentString)));

                    if (string.IsNullOrEmpty(responseContent))
                    {
                        await DispatchResponse(client, stream, ApplicationJson, GetInvalidJsonResponse());
                    }
                    else
                    {
                        await DispatchResponse(client, stream, XApplicationOcetStream, responseContent);
                    }
                    return;
                }

                // ATTENDANCE HISTORY EXPORT AND UPDATE FILE
                if (action == 'e')
                {
                    responseContent = JsonAttendanceHistory.Serialize(await AttendanceHistoryDao.Instance.Read(new Guid(model.RawContentString)));

                    if (string.IsNullOrEmpty(responseContent))
                    {
                        await DispatchResponse(client, stream, ApplicationJson, GetInvalidJsonResponse());
                    }
                    else
                    {
                        await DispatchResponse(client, stream, XApplicationOcetStream, responseContent);
                    }
                    return;
                }

                // CALIBER TYPES EXPORT AND UPDATE FILE
                if (action == 'g')
                {
                    responseContent = JsonCaliberTypes.Serialize(await CaliberTypesDao.Instance.Read(new Guid(model.RawContentString)));

                    if (string.IsNullOrEmpty(responseContent))
                    {
                        await DispatchResponse(client, stream, ApplicationJson, GetInvalidJsonResponse());
                    }
                    else
                    {
                        await DispatchResponse(client, stream, XApplicationOcetStream, responseContent);
                    }
                    return;
                }

                // WEAPON TYPES EXPORT AND UPDATE FILE
                if (action == 'h')
                {
                    responseContent = JsonWeaponTypes.Serialize(await WeaponTypesDao.Instance.Read(new Guid(model.RawContentString)));

                    if (string.IsNullOrEmpty(responseContent))
                    {
                        await DispatchResponse(client, stream, ApplicationJson, GetInvalidJsonResponse());
                    }
                    else
                    {
                        await DispatchResponse(client, stream, XApplicationOcetStream, responseContent);
                    }
                    return;
                }

                // ATTENDANCE STATUS TYPE EXPORT AND UPDATE FILE
                if (action == 'j')
                {
                    responseContent = JsonAttendanceStatusType.Serialize(await AttendanceStatusTypeDao.Instance.Read(new Guid(model.RawContentString)));

                    if (string.IsNullOrEmpty(responseContent))
                    {
                        await DispatchResponse(client, stream, ApplicationJson, GetInvalidJsonResponse());
                    }
                    else
                    {
                        await DispatchResponse(client, stream, XApplicationOcetStream, responseContent);
                    }
                    return;
                }

                // MEMBER CATEGORIES EXPORT AND UPDATE FILE
                if (action == 'k')
                {
                    responseContent = JsonMemberCategory.Serialize(await MemberCategoriesDao.Instance.Read(new Guid(model.RawContentString)));

                    if (string.IsNullOrEmpty(responseContent))
                    {
                        await DispatchResponse(client, stream, ApplicationJson, GetInvalidJsonResponse());
                    }
                    else
                    {
                        await DispatchResponse(client, stream, XApplicationOcetStream, responseContent);
                    }
                    return;
                }

                // USER ROLES EXPORT AND UPDATE FILE
                if (action == 'l')
                {
                    responseContent = JsonUserRole.Serialize(await UserRolesDao.Instance.Read(new Guid(model.RawContentString)));

                    if (string.IsNullOrEmpty(responseContent))
                    {
                        await DispatchResponse(client, stream, ApplicationJson, GetInvalidJsonResponse());
                    }
                    else
                    {
                        await DispatchResponse(client, stream, XApplicationOcetStream, responseContent);
                    }
                    return;
                }

                // CANTEEN ITEM EXPORT AND UPDATE FILE
                if (action == 'm')
                {
                    responseContent = JsonCanteenItem.Serialize(await CanteenItemDao.Instance.Read(new Guid(model.RawContentString)));

                    if (string.IsNullOrEmpty(responseContent))
                    {
                        await DispatchResponse(client, stream, ApplicationJson, GetInvalidJsonResponse());
                    }
                    else
                    {
                        await DispatchResponse(client, stream, XApplicationOcetStream, responseContent);
                    }
                    return;
                }

                // WALLET EXPORT AND UPDATE FILE
                if (action == 'p')
                {
                    // Read by GUID; the wallet may be null, and both reply paths below allow for
                    // that.
                    var wallet = await WalletDao.Instance.Read(new Guid(model.RawContentString));

                    responseContent = JsonWallet.Serialize(wallet);

                    if (App.Engine.IsHubProcessor)
                    {
                        // ELRABEX: When a wallet arrives, the sender must be told what
                        // synced_at value the hub stored so it can update its own wallet.synced_at.
                        string credit = wallet == null ? "0.00" : wallet.CreditAmount.ToString("F2");
                        // SyncedAt is used when set, otherwise LastChangeDate; a missing wallet
                        // yields an empty date and a credit of "0.00". F2 uses the current
                        // culture, so 12.5 becomes "12.50" or "12,50" depending on the decimal
                        // separator.
                        string date   = wallet == null ? "" : (wallet.SyncedAt ?? wallet.LastChangeDate);
                        // Doubled braces in the interpolated string produce literal braces, so the
                        // reply is a two-field JSON object with both values as strings.
                        await DispatchResponse(client, stream, XApplicationOcetStream,
                            $"{{\"SyncedAt\":\"{date}\",\"CreditAmount\":\"{credit}\"}}");
                    }
                    else
                    {
                        // Onderbouw: fire-and-forget — data is being merged inbound.
                        await DispatchResponse(client, stream, XApplicationOcetStream,
                            "{\"SyncedAt\":\"OK\",\"CreditAmount\":\"0.00\"}");
                    }
                    return;
                }

                // SETTING EXPORT AND UPDATE FILE
                if (action == 'x')
                {
                    responseContent = JsonSetting.Serialize(await SettingDao.Instance.Read(new Guid(model.RawContentString)));

                    if (string.IsNullOrEmpty(responseContent))
                    {
                        await DispatchResponse(client, stream, ApplicationJson, GetInvalidJsonResponse());
                    }
                    else
                    {
                        await DispatchResponse(client, stream, XApplicationOcetStream, responseContent);
                    }
                    return;
                }

                // USER SETTINGS EXPORT AND UPDATE FILE
                if (action == 'y')
                {
                    // User settings come from SettingDao.ReadUserSetting and use the same GUID
                    // scheme as the settings branch above.
                    responseContent = JsonUserSetting.Serialize(await SettingDao.Instance.ReadUserSetting(new Guid(model.RawContentString)));

                    if (string.IsNullOrEmpty(responseContent))
                    {
                        await DispatchResponse(client, stream, ApplicationJson, GetInvalidJsonResponse());
                    }
                    else
                    {
                        await DispatchResponse(client, stream, XApplicationOcetStream, responseContent);
                    }
                    return;
                }

                // PDF GENERATION
                if (action == 'z')
                {
                    try
                    {
                        // The generator returns paths to two files, a chart and a list, and both
                        // are read whole into memory.
                        PdfResult pdfResult = await PdfDocumentGenerator.Instance.CreateFilePaths(new Guid(model.RawContentString));

                        byte[] chartBytes = await File.ReadAllBytesAsync(pdfResult.FilePathChart);
                        byte[] listBytes = await File.ReadAllBytesAsync(pdfResult.FilePathList);

                        // One tick value is shared by both file names so the pair can be matched;
                        // ticks 638000000000000000 give
                        // score_details_shooter_638000000000000000.pdf and
                        // score_details_targets_638000000000000000.pdf.
                        long uniqueId = DateTime.UtcNow.Ticks;

                        string chartFileName = $"score_details_shooter_{uniqueId}.pdf";
                        string listFileName = $"score_details_targets_{uniqueId}.pdf";

                        // Build a simple JSON response
                        string chartBase64 = Convert.ToBase64String(chartBytes);
                        // Base64 uses only letters, digits, '+', '/' and '=', so the contents can
                        // sit inside JSON strings without escaping.
                        string listBase64 = Convert.ToBase64String(listBytes);

                        // In this verbatim interpolated string, doubled quotes give one quote and
                        // doubled braces one brace; the leading newline and the indentation become
                        // part of the reply text.
                        var resultJson = $@"
                          {{
                            ""chart_name"": ""{chartFileName}"",
                            ""chart_content"": ""{chartBase64}"",
                            ""list_name"": ""{listFileName}"",
                            ""list_content"": ""{listBase64}""
                          }}";

                        await DispatchResponse(client, stream, XApplicationOcetStream, resultJson);
                    }
                    catch (Exception ex)
                    {
                        // A failure in any of the PDF steps is answered here with the invalid-JSON
                        // reply, so unlike the other branches the client still gets a response.
                        await DispatchResponse(client, stream, ApplicationJson, GetInvalidJsonResponse());
                    }
                    return;
                }

                // INTERACTIVE SALE REQUEST
                if (action == '1')
                {
                    // The raw content is sent to every recipient registered for
                    // InteractiveScanEvent; WeakReferenceMessenger.Send runs the handlers
                    // synchronously, so they finish before the reply below is written.
                    WeakReferenceMessenger.Default.Send(new InteractiveScanEvent(model.RawContentString));

                    // This is the only call here that passes no content string, just the
                    // InteractiveSaleRequest value.
                    await DispatchResponse(client, stream, InteractiveSaleRequest);
                    return;
                }


                // Reached only when no action letter matched.
                htmlResponse = WebDefaultPage();
                await DispatchResponse(client, stream, TextHtml, htmlResponse);
            }
            catch (Exception ex)
            {
                // Log the exception
                var methodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
                // Logs the exception with the class name and the name reflected from the current
                // method; nothing is sent to the client on this path.
                await Logger.Instance.SaveExceptionAsync(ex, GetType().Name, methodName);
            }
        }
    }
}
