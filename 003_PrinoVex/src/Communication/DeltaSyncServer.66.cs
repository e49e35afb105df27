/*
 * Runs a request-reply listener that serves delta-sync requests from remote clients. A background
 * loop receives one frame at a time and answers plain "ping" frames. It rejects requests whose
 * version differs from App.AppVersion. Otherwise it reads the client's cut-off dates, gathers rows
 * from many database tables, and hands each shooter record, an attendance package and one combined
 * table package to App.Engine.DeltaSyncRequestNewQR as encoded strings. The constructor opens the
 * socket and hooks Ctrl+C so that cancelling stops the loop and closes the socket. Requests are
 * served only once Thread has queued the loop.
 */
using PrinoVex.Communication.Models;
using PrinoVex.Database;
using PrinoVex.Database.Models;
using NetMQ.Sockets;

namespace PrinoVex.Communication;

#region Main class

internal partial class DeltaSyncServer
{
    // Class variables
    private readonly TimeSpan _ThreadId = TimeSpan.FromSeconds(2);
    /// <summary>
    /// Bound to the engine's main IP address and delta-sync port in the constructor; it carries
    /// every request and reply, and the cancel handler closes it.
    /// </summary>
    private readonly ResponseServerSocket _ResponseSocket;
    /// <summary>
    /// Shared between the Ctrl+C handler, which cancels it, and the loop in Thread, which checks it
    /// before each iteration.
    /// </summary>
    private readonly CancellationTokenSource _CancellationTokenSource = new();
    /// <summary>
    /// Held in a field so the delegate attached to Console.CancelKeyPress stays reachable from this
    /// instance.
    /// </summary>
    private readonly ConsoleCancelEventHandler _CancelHandler;
    /// <summary>
    /// Disposed and cleared by the cancel handler; the null-conditional call there skips disposal
    /// while it is null.
    /// </summary>
    private Task? _BackgroundTask;

    // Constructor
    internal DeltaSyncServer()
    {
        // The socket is created before the cancel handler is attached, so the handler can always
        // close it.
        _ResponseSocket = new ResponseServerSocket(App.Engine.MainIPAddress, App.Engine.DeltaSyncPort);

        // Runs on Ctrl+C; the token is cancelled before the socket is closed, so the loop exits at
        // its next condition check.
        _CancelHandler = (sender, eventArgs) =>
        {
            // Setting Cancel to true stops Ctrl+C from ending the process at once, leaving
            // shutdown to the steps below.
            eventArgs.Cancel = true;
            _CancellationTokenSource.Cancel();

            _ResponseSocket.Close();

            // clean-up the thread, ruthlessly ;)
            try
            {
                // Task.Dispose throws if the task has not finished, so any exception is swallowed
                // and the finally block still clears the field.
                _BackgroundTask?.Dispose();
            }
            catch { }
            finally
            {
                _BackgroundTask = null;
            }
        };

        // Each new DeltaSyncServer adds its own handler to the console event.
        Console.CancelKeyPress += _CancelHandler;
    }

    #region Thread Handling

