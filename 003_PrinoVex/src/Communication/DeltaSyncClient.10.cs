/*
 * Pulls every table the server reports as changed and either stores it locally or keeps it in
 * memory, then fills in weapon images that are missing on disk. DownloadData first asks the server
 * which tables changed and may drop the Member entry if the local copy is not older. It then walks
 * that list, matching each entry's Table name to one branch that sends its own request. History,
 * sytarex and user-settings rows are saved to the local database as they arrive; most other tables
 * are only held in per-table lists. IsInsideDirectory guards each file written under a name taken
 * from server data.
 */
using PrinoVex.Communication.Models;
using PrinoVex.Database;
using PrinoVex.Database.Interfaces;
using PrinoVex.Database.Models;
using PrinoVex.Helpers;
using Makaretu.Dns;
using Microsoft.Maui.Controls;
using Newtonsoft.Json.Linq;
using System.Net.Sockets;
using System.Text.Json;
using System.Xml.Linq;

namespace PrinoVex.Communication
{
    /// <summary>
    /// The members shown here hold the download side of a sync: DownloadData plus the path check it
    /// uses. DownloadData reads the port, db and porsyncprogressitem members and never assigns
    /// them.
    /// </summary>
    internal class DeltaSyncClient : SyncClient, IClient
    {
        #region Member functions
        /// <summary>
        /// Returns false only when the changed-table list is null or an exception escapes a table
        /// branch; failures caught inside a branch are logged and the method still returns true.
        /// Tables are handled one after another, each awaited before the next starts.
        /// </summary>
        private async Task<bool> DownloadData()
        {
            Console.WriteLine(">>> DownloadData: Start");

            // memberchangedresp is declared but not assigned anywhere in this method.
            List<MemberChangedDateResponse> memberchanged = null;
            MemberChangedDateResponse memberchangedresp = null;

            #region Get info from server
            // A request that fails makes task.Result throw inside the continuation, so the await
            // rethrows an AggregateException that wraps the request's own exception. This call has
            // no surrounding try, so that exception leaves DownloadData to its caller. The same
            // ContinueWith pattern is used for every request below.
            await SendCommand_GetMemberChangedDate(port).ContinueWith((task) =>
            {
                if (task.Result != null)
                    memberchanged = task.Result;
            });

            // With no change list there is nothing to match against, so the whole download stops
            // before any request for table data is made.
            if (memberchanged == null)
            {
                Console.WriteLine(">>> DownloadData: memberchanged is null.");
                return false;
            }
            #endregion

            #region Should synchronized record should be newer
            // Only the first entry named Member is checked and removed. If the reply listed Member
            // twice, the second entry would still reach the loop.
            MemberChangedDateResponse m = memberchanged.FirstOrDefault(p => p.Table == "Member");
            if (m != null)
            {
                // The request to the local database reuses the server's LastModified for Member
                // and sets islocal, so the database compares the server timestamp with its own
                // copy.
                IsNewerRecordResponse? isnewer = null;
                await db.IsNewerRecord(new MemberChangedDateResponse()
                {
                    islocal = true,
                    Table = "Member",
                    LastModified = m.LastModified
                }).ContinueWith((task) =>
                {
                    isnewer = task.Result;
                });

                // A null reply keeps the Member entry. Only an explicit IsNewer of false removes
                // it, and that also skips the public photos, profile photos, discipline icons,
                // notification images and both BrivevioPost tables, which run only inside the
                // Member branch.
                if (isnewer is not null && (bool)!isnewer.IsNewer)
                {
                    Console.WriteLine(">>> DownloadData: Cancel sync member");
                    memberchanged.Remove(m);
                }
            }
            #endregion

            #region Download data and sync              
            // Each list starts empty, so a table that the server did not report keeps an empty
            // list. A branch replaces its list with the reply, or with a new empty list when the
            // reply is null.
            var _attendanceServer = new List<Database.Models.Attendance>();
            var _caliberServer = new List<Caliber>();
            var _calibertypeServer = new List<CaliberTypes>();
            var _ammunitionCategoriesServer = new List<AmmunitionCategories>();
            var _ammunitionServer = new List<Ammunition>();
            var _wallettransactionhistoryServer = new List<WalletTransactionHistory>();
            var _salesdatahistoryServer = new List<SalesDataHistory>();
            var _attendancehistoryServer = new List<AttendanceHistory>();
            var _attendancestatustypeServer = new List<AttendanceStatusType>();
            var _membercategoriesServer = new List<MemberCategories>();
            var _targetServer = new List<Target>();
            var _userrolesServer = new List<UserRoles>();
            var _weaponcategoryServer = new List<WeaponCategory>();
            var _weapontypeServer = new List<WeaponTypes>();
            var _usertagtypeServer = new List<UserTagTypes>();
            var _usertagServer = new List<UserTags>();
            var _weaponsServer = new List<Weapons>();
            var _canteenitemsServer = new List<CanteenItems>();
            var _weaponhandouthistoryServer = new List<WeaponsHandoutHistory>();
            var _introduceeregisterServer = new List<IntroduceeRegister>();
            var _icctypesServer = new List<SytarexTypes>();
            var _icccardsServer = new List<SytarexCards>();
            var _iccresultsServer = new List<SytarexResults>();
            var _settingsServer = new List<Setting>();
            var _usersettingsServer = new List<UserSettings>();

            // Each entry is tested against every branch by exact, case-sensitive Table name. An
            // entry matching none is passed over silently, and two entries with the same name run
            // that branch twice.
            foreach (MemberChangedDateResponse member in memberchanged)
            {
                // Branches without their own try, such as Caliber, UserRoles, Settings and the
                // member and schutterjuf requests, fall through to this catch. It shows an alert
                // and returns false, so later entries and the missing-image check are skipped.
                try
                {
                    #region Member
                    // Notification images, BrivevioPost and BrivevioPostProperty are fetched only
                    // inside this branch. Their own entries in memberchanged match no branch, so
                    // they are picked up only when the Member entry survives the newer-record
                    // check above.
                    if (member.Table == "Member")
                    {
                        Console.WriteLine(">>> DownloadData: Start synchronize Member");

                        // membertemp is at least an empty list from here on, so each later null
                        // check on it passes.
                        var membertemp = new List<BrivevioMember>();

                        #region Download
                        List<BrivevioMember>? members = null;

                        // No try covers this request, so a failed member download aborts the whole
                        // method through the outer catch.
                        await SendCommand_GetMembers(port).ContinueWith((asynctask) =>
                        {
                            members = asynctask.Result;
                        });

                        // A null reply leaves membertemp as the empty list, and the steps below
                        // then find no members to work with.
                        if (members is not null)
                            membertemp = members; ;

                        Console.WriteLine(">>> DownloadData: Done synchronizing Member. Records: " + membertemp.Count);
                        #endregion

                        #region Download member profile openbare foto
                        if (membertemp != null)
                        {
                            try
                            {
                                // The public profile pictures are requested as one list,
                                // separately from the member list, so they arrive even when
                                // membertemp is empty.
                                var opb = new List<BrivevioMemberOpenbareProfielOverzicht>();
                                await SendCommand_GetMemberProfileOpenbareFoto(port).ContinueWith((task) =>
                                {
                                    opb = task.Result;
                                });

                                // The public directory is created only when at least one picture
                                // came back. The check after the loop depends on that to tell
                                // whether any public pictures were received.
                                if (opb != null && opb.Count > 0)
                                {
                                    if (!Directory.Exists(AppSettings.MemberProfilePicturePublicDir))
                                        Directory.CreateDirectory(AppSettings.MemberProfilePicturePublicDir);

                                    foreach (var o in opb)
                                    {
                                        if (o.pictureimage != null)
                                        {
                                            // Path.ChangeExtension replaces or adds the extension,
                                            // so a nummer of 123 becomes 123.png and a.b becomes
                                            // a.png. A null nummer makes Path.Combine throw, which
                                            // ends the loop through the catch below, and the
                                            // remaining pictures are not written.
                                            var img = System.IO.Path.Combine(AppSettings.MemberProfilePicturePublicDir, Path.ChangeExtension(o.nummer, "png"));
                                            // A nummer such as ../x would resolve outside the
                                            // public directory, so it is logged and skipped rather
                                            // than written.
                                            if (!IsInsideDirectory(AppSettings.MemberProfilePicturePublicDir, img))
                                            {
                                                Console.WriteLine(">>> DownloadData: Skipped public image with invalid file name: " + o.nummer);
                                                continue;
                                            }
                                            // Invalid base64 throws a FormatException, which also
                                            // ends this loop through the catch below, so later
                                            // pictures in the list are not written.
                                            byte[] imagedata = Convert.FromBase64String(o.pictureimage);
                                            // File.WriteAllBytes overwrites any existing file, so
                                            // each sync replaces a member's public picture with
                                            // the server's copy.
                                            File.WriteAllBytes(img, imagedata);

                                            Console.WriteLine(">>> DownloadData: Public image downloaded: " + img);
                                        }
                                    }
                                }
                                else Console.WriteLine($">>> DownloadData: No public pictures were found");
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine($">>> Error downloading openbare foto: {ex.Message}");
                            }
                        }
                        #endregion

                        #region Download member profile photos
                        Console.WriteLine(">>> SendCommand_GetMemberProfilePhoto: Start");

                        // Profile photos are requested one member at a time, and only for members
                        // whose photo file is not yet on disk.
                        if (membertemp != null)
                        {
                            try
                            {
                                // Check if profile picture directory exists
                                if (!Directory.Exists(AppRuntimeConfig.MemberProfilePictureMemberDir))
                                    Directory.CreateDirectory(AppRuntimeConfig.MemberProfilePictureMemberDir);

                                if (membertemp != null)
                                {
                                    foreach (BrivevioMember item in membertemp)
                                    {
                                        // The presence check uses filename plus .jpg, for example
                                        // abc.jpg for a filename of abc, while the request below
                                        // passes membernumber. A member with a null filename is
                                        // never requested.
                                        if (
                                            item != null
                                            &&
                                            item.filename != null
                                            &&
                                            !File.Exists(System.IO.Path.Combine(AppRuntimeConfig.MemberProfilePictureMemberDir, item.filename + ".jpg"))
                                        )
                                        {
                                            var file = string.Empty;
                                            // The reply is assigned to file and not read again in
                                            // this method. An exception for one member ends the
                                            // loop for all members after it.
                                            await SendCommand_GetMemberProfilePhoto(port, item.membernumber).ContinueWith(task =>
                                            {
                                                file = task.Result;
                                            });
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine($">>> Error downloading member profile photos: {ex.Message}");
                            }

                            Console.WriteLine($">>> SendCommand_GetMemberProfilePhoto: Done");
                        }
                        #endregion

                        #region Download schutter juf medic foto
                        Console.WriteLine(">>> SendCommand_GetMembersWithSchutterjufinfo: Start");

                        // This request has no own try, so its failure goes to the outer catch and
                        // ends the whole download.
                        List<BrivevioMember> sm = null;
                        await SendCommand_GetMembersWithSchutterjufinfo(port).ContinueWith(task =>
                        {
                            sm = task.Result;
                        });

                        // The second member list carries the schutterjuf and medical fields that
                        // the first list lacks. They are copied onto the first match by
                        // membernumber in membertemp. A member that is missing from membertemp
                        // still gets its image files written below.
                        if (sm != null)
                        {
                            Console.WriteLine(">>> DownloadData: Done donwloading member with schutterjufinfo. Records: " + sm.Count);

                            foreach (var item in sm)
                            {
                                if (item != null)
                                {
                                    // Get member from get all first time it should have saved the member properly
                                    var dbm = membertemp.FirstOrDefault(m => m.membernumber == item.membernumber);
                                    if (dbm != null)
                                    {
                                        dbm.schutterjufinfoexpirydate = item.schutterjufinfoexpirydate;
                                        dbm.schutterjufinfoimage = item.schutterjufinfoimage;
                                        dbm.medicalsupervisionexpirydate = item.medicalsupervisionexpirydate;
                                        dbm.medicalsupervisionimage = item.medicalsupervisionimage;
                                    }
                                }

                                // Each member has its own try, so one bad image only skips the
                                // rest of that member and the loop continues with the next one.
                                if (item != null)
                                {
                                    try
                                    {
                                        // Check if schutterijufinfo directory exists
                                        if (!Directory.Exists(AppSettings.MemberSchutterjufinfoDir))
                                            Directory.CreateDirectory(AppSettings.MemberSchutterjufinfoDir);

                                        // Save schutterjufinfo file
                                        if (item.schutterjufinfoimage != null)
                                        {
                                            // Both files are named by membernumber in the same
                                            // directory and told apart by the .sjinfo and .msinfo
                                            // extensions. Existing files are overwritten.
                                            var img = System.IO.Path.Combine(AppSettings.MemberSchutterjufinfoDir, item.membernumber + ".sjinfo");
                                            // Same guard as for public pictures. A membernumber
                                            // that resolves outside the directory is logged and
                                            // the file is not written.
                                            if (IsInsideDirectory(AppSettings.MemberSchutterjufinfoDir, img))
                                            {
                                                byte[] imagedata = Convert.FromBase64String(item.schutterjufinfoimage);
                                                File.WriteAllBytes(img, imagedata);

                                                Console.WriteLine(">>> DownloadData: Schutterjufinfo image saved: " + img);
                                            }
                                            else Console.WriteLine(">>> DownloadData: Skipped schutterjufinfo image with invalid file name: " + item.membernumber);
                                        }
                                        else Console.WriteLine($">>> DownloadData: No schutterjufinfoimage was found");

                                        // Save Medisch verklaringen
                                        if (item.medicalsupervisionimage != null)
                                        {
                                            // A missing medical image only logs a message. It does
                                            // not remove a .msinfo file left from an earlier sync.
                                            var img = System.IO.Path.Combine(AppSettings.MemberSchutterjufinfoDir, item.membernumber + ".msinfo");
                                            if (IsInsideDirectory(AppSettings.MemberSchutterjufinfoDir, img))
                                            {
                                                byte[] imagedata = Convert.FromBase64String(item.medicalsupervisionimage);
                                                File.WriteAllBytes(img, imagedata);

                                                Console.WriteLine($">>> DownloadData: Medicalsupervisionimage image saved: " + img);
                                            }
                                            else Console.WriteLine(">>> DownloadData: Skipped medicalsupervisionimage with invalid file name: " + item.membernumber);
                                        }
                                        else Console.WriteLine($">>> DownloadData: No medicalsupervisionimage was found");
                                    }
                                    catch (Exception ex)
                                    {
                                        Console.WriteLine($">>> Error downloading member profile medicalsupervisionimage and schutterjufinfoimage: {ex.Message}");
                                    }
                                }
                            }
                        }
                        else Console.WriteLine(">>> DownloadData: No records of member with schutterjufinfo were found.");

                        Console.WriteLine(">>> SendCommand_GetMembersWithSchutterjufinfo: done");

                        #endregion

                        #region Download disciplines photos            
                        // Discipline icons are fetched only when at least one member has a
                        // membershiptype, and the block skips members without one.
                        if (membertemp != null && membertemp.Any(m => m.membershiptype != null))
                        {
                            try
                            {
                                var types = new List<string>();
                                foreach (BrivevioMember mbr in membertemp)
                                {
                                    if (mbr.membershiptype != null)
                                    {
                                        // Values are split on commas without trimming. Members
                                        // with A,B and B,C give A, B, B, C, which Distinct reduces
                                        // to A, B, C. A value written as A, B would yield A and a
                                        // separate entry with a leading space, and an icon request
                                        // would be sent for each.
                                        mbr.membershiptype.Split(',').ToList().ForEach(s => ((List<string>)types).Add(s));
                                    }
                                }
                                types = types.Distinct().ToList();

                                // Check if club section directory exists
                                if (!Directory.Exists(AppSettings.ClubSectionDir))
                                    Directory.CreateDirectory(AppSettings.ClubSectionDir);

                                // One icon request per distinct type, in order. The first failing
                                // request ends the loop, and later types get no icon this sync.
                                foreach (string s in types)
                                {
                                    var file = await SendCommand_GetMembershipTypeIcons(port, s);
                                }

                                Console.WriteLine(">>> DownloadData: Done download discipline iamges");
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine($">>> Error downloading discipline photos: {ex.Message}");
                            }
                        }
                        #endregion

                        #region Download notification photos
                        try
                        {
                            // UpdateCount is raised here and in the two post regions below before
                            // their Any checks. A sync that reaches them adds 3 even when none of
                            // those tables changed.
                            AppRuntimeConfig.UpdateCount++;
                            // The notification images are only requested. The reply goes into file
                            // and is not read further in this method.
                            if (memberchanged.Any(c => c.Table == "BrivevioNotification"))
                            {
                                Console.WriteLine(">>> DownloadData: Start downloading notification images");

                                var file = string.Empty;
                                await SendCommand_GetNotificationImages(port).ContinueWith((task) =>
                                {
                                    file = task.Result;
                                });
                                Console.WriteLine(">>> DownloadData: Done downloading notification images");
                            }
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine($">>> Error downloading notification images: {ex.Message}");
                        }
                        #endregion

                        #region Download BrivevioPost
                        try
                        {
                            // The progress label for both post tables still says member, because
                            // they are downloaded as part of the Member branch.
                            PercentageAdd(porsyncprogressitem.progressbarvalue, "Downloading member...");
                            AppRuntimeConfig.UpdateCount++;
                            if (memberchanged.Any(c => c.Table == "BrivevioPost"))
                            {
                                Console.WriteLine($">>> DownloadData: Start downloading BrivevioPost");
                                // dsvpython is set to null just above the check, so the condition
                                // is always true and the request is always sent.
                                List<BrivevioPost> dsvpython = null;

                                if (dsvpython == null || dsvpython.Count() == 0)
                                {
                                    await SendCommand_GetBrivevioPost(port).ContinueWith((task) =>
                                    {
                                        dsvpython = task.Result;
                                    });
                                }

                                if (dsvpython != null)
                                {
                                    // Dates are passed through UniversalTime before saving.
                                    // datefrom and dateto may be null and are then left as they
                                    // are; lastmodified is converted on every row.
                                    foreach (var item in dsvpython)
                                    {
                                        if (item.datefrom != null)
                                            item.datefrom = item.datefrom.UniversalTime();
                                        if (item.dateto != null)
                                            item.dateto = item.dateto.UniversalTime();
                                        item.lastmodified = item.lastmodified.UniversalTime();
                                    }
                                    // The rows are saved before the two update calls run. If the
                                    // save throws, the catch skips both updates, and other tables
                                    // continue.
                                    await db.SaveBrivevioPost(dsvpython);

                                    // Sync
                                    await db.UpdateFrontBrivevioPost(port); // sqlite
                                    await db.UpdateBrivevioPost(port);      // new
                                }
                                Console.WriteLine($">>> DownloadData: Done downloading BrivevioPost");
                            }
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine($">>> Error downloading BrivevioPost: {ex.Message}");
                        }
                        #endregion

                        #region Download BrivevioPostProperty
                        try
                        {
                            PercentageAdd(porsyncprogressitem.progressbarvalue, "Downloading member...");
                            AppRuntimeConfig.UpdateCount++;
                            if (memberchanged.Any(c => c.Table == "BrivevioPostProperty"))
                            {
                                Console.WriteLine(">>> DownloadData: Start downloading BrivevioPostProperty");
                                List<BrivevioPostProperty> dsvpostproperty = null;

                                // As with BrivevioPost, the list is null at this point, so the
                                // request is always sent.
                                if (dsvpostproperty == null || dsvpostproperty.Count() == 0)
                                {
                                    await SendCommand_GetBrivevioPostProperty(port).ContinueWith((task) =>
                                    {
                                        dsvpostproperty = task.Result;
                                    });
                                }

                                if (dsvpostproperty != null)
                                {
                                    foreach (var item in dsvpostproperty)
                                    {
                                        // The loop body works on the whole list, not on item. With
                                        // three rows the save, the update and, on a first sync,
                                        // the delete each run three times. An empty list runs none
                                        // of them but still logs done.
                                        if (AppRuntimeConfig.LastDataUpdate != null)
                                        {
                                            await db.SaveBrivevioPostProperty(dsvpostproperty);
                                        }
                                        else
                                        {
                                            // With LastDataUpdate null the local table is emptied
                                            // before saving, so the server's rows fully replace
                                            // it. Otherwise the rows are saved over the existing
                                            // local data.
                                            await db.DeleteBrivevioPostProperty();
                                            await db.SaveBrivevioPostProperty(dsvpostproperty);
                                        }
                                        await db.UpdateBrivevioPostProperty(port);
                                    }
                                    Console.WriteLine(">>> DownloadData: Done downloading BrivevioPostProperty");
                                }
                                else Console.WriteLine(">>> DownloadData: No records were found for BrivevioPostProperty");
                            }
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine($">>> Error downloading BrivevioPostProperty: {ex.Message}");
                        }
                        #endregion
                    }
                    #endregion

                    #region Attendance
                    // Attendance rows are only kept in _attendanceServer. This branch saves
                    // nothing to the local database.
                    if (member.Table == "Attendance")
                    {
                        try
                        {
                            PercentageAdd(porsyncprogressitem.progressbarvalue, "Downloading attendance...");
                            AppRuntimeConfig.UpdateCount++;

                            var attendance = new List<Database.Models.Attendance>();
                            await SendCommand_GetAttendances(port).ContinueWith((task) =>
                            {
                                attendance = task.Result;
                            });

                            Console.WriteLine($">>> Successfully retrieved {attendance?.Count ?? 0} attendance records from server.");
                            // A null reply and an exception leave different results: a null reply
                            // replaces the list with an empty one, while an exception keeps the
                            // list from before.
                            _attendanceServer = attendance != null ? attendance : new List<Database.Models.Attendance>();
                        }
                        catch (Exception ex)
                        {
                            // The catch logs zero rows retrieved before the error text, so the log
                            // reads like an empty reply followed by the failure.
                            Console.WriteLine($">>> Successfully retrieved 0 attendance records from server.");
                            Console.WriteLine($">>> Error downloading attendance: {ex.Message}");
                        }
                    }
                    #endregion

                    #region Caliber
                    // This branch, like UserTags, UserTagTypes, UserRoles, IntroduceeRegister and
                    // Settings, has no own try. A failure here ends the whole download with an
                    // alert and false.
                    if (member.Table == "Caliber")
                    {
                        PercentageAdd(porsyncprogressitem.progressbarvalue, "Downloading caliber...");
                        AppRuntimeConfig.UpdateCount++;
                        Console.WriteLine($">>> DownloadData: Start downloading caliber");
                        var caliber = new List<Caliber>();

                        // Calibers, caliber types, ammunition categories and ammunition are only
                        // held in their lists. None of these four branches writes to the local
                        // database.
                        await SendCommand_GetCalibers(port).ContinueWith((task) =>
                        {
                            caliber = task.Result;
                        });

                        Console.WriteLine($">>> Successfully retrieved {caliber?.Count ?? 0} caliber records from server.");
                        _caliberServer = caliber != null ? caliber : new List<Caliber>();

                        Console.WriteLine($">>> DownloadData: Done downloading caliber");
                    }
                    #endregion

                    #region CaliberTypes
                    if (member.Table == "CaliberTypes")
                    {
                        PercentageAdd(porsyncprogressitem.progressbarvalue, "Downloading calibertypes...");
                        AppRuntimeConfig.UpdateCount++;
                        Console.WriteLine($">>> DownloadData: Start downloading calibertypes");
                        var calibertypes = new List<CaliberTypes>();

                        await SendCommand_GetCaliberTypes(port).ContinueWith((task) =>
                        {
                            calibertypes = task.Result;
                        });

                        Console.WriteLine($">>> Successfully retrieved {calibertypes?.Count ?? 0} calibertypes records from server.");
                        _calibertypeServer = calibertypes != null ? calibertypes : new List<CaliberTypes>();

                        Console.WriteLine($">>> DownloadData: Done downloading calibertypes");
                    }
                    #endregion

                    #region AmmunitionCategories
                    if (member.Table == "AmmunitionCategories")
                    {
                        PercentageAdd(porsyncprogressitem.progressbarvalue, "Downloading ammocategories...");
                        AppRuntimeConfig.UpdateCount++;
                        Console.WriteLine($">>> DownloadData: Start downloading ammocategories");
                        var ammocategories = new List<AmmunitionCategories>();

                        await SendCommand_GetAmmunitionCategories(port).ContinueWith((task) =>
                        {
                            ammocategories = task.Result;
                        });

                        Console.WriteLine($">>> Successfully retrieved {ammocategories?.Count ?? 0} ammocategories records from server.");
                        _ammunitionCategoriesServer = ammocategories != null ? ammocategories : new List<AmmunitionCategories>();

                        Console.WriteLine($">>> DownloadData: Done downloading ammocategories");
                    }
                    #endregion

                    #region Ammunition
                    if (member.Table == "Ammunition")
                    {
                        PercentageAdd(porsyncprogressitem.progressbarvalue, "Downloading ammunition...");
                        AppRuntimeConfig.UpdateCount++;
                        Console.WriteLine($">>> DownloadData: Start downloading ammunition");
                        var ammunition = new List<Ammunition>();

                        await SendCommand_GetAmmunitions(port).ContinueWith((task) =>
                        {
                            ammunition = task.Result;
                        });

                        Console.WriteLine($">>> Successfully retrieved {ammunition?.Count ?? 0} ammunition records from server.");
                        _ammunitionServer = ammunition != null ? ammunition : new List<Ammunition>();

                        Console.WriteLine($">>> DownloadData: Done downloading ammunition");
                    }
                    #endregion

                    #region WalletTransactionHistory
                    // The three history tables follow one pattern: fetch, save when non-empty,
                    // then report the ids back through a MarkForDownload call whose last argument
                    // is false.
                    if (member.Table == "WalletTransactionHistory")
                    {
                        try
                        {
                            PercentageAdd(porsyncprogressitem.progressbarvalue, "Downloading wallettransactionhistory...");
                            AppRuntimeConfig.UpdateCount++;
                            Console.WriteLine($">>> DownloadData: Start downloading wallettransactionhistory");
                            var wallettransactionhistory = new List<WalletTransactionHistory>();

                            await SendCommand_GetWalletTransactionHistory(port).ContinueWith((task) =>
                            {
                                wallettransactionhistory = task.Result;
                            });

                            // The fetched rows are saved locally first, then their ids are
                            // reported back to the server. An empty or null reply sends no
                            // request. If the save throws, the ids are not reported, so the
                            // server offers the rows again next sync.
                            if (wallettransactionhistory != null && wallettransactionhistory.Count > 0)
                            {
                                await db.SaveWalletTransactionHistory(wallettransactionhistory);
                                await SendCommand_MarkForDownloadWalletTransactionHistory(port, wallettransactionhistory.Select(c => c.id).ToList(), false);
                            }
                            Console.WriteLine($">>> Successfully retrieved {wallettransactionhistory?.Count ?? 0} wallettransactionhistory records from server.");
                            // The list is set only after the save and the marking have both
                            // finished. If either throws, _wallettransactionhistoryServer keeps
                            // its earlier value.
                            _wallettransactionhistoryServer = wallettransactionhistory != null ? wallettransactionhistory : new List<WalletTransactionHistory>();

                            Console.WriteLine($">>> DownloadData: Done downloading wallettransactionhistory");
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine($">>> Successfully retrieved 0 wallettransactionhistory records from server.");
                            Console.WriteLine($">>> Error downloading wallettransactionhistory: {ex.Message}");
                        }
                    }
                    #endregion

                    #region SalesDataHistory
                    // A failed marking call after a successful save leaves the rows saved locally
                    // but not reported, so they can be offered again and saved a second time.
                    if (member.Table == "SalesDataHistory")
                    {
                        try
                        {
                            PercentageAdd(porsyncprogressitem.progressbarvalue, "Downloading salesdatahistory...");
                            AppRuntimeConfig.UpdateCount++;
                            Console.WriteLine($">>> DownloadData: Start downloading salesdatahistory");
                            var salesdatahistory = new List<SalesDataHistory>();

                            await SendCommand_GetSalesDataHistory(port).ContinueWith((task) =>
                            {
                                salesdatahistory = task.Result;
                            });

                            if (salesdatahistory != null && salesdatahistory.Count > 0)
                            {
                                // Same order as for wallet history: the rows are saved first,
                                // then the ids are marked on the server.
                                await db.SaveSalesDataHistory(salesdatahistory);
                                await SendCommand_MarkForDownloadSalesDataHistory(port, salesdatahistory.Select(c => c.id).ToList(), false);
                            }
                            Console.WriteLine($">>> Successfully retrieved {salesdatahistory?.Count ?? 0} salesdatahistory records from server.");
                            _salesdatahistoryServer = salesdatahistory != null ? salesdatahistory : new List<SalesDataHistory>();
                            Console.WriteLine($">>> DownloadData: Done downloading salesdatahistory");
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine($">>> Successfully retrieved 0 salesdatahistory records from server.");
                            Console.WriteLine($">>> Error downloading salesdatahistory: {ex.Message}");
                        }
                    }
                    #endregion

                    #region AttendanceHistory
                    // The handling is the same as in the two history branches above it.
                    if (member.Table == "AttendanceHistory")
                    {
                        try
                        {
                            PercentageAdd(porsyncprogressitem.progressbarvalue, "Downloading attendancehistory...");
                            AppRuntimeConfig.UpdateCount++;
                            Console.WriteLine($">>> DownloadData: Start downloading attendancehistory");
                            var attendancehistory = new List<AttendanceHistory>();

                            await SendCommand_GetAttendanceHistory(port).ContinueWith((task) =>
                            {
                                attendancehistory = task.Result;
                            });

                            if (attendancehistory != null && attendancehistory.Count > 0)
                            {
                                // Same save and marking steps as the other history tables. Only
                                // non-empty replies are reported.
                                await db.SaveAttendanceHistory(attendancehistory);
                                await SendCommand_MarkForDownloadAttendanceHistory(port, attendancehistory.Select(c => c.id).ToList(), false);
                            }
                            Console.WriteLine($">>> Successfully retrieved {attendancehistory?.Count ?? 0} attendancehistory records from server.");
                            _attendancehistoryServer = attendancehistory != null ? attendancehistory : new List<AttendanceHistory>();
                            Console.WriteLine($">>> DownloadData: Done downloading attendancehistory");
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine($">>> Successfully retrieved 0 attendancehistory records from server.");
                            Console.WriteLine($">>> Error downloading attendancehistory: {ex.Message}");
                        }
                    }
                    #endregion

                    #region AttendanceStatusType
                    // Status types, member categories, targets, weapon categories and weapon types
                    // are only kept in their lists, and each branch has its own try.
                    if (member.Table == "AttendanceStatusType")
                    {
                        try
                        {
                            PercentageAdd(porsyncprogressitem.progressbarvalue, "Downloading attendancestatustype...");
                            AppRuntimeConfig.UpdateCount++;
                            Console.WriteLine($">>> DownloadData: Start downloading attendancestatustype");
                            var attendancestatustype = new List<AttendanceStatusType>();

                            await SendCommand_GetAttendanceStatusType(port).ContinueWith((task) =>
                            {
                                attendancestatustype = task.Result;
                            });

                            Console.WriteLine($">>> Successfully retrieved {attendancestatustype?.Count ?? 0} attendancestatustype records from server.");
                            _attendancestatustypeServer = attendancestatustype != null ? attendancestatustype : new List<AttendanceStatusType>();
                            Console.WriteLine($">>> DownloadData: Done downloading attendancestatustype");
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine($">>> Successfully retrieved 0 attendancestatustype records from server.");
                            Console.WriteLine($">>> Error downloading attendancestatustype: {ex.Message}");
                        }
                    }
                    #endregion

                    #region MemberCategories
                    if (member.Table == "MemberCategories")
                    {
                        try
                        {
                            PercentageAdd(porsyncprogressitem.progressbarvalue, "Downloading membercategories...");
                            AppRuntimeConfig.UpdateCount++;
                            Console.WriteLine($">>> DownloadData: Start downloading membercategories");
                            var membercategories = new List<MemberCategories>();

                            await SendCommand_GetMemberCategories(port).ContinueWith((task) =>
                            {
                                membercategories = task.Result;
                            });

                            Console.WriteLine($">>> Successfully retrieved {membercategories?.Count ?? 0} membercategories records from server.");
                            _membercategoriesServer = membercategories != null ? membercategories : new List<MemberCategories>();
                            Console.WriteLine($">>> DownloadData: Done downloading membercategories");
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine($">>> Successfully retrieved 0 membercategories records from server.");
                            Console.WriteLine($">>> Error downloading membercategories: {ex.Message}");
                        }
                    }
                    #endregion

                    #region Target
                    // Unlike the neighbouring branches, Target does not log a done message after
                    // it succeeds.
                    if (member.Table == "Target")
                    {
                        try
                        {
                            PercentageAdd(porsyncprogressitem.progressbarvalue, "Downloading target...");
                            AppRuntimeConfig.UpdateCount++;
                            Console.WriteLine($">>> DownloadData: Start downloading target");
                            var target = new List<Target>();
                            await SendCommand_GetTargets(port).ContinueWith((task) =>
                            {
                                target = task.Result;
                            });
                            Console.WriteLine($">>> Successfully retrieved {target?.Count ?? 0} target records from server.");
                            _targetServer = target != null ? target : new List<Target>();
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine($">>> Successfully retrieved 0 target records from server.");
                            Console.WriteLine($">>> Error downloading target: {ex.Message}");
                        }
                    }
                    #endregion

                    #region Weapon                
                    // This branch does not raise UpdateCount, unlike the other table branches.
                    if (member.Table == "Weapons")
                    {
                        try
                        {
                            PercentageAdd(porsyncprogressitem.progressbarvalue, "Downloading weapon...");
                            Console.WriteLine(">>> DownloadData: Start downloading weapon");

                            // Download weapon records from server
                            DateTime minlastmodified = AppRuntimeConfig.LastDataInit ?? default;
                            // minlastmodified is computed and logged but not passed to the request
                            // below.
                            minlastmodified = minlastmodified.UniversalTime();

                            var weapons = new List<Weapons>();
                            // Only the call with arguments 1 and 5000 is made, which the logs call
                            // page 1. No further pages are requested here.
                            await SendCommand_GetAllWeapon(port, 1, 5000).ContinueWith((task) =>
                            {
                                // Process Page 1
                                var msg = task.Result;
                                // Concat with a null reply throws inside the continuation, which
                                // reaches the catch below and leaves _weaponsServer unchanged.
                                weapons = weapons.Concat(msg).ToList();
                            });

                            // minweaponsid is one more than the local maximum id and is only
                            // logged. It does not filter the weapons received.
                            int minweaponsid = await db.GetMasterMaxWeaponsId() + 1;
                            Console.WriteLine(">>> DownloadData: Min weaponsID " + minweaponsid);
                            Console.WriteLine(">>> DownloadData: Min modified " + minlastmodified);

                            Console.WriteLine($">>> Successfully retrieved {weapons?.Count ?? 0} page 1 weapon records from server.");
                            // The weapons are not saved to the local database here. The
                            // missing-image check after the loop reads image ids from the
                            // database, not from this list.
                            _weaponsServer = weapons;
                            Console.WriteLine($">>> DownloadData: Done downloading page 1 weapon");
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine($">>> Successfully retrieved 0 page 1 weapon records from server.");
                            Console.WriteLine($">>> Error downloading page 1 weapon: {ex.Message}");
                        }
                    }
                    #endregion

                    #region Weapons category                
                    if (member.Table == "WeaponCategory")
                    {
                        try
                        {
                            PercentageAdd(porsyncprogressitem.progressbarvalue, "Downloading weaponcategory...");
                            AppRuntimeConfig.UpdateCount++;
                            Console.WriteLine($">>> DownloadData: Start downloading weaponcategory");
                            var weaponcategory = new List<WeaponCategory>();

                            await SendCommand_GetWeaponCategory(port).ContinueWith((task) =>
                            {
                                weaponcategory = task.Result;
                            });

                            Console.WriteLine($">>> Successfully retrieved {weaponcategory?.Count ?? 0} weaponcategory records from server.");
                            _weaponcategoryServer = weaponcategory != null ? weaponcategory : new List<WeaponCategory>();
                            Console.WriteLine($">>> DownloadData: Done downloading weaponcategory");
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine($">>> Successfully retrieved 0 weaponcategory records from server.");
                            Console.WriteLine($">>> Error downloading weaponcategory: {ex.Message}");
                        }
                    }
                    #endregion

                    #region Weapon type              
                    if (member.Table == "WeaponTypes")
                    {
                        try
                        {
                            PercentageAdd(porsyncprogressitem.progressbarvalue, "Downloading weapontype...");
                            AppRuntimeConfig.UpdateCount++;
                            Console.WriteLine($">>> DownloadData: Start downloading weapontype");
                            var weapontypes = new List<WeaponTypes>();

                            await SendCommand_GetWeaponTypes(port).ContinueWith((task) =>
                            {
                                weapontypes = task.Result;
                            });

                            Console.WriteLine($">>> Successfully retrieved {weapontypes?.Count ?? 0} weapontypes records from server.");

                            _weapontypeServer = weapontypes != null ? weapontypes : new List<WeaponTypes>();
                            Console.WriteLine($">>> DownloadData: Done downloading weapontype");
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine($">>> Successfully retrieved 0 weapontypes records from server.");
                            Console.WriteLine($">>> Error downloading weapontype: {ex.Message}");
                        }
                    }
                    #endregion

                    #region Canteen items
                    if (member.Table == "CanteenItems")
                    {
                        try
                        {
                            PercentageAdd(porsyncprogressitem.progressbarvalue, "Downloading canteenitems...");
                            AppRuntimeConfig.UpdateCount++;
                            Console.WriteLine($">>> DownloadData: Start downloading canteenitems");
                            var canteenitems = new List<CanteenItems>();

                            await SendCommand_GetCanteenItems(port).ContinueWith((task) =>
                            {
                                canteenitems = task.Result;
                            });

                            Console.WriteLine($">>> Successfully retrieved {canteenitems?.Count ?? 0} canteenitems records from server.");
                            _canteenitemsServer = canteenitems != null ? canteenitems : new List<CanteenItems>();

                            Console.WriteLine($">>> DownloadData: Done downloading canteenitems");
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine($">>> Successfully retrieved 0 canteenitems records from server.");
                            Console.WriteLine($">>> Error downloading canteenitems: {ex.Message}");
                        }
                    }
                    #endregion

                    #region Users tags
                    if (member.Table == "UserTags")
                    {
                        PercentageAdd(porsyncprogressitem.progressbarvalue, "Downloading usertags...");
                        AppRuntimeConfig.UpdateCount++;
                        Console.WriteLine($">>> DownloadData: Start downloading usertags");
                        var usertags = new List<UserTags>();
                        await SendCommand_GetUserTags(port).ContinueWith((task) =>
                        {
                            usertags = task.Result;
                        });

                        Console.WriteLine($">>> Successfully retrieved {usertags?.Count ?? 0} usertags records from server.");
                        _usertagServer = usertags != null ? usertags : new List<UserTags>();

                        Console.WriteLine($">>> DownloadData: DownloadData: Done downloading usertags");
                    }
                    #endregion

                    #region Users tag types
                    if (member.Table == "UserTagTypes")
                    {
                        PercentageAdd(porsyncprogressitem.progressbarvalue, "Downloading usertagtypes...");

                        AppRuntimeConfig.UpdateCount++;
                        Console.WriteLine($">>> DownloadData: Start downloading usertagtypes");
                        var usertagtypes = new List<UserTagTypes>();

                        await SendCommand_GetUserTagTypes(port).ContinueWith((task) =>
                        {
                            usertagtypes = task.Result;
                        });

                        Console.WriteLine($">>> Successfully retrieved {usertagtypes?.Count ?? 0} usertagtypes records from server.");
                        _usertagtypeServer = usertagtypes != null ? usertagtypes : new List<UserTagTypes>();

                        Console.WriteLine($">>> DownloadData: Done downloading usertagtypes");
                    }
                    #endregion

                    #region User roles
                    if (member.Table == "UserRoles")
                    {
                        PercentageAdd(porsyncprogressitem.progressbarvalue, "Downloading userroles...");
                        AppRuntimeConfig.UpdateCount++;
                        Console.WriteLine($">>> DownloadData: Start downloading userroles");
                        var userroles = new List<UserRoles>();

                        await SendCommand_GetUserRoles(port).ContinueWith((task) =>
                        {
                            userroles = task.Result;
                        });

                        Console.WriteLine($">>> Successfully retrieved {userroles?.Count ?? 0} userroles records from server.");
                        _userrolesServer = userroles != null ? userroles : new List<UserRoles>();
                        Console.WriteLine($">>> DownloadData: Done downloading userroles");
                    }
                    #endregion

                    #region Weapons handout history
                    // The Table name here is BrivevioWeaponsHandoutHistory, while the list type
                    // and the request use the shorter name.
                    if (member.Table == "BrivevioWeaponsHandoutHistory")
                    {
                        try
                        {
                            PercentageAdd(porsyncprogressitem.progressbarvalue, "Downloading weaponshandouthistory...");
                            AppRuntimeConfig.UpdateCount++;
                            Console.WriteLine($">>> DownloadData: Start downloading weaponshandouthistory");
                            var weaponshandouthistory = new List<WeaponsHandoutHistory>();
                            // The local maximum modified date is read, raised to a fixed floor
                            // when it is below the threshold on the next line, converted and
                            // logged. The request below takes no date, so the value only appears
                            // in the log.
                            var minmodified = await db.GetMasterMaxWeaponshandouthistoryModified();
                            if (minmodified < new DateTime(1, 1, 2))
                                minmodified = new DateTime(1, 1, 3);
                            minmodified = minmodified.UniversalTime();
                            Console.WriteLine($">>> DownloadData: weaponshandouthistory lastmodified: {minmodified}");

                            await SendCommand_GetWeaponsHandoutHistory(port).ContinueWith((task) =>
                            {
                                weaponshandouthistory = task.Result;
                            });

                            // Handout history is saved only when non-empty. Unlike the history
                            // tables above, no ids are reported back to the server.
                            if (weaponshandouthistory != null && weaponshandouthistory.Count > 0)
                            {
                                Console.WriteLine($">>> DownloadData: Try savedsvweaponshandouthistory");
                                await db.SaveWeaponsHandoutHistory(weaponshandouthistory);
                            }

                            Console.WriteLine($">>> Successfully retrieved {weaponshandouthistory?.Count ?? 0} weaponshandouthistory records from server.");
                            _weaponhandouthistoryServer = weaponshandouthistory != null ? weaponshandouthistory : new List<WeaponsHandoutHistory>();

                            Console.WriteLine($">>> DownloadData: Done downloading weaponshandouthistory");
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine($">>> Successfully retrieved 0 weaponshandouthistory records from server.");
                            Console.WriteLine($">>> Error downloading weaponshandouthistory: {ex.Message}");
                        }
                    }
                    #endregion

                    #region Introducee register
                    // Introducee register rows are only kept in memory, and a failure here ends
                    // the whole download through the outer catch.
                    if (member.Table == "IntroduceeRegister")
                    {
                        PercentageAdd(porsyncprogressitem.progressbarvalue, "Downloading introduceeregister...");
                        AppRuntimeConfig.UpdateCount++;
                        Console.WriteLine($">>> DownloadData: Start downloading introduceeregister");
                        var introduceeregister = new List<IntroduceeRegister>();

                        await SendCommand_GetIntroduceeRegister(port).ContinueWith((task) =>
                        {
                            introduceeregister = task.Result;
                        });

                        Console.WriteLine($">>> Successfully retrieved {introduceeregister?.Count ?? 0} introduceeregister records from server.");
                        _introduceeregisterServer = introduceeregister != null ? introduceeregister : new List<IntroduceeRegister>();

                        Console.WriteLine($">>> DownloadData: Done downloading introduceeregister");
                    }
                    #endregion

                    #region SytarexTypes
                    if (member.Table == "BrivevioIcctypes")
                    {
                        try
                        {
                            PercentageAdd(porsyncprogressitem.progressbarvalue, "Downloading icctypes...");
                            AppRuntimeConfig.UpdateCount++;
                            Console.WriteLine($">>> DownloadData: Start downloading iccicctypestypes");
                            var icctypes = new List<SytarexTypes>();

                            await SendCommand_GetSytarexTypes(port).ContinueWith((task) =>
                            {
                                icctypes = task.Result;
                            });

                            // The sytarex types, cards and results are saved whenever the reply is
                            // not null. An empty list is also passed to the save, whose effect on
                            // existing rows depends on the database layer.
                            if (icctypes != null)
                            {
                                Console.WriteLine($">>> DownloadData: Save BrivevioIcctype");

                                await db.SaveSytarexTypes(icctypes);
                            }

                            Console.WriteLine($">>> Successfully retrieved {icctypes?.Count ?? 0} BrivevioIcctypes records from server.");
                            _icctypesServer = icctypes != null ? icctypes : new List<SytarexTypes>();

                            Console.WriteLine($">>> DownloadData: Done downloading BrivevioIcctypes");
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine($">>> Successfully retrieved 0 icctypes records from server.");
                            Console.WriteLine($">>> Error downloading icctypes: {ex.Message}");
                        }
                    }
                    #endregion

                    #region BrivevioSytarexCards
                    if (member.Table == "BrivevioSytarexCards")
                    {
                        try
                        {
                            PercentageAdd(porsyncprogressitem.progressbarvalue, "Downloading iccicccards...");
                            AppRuntimeConfig.UpdateCount++;
                            Console.WriteLine($">>> DownloadData: Start downloading iccicccards");
                            var icccards = new List<SytarexCards>();

                            await SendCommand_GetSytarexCards(port).ContinueWith((task) =>
                            {
                                icccards = task.Result;
                            });

                            // Same handling as the sytarex types: save on any non-null reply, then
                            // keep the list.
                            if (icccards != null)
                            {
                                Console.WriteLine($">>> DownloadData: Save icccards");

                                await db.SaveSytarexCards(icccards);
                            }

                            Console.WriteLine($">>> Successfully retrieved {icccards?.Count ?? 0} icccards records from server.");
                            _icccardsServer = icccards != null ? icccards : new List<SytarexCards>();

                            Console.WriteLine($">>> DownloadData: Done downloading iccicccards");
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine($">>> Successfully retrieved 0 icccards records from server.");
                            Console.WriteLine($">>> Error downloading icccards: {ex.Message}");
                        }
                    }
                    #endregion

                    #region SytarexResults
                    // The Table name here is SytarexResults without the Brivevio prefix that the
                    // types and cards entries use, so each branch matches only its own spelling.
                    if (member.Table == "SytarexResults")
                    {
                        try
                        {
                            PercentageAdd(porsyncprogressitem.progressbarvalue, "Downloading iccresults...");
                            AppRuntimeConfig.UpdateCount++;
                            Console.WriteLine($">>> DownloadData: Start downloading iccresults");
                            var iccresults = new List<SytarexResults>();

                            await SendCommand_GetSytarexResults(port).ContinueWith((task) =>
                            {
                                iccresults = task.Result;
                            });

                            if (iccresults != null)
                            {
                                // This log text names the sytarex type table although iccresults are
                                // being saved.
                                Console.WriteLine($">>> DownloadData: Save BrivevioIcctype");
                                await db.SaveSytarexResults(iccresults);
                            }

                            Console.WriteLine($">>> Successfully retrieved {iccresults?.Count ?? 0} iccresults records from server.");
                            _iccresultsServer = iccresults != null ? iccresults : new List<SytarexResults>();

                            Console.WriteLine($">>> DownloadData: Done downloading iccresults");
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine($">>> Successfully retrieved 0 iccresults records from server.");
                            Console.WriteLine($">>> Error downloading iccresults: {ex.Message}");
                        }
                    }
                    #endregion

                    #region Settings
                    // Settings are only kept in _settingsServer, and this branch has no own try.
                    if (member.Table == "Settings")
                    {
                        PercentageAdd(porsyncprogressitem.progressbarvalue, "Downloading settings...");
                        AppRuntimeConfig.UpdateCount++;
                        Console.WriteLine($">>> DownloadData: Start downloading Settings");
                        var settings = new List<Setting>();
                        await SendCommand_GetSetting(port).ContinueWith((task) =>
                        {
                            settings = task.Result;
                        });
                        Console.WriteLine($">>> Successfully retrieved {settings?.Count ?? 0} Settings records from server.");

                        _settingsServer = settings != null ? settings : new List<Setting>();

                        Console.WriteLine($">>> DownloadData: Done downloading Settings");
                    }
                    #endregion

                    #region Usersettings
                    // The Table name is UserSettings, but the request is
                    // SendCommand_GetUserCanteenSetting.
                    if (member.Table == "UserSettings")
                    {
                        try
                        {
                            PercentageAdd(porsyncprogressitem.progressbarvalue, "Downloading usersettings...");
                            AppRuntimeConfig.UpdateCount++;
                            Console.WriteLine($">>> DownloadData: Start downloading usersettings");
                            var usersettings = new List<UserSettings>();

                            await SendCommand_GetUserCanteenSetting(port).ContinueWith((task) =>
                            {
                                usersettings = task.Result;
                            });
                            // Non-null replies are saved, including an empty list, before the list
                            // is kept.
                            if (usersettings != null)
                            {
                                Console.WriteLine($">>> DownloadData: User settings save");
                                await db.SaveUserSettings(usersettings);
                            }

                            Console.WriteLine($">>> Successfully retrieved {usersettings?.Count ?? 0} usersettings records from server.");
                            _usersettingsServer = usersettings != null ? usersettings : new List<UserSettings>();

                            Console.WriteLine($">>> DownloadData: Done downloading usersettings");
                        }
                        catch (Exception ex)
                        {
                            // Unlike the other catches, this one does not log a zero-record line
                            // before the error.
                            Console.WriteLine($">>> Error downloading usersettings: {ex.Message}");
                        }
                    }
                    #endregion
                }
                catch (Exception ex)
                {
                    // The alert is shown on Shell.Current and awaited, so the method does not
                    // return false until the alert has been dealt with.
                    await Shell.Current.DisplayAlertAsync(
                        AppResources.Translate(Enums.Translations.text.mldik),
                        $"{ex.Message}\n{AppResources.Translate(Enums.Translations.text.mldil)}",
                        AppResources.Translate(Enums.Translations.text.mls));
                    // Returning here skips the remaining changed tables, the missing-image check
                    // and the member overview refresh. Rows saved by earlier branches stay saved.
                    return false;
                }
            }
            #endregion

            // From here on the work does not depend on which tables changed; it compares local
            // image files with the database on every successful run.
            Console.WriteLine("DataTransfer.Downloading: Done processing items");

            #region Check for missing images
            try
            {
                // Local ids are the .jpg names without extension, so 12.jpg gives 12. A missing
                // ImageDir makes GetFiles throw, and the catch below skips the whole image check.
                List<string> ids = new DirectoryInfo(AppSettings.ImageDir).GetFiles("*.jpg").Select(c => Path.GetFileNameWithoutExtension(c.Name)).ToList();
                // The database ids are compared exactly as strings. An id stored as 012 does not
                // match a file named 12.jpg.
                List<string> apiids = await db.GetAllImageIdApi(); // from master_weapons

                // Compare both lists
                var d = apiids.Where(n => !ids.Contains(n)).Distinct<string>();

                // d is never null, so this block always runs. With files 10.jpg and 11.jpg and ids
                // 10, 12, 12, d holds only 12, and one image request is made.
                if (d != null)
                {
                    Console.WriteLine("DataTransfer.Downloading: Missing weapon images");
                    PercentageAdd(porsyncprogressitem.progressbarvalue, "Downloading images...");
                    // Images are requested one at a time. A failure ends the loop, and
                    // UpdateFrontWeaponsImages is then skipped for this run.
                    foreach (string api in d)
                    {
                        var img = string.Empty;

                        await SendCommand_GetWeaponImage(port, api).ContinueWith((task) =>
                        {
                            img = task.Result;
                        });
                    }

                    // This runs after every request in the loop, including when d is empty.
                    await db.UpdateFrontWeaponsImages();
                }
            }
            catch (Exception ex)
            {
                // The caught exception is not logged, so the console shows only this fixed
                // message.
                Console.WriteLine(">>> DownloadData: Something went wrong compare weapon image filenames with local weapon images.");
            }
            #endregion

            #region Download and save member profile picture  
            // The public directory is created in the Member branch only when pictures arrived.
            // This block runs when Member was skipped, no public pictures came back, or their
            // download failed before the directory was made.
            if (!Directory.Exists(AppSettings.MemberProfilePicturePublicDir))
            {
                Console.WriteLine(">>> DownloadData: Missing all public picture images");

                void sync()
                {
                    Console.WriteLine(">>> DownloadData:LoadMemberOverview");
                    // The member overview store is taken from DependencyService and refreshed in
                    // place, so the overview reloads even though no public pictures were written.
                    DependencyService.Get<IDsvmemberoverviewitemDataStore>().Refresh();
                }

                sync();
            }
            #endregion

            Console.WriteLine(">>> DownloadData: Done processing");
            // True means the change list was processed without an escaping exception. It does not
            // mean every table downloaded, because branch failures are only logged.
            return true;
        }

        /// <summary>
        /// Returns true only when path, made absolute, begins with baseDir plus a trailing
        /// separator. A null or empty baseDir stands for the current directory.
        /// </summary>
        private static bool IsInsideDirectory(string baseDir, string path)
        {
            // Path.GetFullPath resolves .. segments, so dir/../x.png is compared as the parent's
            // x.png and is rejected.
            var root = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir);
            // The trailing separator keeps a sibling from passing. With root /data/img, the path
            // /data/imgx/a.png would otherwise match by prefix.
            if (!root.EndsWith(Path.DirectorySeparatorChar))
                root += Path.DirectorySeparatorChar;
            // Ordinal comparison matches characters exactly and case-sensitively. A path equal to
            // the root itself, with no file name, returns false because it lacks the added
            // separator.
            return Path.GetFullPath(path).StartsWith(root, StringComparison.Ordinal);
        }
        #endregion
    }
}