    /// <summary>
    /// Queues one long-running async loop on the thread pool and returns at once; the loop handles
    /// one request per iteration until the token is cancelled. Because the lambda is async, the
    /// pool thread is released at the first await and the rest continues wherever the awaited work
    /// completes.
    /// </summary>
    private void Thread()
    {
        ThreadPool.QueueUserWorkItem(async (obj) =>
        {
            // Checked only at the top of each iteration, so a request already in progress runs to
            // the end after cancellation.
            while (!_CancellationTokenSource.Token.IsCancellationRequested)
            {
                // Sleep(X) directive to be sure some other UI-components have been started, 
                // before we use them to show some message.
                Task.Delay(_ThreadId).Wait();

                // An exception from receiving, parsing, reading the database or sending is caught
                // below, and the loop moves on to its next iteration.
                try
                {
                    // receive
                    string receivedMessage = _ResponseSocket.ReceiveFrameString();
                    // A bare "ping" frame is not JSON; it is answered through Pong with no-op
                    // callbacks, and the rest of the iteration is skipped.
                    if (receivedMessage == "ping")
                    {
                        _ResponseSocket.Pong(() => {  },() => {  });
                        continue;
                    }

                    // The frame must be a JSON ClientServerRequest; a frame that parses to null
                    // makes the next line throw, which lands in the catch block.
                    var clientServerRequest = Newtonsoft.Json.JsonConvert.DeserializeObject<ClientServerRequest>(receivedMessage)!;
                    // Versions must match exactly. A client on a different version gets a
                    // Response_Error frame that names its version, and DeltaSyncSendCompleted is
                    // still called before the loop waits for the next frame.
                    if (clientServerRequest.Version != App.AppVersion)
                    {
                        _ResponseSocket.SendFrame(Newtonsoft.Json.JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                        {
                            RequestID = "Response_Error",
                            Data = $"Failed - wrong version: {clientServerRequest.Version}"
                        })); // ready to receive again

                        App.Engine.DeltaSyncSendCompleted();

                        continue;
                    };


                    App.Engine.SystemMessage($"Received Meshpoint request [{clientServerRequest.ToString()}] from IP {clientServerRequest.IPAddress}");


                    // The request's Data field holds a second JSON document, a
                    // RequestDeltaSyncClientConnect, which carries the client's cut-off dates as
                    // strings.
                    RequestDeltaSyncClientConnect syncClientRequest = Newtonsoft.Json.JsonConvert.DeserializeObject<RequestDeltaSyncClientConnect>(clientServerRequest.Data)!;
                    string ipAddress = syncClientRequest.IPAddress;
                    string meshPointName = syncClientRequest.MeshPointName;
                    // SyncDateShooter is the cut-off for most of the table queries below, while
                    // SyncDateRest is used only for member attendances and each shooter's changed
                    // date.
                    string syncDateShooter = syncClientRequest.SyncDateShooter;
                    string syncDateOthers = syncClientRequest.SyncDateRest;
                    // Passed through unchanged as the outgoing package's StartDatetime.
                    string syncStartDatetime = syncClientRequest.SyncCurrentDatetime;

                    App.Engine.SystemMessage("Going to do delta sync...");


                    #region INFORMATION UPDATE

                    // Get the data
                    var shooters = await Task.Run(async () => await Database.Database.DeltaSyncRetrieveShootersAsync(syncDateShooter));
                    // Each query is awaited in turn, so the reads run one after another. Some take
                    // the shooter cut-off, others only a flag or no argument, and the arguments
                    // set how much of each table is included.
                    var members = await Task.Run(async () => await Database.Database.DeltaSyncRetrieveMembersAsync(syncDateShooter));
                    var memberAttendances = await Task.Run(async () => await Database.Database.DeltaSyncRetrieveMemberAttendancesAsync(syncDateOthers));
                    var calibers = await Task.Run(async () => await Database.Database.DeltaSyncRetrieveCalibersAsync(syncDateShooter));
                    var caliberTypes = await Task.Run(async () => await Database.Database.DeltaSyncRetrieveCaliberTypesAsync(syncDateShooter));
                    var ammunitionCategories = await Task.Run(async () => await Database.Database.DeltaSyncRetrieveAmmunitionCategoriesAsync(syncDateShooter));
                    var ammunition = await Task.Run(async () => await Database.Database.DeltaSyncRetrieveAmmunitionAsync(syncDateShooter));
                    var wallets = await Task.Run(async () => await Database.Database.DeltaSyncRetrieveWalletsAsync(syncDateShooter, true));
                    // The three history tables are read with only a true flag and no cut-off date,
                    // so the client's sync dates do not limit them here.
                    var walletHistory = await Task.Run(async () => await Database.Database.DeltaSyncRetrieveWalletHistoryAsync(true));
                    var salesHistory = await Task.Run(async () => await Database.Database.DeltaSyncRetrieveSalesHistoryAsync(true));
                    var attendanceHistory = await Task.Run(async () => await Database.Database.DeltaSyncRetrieveAttendanceHistoryAsync(true));
                    var attendances = await Task.Run(async () => await Database.Database.DeltaSyncRetrieveAttendancesAsync(syncDateShooter));
                    // The stored version plus one goes out under the "Version" key; a stored 41,
                    // for example, is sent as 42.
                    var version = await Task.Run(async () => await Database.Database.VersionGetAsync()) + 1;
                    var attendanceStatusTypes = await Task.Run(async () => await Database.Database.AttendanceStatusTypeGetCollectionAsync(false));
                    var memberCategories = await Task.Run(async () => await Database.Database.MemberCategoriesGetCollectionAsync(false));
                    var targets = await Task.Run(async () => await Database.Database.TargetGetCollectionAsync(syncDateShooter));
                    var userRoles = await Task.Run(async () => await Database.Database.UserRolesGetCollectionAsync(false));
                    var weaponCategories = await Task.Run(async () => await Database.Database.WeaponCategoryGetCollectionAsync(false));
                    var sytarexResults = await Task.Run(async () => await Database.Database.SytarexResultGetCollectionAsync(null, false));
                    var weaponTypes = await Task.Run(async () => await Database.Database.WeaponTypesGetCollectionAsync(syncDateShooter));
                    var userTagTypes = await Task.Run(async () => await Database.Database.UserTagTypeGetAsync(false));
                    var userTags = await Task.Run(async () => await Database.Database.UserTagGetCollectionAsync(false));
                    var weapons = await Task.Run(async () => await Database.Database.WeaponsGetCollectionAsync(syncDateShooter));
                    var canteenItems = await Task.Run(async () => await Database.Database.CanteenItemsGetCollectionAsync(syncDateShooter));
                    var introduceeRegisters = await Task.Run(async () => await Database.Database.IntroduceeRegistersGetCollectionAsync());
                    var weaponsHandoutHistory = await Task.Run(async () => await Database.Database.WeaponsHandoutHistoryGetCollectionAsync(true));
                    var sytarexTypes = await Task.Run(async () => await Database.Database.SytarexTypesGetCollectionAsync());
                    var sytarexCards = await Task.Run(async () => await Database.Database.SytarexCardsGetCollectionAsync());
                    var settings = await Task.Run(async () => await Database.Database.SettingCollectionGetAllAsync());
                    var userSettings = await Task.Run(async () => await Database.Database.UserSettingsGetAllAsync());

                    // Each shooter changed since the shooter cut-off becomes its own payload, sent
                    // before the attendance and table packages.
                    foreach (var shooter in await Database.Database.HandsubGetDataBackupAsync(syncDateShooter))
                    {
                        MemberChangedDateResponse? changedDateResponse = null;

                        // create ShooterDataModel
                        var shooterDataModel = new ShooterDataModel(shooter.Shooter);
                        shooterDataModel.SetMergedSearchString();

                        // check the image of the shooter if it exists
                        if (shooter.Shooter.ImageData.Length == 0) { }
                        else if (File.Exists(Misc.Settings.PhotoPath + shooter.Shooter.MemberID + ".bmp"))
                        {
                            // An empty ImageData means no image. Otherwise an existing photo file
                            // named after the MemberID with a .bmp extension is used, and the
                            // stored data is not decoded.
                            shooterDataModel.Image.ImageSource = Misc.Settings.PhotoPath + shooter.Shooter.MemberID + ".bmp";
                        }
                        else
                        {
                            // Create the image from binary
                            var imgSource = Communication.ShooterManager.GetImageFromBytes(Convert.FromBase64String(shooter.Shooter.ImageData));
                            // Only when the Base64 image data decodes to an image is that image
                            // assigned and written out through SaveBitmap under the MemberID.
                            if (imgSource != null)
                            {
                                shooterDataModel.Image.ImageSource = imgSource;

                                await Communication.ShooterManager.SaveBitmap(imgSource, shooter.Shooter.MemberID);
                            }
                        }

                        // A member changed date found against the other cut-off is attached to the
                        // payload; a null result leaves ChangedDate empty.
                        var changedDate = await Database.Database.DeltaSyncRetrieveMemberChangedDateAsync(shooter.Shooter.MemberID, syncDateOthers);
                        if (changedDate != null)
                        {
                            changedDateResponse = new MemberChangedDateResponse
                            {
                                MemberID = shooter.Shooter.MemberID,
                                ChangedDate = (DateTime)changedDate,
                            };
                        }

                        ShooterRelatedData? shooterRelatedData = null;

                        if (changedDateResponse != null)
                        {
                            shooterRelatedData = new ShooterRelatedData
                            {
                                ShooterDataModel = shooterDataModel,
                                ChangedDate = changedDateResponse
                            };
                        }

                        // Reached only when no changed date was found, so every shooter still gets
                        // a ShooterRelatedData, with or without ChangedDate.
                        if (shooterRelatedData == null)
                        {
                            shooterRelatedData = new ShooterRelatedData
                            {
                                ShooterDataModel = shooterDataModel,
                                ChangedDate = null
                            };
                        }

                        App.Engine.SystemMessage($"Sending Information Data [{shooterRelatedData.ShooterDataModel.Shooter.FullName} {shooterRelatedData.ShooterDataModel.Shooter.MemberID}] ...");
                        // Each shooter is encoded once and handed to the engine as a separate QR
                        // request.
                        App.Engine.DeltaSyncRequestNewQR(EncodeDecode.Encode(shooterRelatedData));
                        App.Engine.SystemMessage($"Sent.");
                    }

                    // Attendances and member attendances travel together in one package, marked
                    // with change type Unknown.
                    InfoDataPackage packageAttendances = new(attendances, AttendanceChangeType.Unknown, memberAttendances);
                    // The logged count adds both collections; 3 attendances and 5 member
                    // attendances, for example, log 8.
                    App.Engine.SystemMessage($"Sending Information Data [Attendances collection count {attendances.Count+ memberAttendances.Count()}] ...");
                    // Unlike the shooter payloads, this package goes through Encode twice: the
                    // result of the first call is encoded again.
                    App.Engine.DeltaSyncRequestNewQR(EncodeDecode.Encode(EncodeDecode.Encode(packageAttendances)));
                    App.Engine.SystemMessage($"Sent.");

                    #endregion

                    #region DATA FOR OTHER USAGES

                    // Prepaid articles come from the settings object rather than the database, but
                    // they are packaged like the tables.
                    var prepaidArticles = Misc.Settings.Generic.GetPrepaidArticles();

                    // Each entry pairs a table name with its rows and their latest UpdateDate as
                    // text. Casting to DateTime? makes Max return null for an empty collection
                    // instead of throwing, and a null collection also gives null. Rows updated on
                    // two dates yield the later one, formatted with DateTimeFormat. Version is a
                    // number with no update dates, so it carries fixed text instead.
                    var allTables = new Dictionary<string, (object?, string)>
                    {
                        { "Caliber", (calibers, calibers?.Max(x => (DateTime?)x.UpdateDate)?.ToString(Misc.Strings.DateTimeFormat)) },
                        { "CaliberTypes", (caliberTypes, caliberTypes?.Max(x => (DateTime?)x.UpdateDate)?.ToString(Misc.Strings.DateTimeFormat)) },
                        { "AmmunitionCategories", (ammunitionCategories, ammunitionCategories?.Max(x => (DateTime?)x.UpdateDate)?.ToString(Misc.Strings.DateTimeFormat)) },
                        { "Ammunition", (ammunition, ammunition?.Max(x => (DateTime?)x.UpdateDate)?.ToString(Misc.Strings.DateTimeFormat)) },
                        { "WalletTransactionHistory", (walletHistory, walletHistory?.Max(x => (DateTime?)x.UpdateDate)?.ToString(Misc.Strings.DateTimeFormat)) },
                        { "SalesDataHistory", (salesHistory, salesHistory?.Max(x => (DateTime?)x.UpdateDate)?.ToString(Misc.Strings.DateTimeFormat)) },
                        { "AttendanceHistory", (attendanceHistory, attendanceHistory?.Max(x => (DateTime?)x.UpdateDate)?.ToString(Misc.Strings.DateTimeFormat)) },
                        { "AttendanceStatusType", (attendanceStatusTypes, attendanceStatusTypes?.Max(x => (DateTime?)x.UpdateDate)?.ToString(Misc.Strings.DateTimeFormat)) },
                        { "MemberCategories", (memberCategories, memberCategories?.Max(x => (DateTime?)x.UpdateDate)?.ToString(Misc.Strings.DateTimeFormat)) },
                        { "Target", (targets, targets?.Max(x => (DateTime?)x.UpdateDate)?.ToString(Misc.Strings.DateTimeFormat)) },
                        { "UserRoles", (userRoles, userRoles?.Max(x => (DateTime?)x.UpdateDate)?.ToString(Misc.Strings.DateTimeFormat)) },
                        { "WeaponCategory", (weaponCategories, weaponCategories?.Max(x => (DateTime?)x.UpdateDate)?.ToString(Misc.Strings.DateTimeFormat)) },
                        { "SytarexResults", (sytarexResults, sytarexResults?.Max(x => (DateTime?)x.UpdateDate)?.ToString(Misc.Strings.DateTimeFormat)) },
                        { "WeaponTypes", (weaponTypes, weaponTypes?.Max(x => (DateTime?)x.UpdateDate)?.ToString(Misc.Strings.DateTimeFormat)) },
                        { "UserTagTypes", (userTagTypes, userTagTypes?.Max(x => (DateTime?)x.UpdateDate)?.ToString(Misc.Strings.DateTimeFormat)) },
                        { "UserTags", (userTags, userTags?.Max(x => (DateTime?)x.UpdateDate)?.ToString(Misc.Strings.DateTimeFormat)) },
                        { "Weapons", (weapons, weapons?.Max(x => (DateTime?)x.UpdateDate)?.ToString(Misc.Strings.DateTimeFormat)) },
                        { "CanteenItems", (canteenItems, canteenItems?.Max(x => (DateTime?)x.UpdateDate)?.ToString(Misc.Strings.DateTimeFormat)) },
                        { "IntroduceeRegister", (introduceeRegisters, introduceeRegisters?.Max(x => (DateTime?)x.UpdateDate)?.ToString(Misc.Strings.DateTimeFormat)) },
                        { "WeaponsHandoutHistory", (weaponsHandoutHistory, weaponsHandoutHistory?.Max(x => (DateTime?)x.UpdateDate)?.ToString(Misc.Strings.DateTimeFormat)) },
                        { "SytarexTypes", (sytarexTypes, sytarexTypes?.Max(x => (DateTime?)x.UpdateDate)?.ToString(Misc.Strings.DateTimeFormat)) },
                        { "SytarexCards", (sytarexCards, sytarexCards?.Max(x => (DateTime?)x.UpdateDate)?.ToString(Misc.Strings.DateTimeFormat)) },
                        { "Settings", (settings, settings?.Max(x => (DateTime?)x.UpdateDate)?.ToString(Misc.Strings.DateTimeFormat)) },
                        { "Wallets", (wallets, wallets?.Max(x => (DateTime?)x.UpdateDate)?.ToString(Misc.Strings.DateTimeFormat)) },
                        { "UserSettings", (userSettings, userSettings?.Max(x => (DateTime?)x.UpdateDate)?.ToString(Misc.Strings.DateTimeFormat)) },
                        { "PrepaidArticles", (prepaidArticles, prepaidArticles?.Max(x => (DateTime?)x.UpdateDate)?.ToString(Misc.Strings.DateTimeFormat)) },
                        { "Version", (version, "n.v.t.") }
                    };

                    // The mesh point name fills both the connect and the requested member fields,
                    // and the client's start time is echoed back.
                    DataPackage package = new(allTables)
                    {
                        Text = $"Request for data retrieval.",
                        MemberID_Connect = meshPointName,
                        MemberID_Requested = meshPointName,
                        StartDatetime = syncStartDatetime,
                    };

                    // Encoded twice like the attendance package, then handed over as one QR
                    // request.
                    var data = EncodeDecode.Encode(EncodeDecode.Encode(package));

                    App.Engine.SystemMessage($"Sending dataQR...");

                    App.Engine.DeltaSyncRequestNewQR(data);

                    // The Response_Ok reply that follows is sent only after every payload has been
                    // handed to the engine, so the client's reply comes after all its data.
                    App.Engine.SystemMessage($"Sending data QR completed at {DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss.ffff")}");

                    #endregion

                    // send response that we are ready
                    _ResponseSocket.SendFrame(Newtonsoft.Json.JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                    {
                        RequestID = "Response_Ok"
                    })); // ready to receive again
                }
                catch (Exception exw)
                {
                    // Failures are logged at Critical level, and the loop goes on with its next
                    // delay and receive.
                    Misc.ErrorHandling.WriteException(Misc.Enums.Lvl.Critical, exw);
                }
            }
        });
    }

    #endregion
}

#endregion
