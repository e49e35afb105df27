/*
 * Handles a sync message from the master. On a payment-processor instance whose HasReceived is not
 * true, it first queues birthday reminders for members whose birthday is today or seven days away,
 * then sets the HAS_RECEIVED preference. Next it builds a list of changed records from
 * ChangedData, adds a newer-record check against URL_ADDR and passes the list to MergeObjects. For
 * each entry it fetches the record with UnpackObject and hands the first usable one to
 * Communicate, typed by its command character. The Weapons case also passes a callback that can
 * save and send a weapon handout record.
 */
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using PrinoVex.Responses;

namespace PrinoVex.Communication;

internal partial class DeltaSyncClient : SyncClient, IClient
{
    /// <summary>
    /// Returns ACK when it is cancelled, when the list is empty or when every entry is skipped.
    /// Otherwise it returns whatever Communicate returns for the first entry that gets past the
    /// UID, version and fetch checks, or ERR for an unknown command.
    /// </summary>
    public async Task<Response> SyncServerModels(string receivedJson, CancellationToken token)
    {
        Message($"{DateTime.Now:dd-MM-yyyy HH:mm:ss}: Sync astream..");
        Message($"Sync received from MASTER {receivedJson}");

        // The birthday pass runs only on the payment processor and only while HasReceived is not
        // true.
        if (App.Engine.IsPaymentProcessor && HasReceived != true)
        {
            List<Target> targets = await App.Database.GetTargetsAsync();
            foreach (var target in targets)
            {
                // Members without a birth date get no reminder.
                if (target.BirthDay == null)
                    continue;

                DateTime birthday = target.BirthDay.Value;
                // Moves the birthday into the current year, clamping the day to that month's
                // length. A 29 February birthday in a non-leap year becomes day 28, so the
                // DateTime constructor does not throw.
                int birthdayDay = Math.Min(birthday.Day, DateTime.DaysInMonth(DateTime.Now.Year, birthday.Month));
                birthday = new DateTime(DateTime.Now.Year, birthday.Month, birthdayDay); // Get the birthday for this month.
                // The rebuilt birthday has no time part, so it is compared with date-only values.
                // A reminder is sent on the birthday itself and again exactly one week before it.
                if (DateTime.Now.Date == birthday || DateTime.Now.AddDays(7).Date == birthday)
                {
                    // Holds the birthday shown in the message text. reminderDate starts from the
                    // same day and may be moved below.
                    var dateTime = new DateTime(
                        DateTime.Now.Year, 
                        birthday.Month, 
                        birthday.Day);
                
                    // For example, with a birthday in April (30 days), register number 15 moves
                    // the reminder to 15 April. Number 31 or 0 leaves it on the birthday.
                    var reminderDate = new DateTime(
                        DateTime.Now.Year, 
                        dateTime.Month, 
                        dateTime.Day);
                
                    // The reminder keeps the birthday month, but its day is replaced by the
                    // member's register number when that number is a valid day of that month.
                    if (target.RegisterNo >= 1 && target.RegisterNo <= DateTime.DaysInMonth(DateTime.Now.Year, reminderDate.Month))
                    reminderDate = new DateTime(
                        DateTime.Now.Year, 
                        reminderDate.Month, 
                        target.RegisterNo); // Reminder is set to open on the members register number.

                    // The message names the member only by register number and the real birthday,
                    // not the reminder date.
                    string mail = $"Lid met Schutternummer: {target.RegisterNo} is jarig op {dateTime.ToString("dd-MM-yyyy")}";

                    // Alleen op het hoofd systeem dit registreren.
                    var succeeded = await FireBaseHelper.TryUpdateNotification(target.Firstname, target.Lastname, mail,
                        "Automatisch", reminderDate, target.RegisterNo.ToString()); //Alleen registernummer

                    // A failed notification only skips the log line. The loop continues with the
                    // next member.
                    if (!succeeded)
                        continue;

                    // Logged only after the reminder service accepted the notification.
                    Message($"{DateTime.Now:dd-MM-yyyy HH:mm:ss}: We hebben medele([{mail}]) gestuurd naar de herinnerings service.");
                }
            }

            // Set after the loop whether or not each notification succeeded, so a failed reminder
            // is not retried here.
            Preferences.Set("HAS_RECEIVED", true);
        }

        //Do a little caching before reading from the database.
        var memberChangedDates = await ChangedData<MemberChangedDateResponse>(receivedJson, token);

        //Check if the JSON-list is empty. Otherwise wait for the response.
        if (memberChangedDates.Count == 0)
        {
            // With no changed dates received, the newer-record check is the only possible entry.
            // It is added before MergeObjects runs, so it is merged too.
            var th = await ChangedData<IsNewerRecordResponse>(URL_ADDR.ToString());
            if (th.IsNewer)
                memberChangedDates.Add(th);

            // Called even when the check found nothing newer, with an empty list.
            MergeObjects(memberChangedDates);
        }
        else
        {
            // Here the received entries are merged first. A newer record found afterwards is added
            // to the list but not passed to MergeObjects.
            MergeObjects(memberChangedDates);

            var units = await ChangedData<IsNewerRecordResponse>(URL_ADDR.ToString());
            if (units.IsNewer)
                memberChangedDates.Add(units);
        }

        string uid;
        int userId;
        // Only a holder for the current entry's command. The switch reads cached.Command directly.
        char command = char.MinValue;
        List<MemberChangedDateResponse> retval = new List<MemberChangedDateResponse>();
        // Entries are handled in list order, but each switch case returns. So at most one entry is
        // dispatched per call, and later entries wait for another sync.
        if (memberChangedDates != null && memberChangedDates.Count != 0)
        {
            //Loop om alle objecten te doorlopen.
            foreach (var cached in memberChangedDates)
            {
                // Counted before the cancellation check, so an entry reached after cancellation is
                // still counted.
                itterations++;
                // Cancellation is checked once per entry, before its fetch, and ends the method
                // with a non-success ACK.
                if (token.IsCancellationRequested)
                    return new Response((int)Commands.ACK, "Stopped sync commands.", false);

                // Entries without a UID, or with local record version 0, are passed over without a
                // fetch.
                if (string.IsNullOrEmpty(cached.UID) || cached.LocalRecordVersion == 0)
                    continue;

                uid = cached.UID;
                userId = cached.Id;
                command = cached.Command;

                //Ophalen object van server, dit hebben we om aftekenen te weten welke local versie we aanpassen, en welke versie van de server hebben we aangepast.
                var json = await UnpackObject(token, new
                {
                    uid = uid,
                    cmd = cached.Command
                });

                // If the server returns nothing for this UID and command, the next entry is tried
                // instead.
                if (json == null)
                {
                    //Niet gevonden!?
                    continue;
                }

                retval.Add(new MemberChangedDateResponse
                {
                    Action = ResponseType.NEED_REFRESH, //Moet eerst altijd teruggekeerd worden naar onze database.
                    Name = "N/A",
                    Command = cached.Command,
                    Date = DateTime.Now,
                    UID = uid,
                    Id = cached.Id,
                    State = ResponseState.AWAIT
                });

                // The command character picks the model type for Communicate. The text argument is
                // the Dutch label for that record kind.
                switch (cached.Command)
                {
                    // UserInfo and Target both sync as Target records.
                    case (char)(Endpoints.UserInfo):
                    case (char)(Endpoints.Target):
                        return await Communicate<Target>(token, json, "Lid");
                    case (char)(Endpoints.Attendance):
                        return await Communicate<Attendance>(token, json, "Aanwezigheid");
                    case (char)(Endpoints.Caliber):
                        return await Communicate<Caliber>(token, json, "Kaliber");
                    case (char)(Endpoints.CaliberTypes):
                        return await Communicate<CaliberTypes>(token, json, "Kaliber type");
                    case (char)Endpoints.AmmunitionCategories:
                        return await Communicate<AmmunitionCategories>(token, json, "Patroon categorie");
                    case (char)Endpoints.Ammunition:
                        return await Communicate<Ammunition>(token, json, "Patroon");
                    // This case and the two other history cases ignore json. They fetch the record
                    // again, with the key spelled UID instead of uid.
                    case (char)(Endpoints.WalletHistory):
                        return await Communicate<WalletTransactionHistory>(
                            token, await UnpackObject(token, new
                            {
                                UID = uid,
                                cmd = cached.Command
                            }), "Wallet tegoed Lid");
                    case (char)(Endpoints.SalesHistory):
                        return await Communicate<SalesDataHistory>(
                            token, await UnpackObject(token, new
                            {
                                UID = uid,
                                cmd = cached.Command
                            }), "Verkoopgeschiedenis");
                    case (char)(Endpoints.AttendanceHistory):
                        return await Communicate<AttendanceHistory>(token, json, "Aanwezigheidsgeschiedenis");
                    case (char)(Endpoints.AttendanceStatusType):
                        return await Communicate<AttendanceStatusType>(token, json, "Aanwezigheid");
                    case (char)(Endpoints.MemberCategories):
                        return await Communicate<MemberCategories>(token, json, "Lidcategorie");
                    case (char)(Endpoints.UserTag):
                        return await Communicate<UserRoles>(token, json, "Gebruikersrol");
                    case (char)(Endpoints.WeaponCategory):
                        return await Communicate<WeaponCategory>(token, json, "Doel");
                    case (char)(Endpoints.WeaponType):
                        return await Communicate<WeaponTypes>(token, json, "Schietlijn type");
                    case (char)Endpoints.TagTypes:
                        return await Communicate<UserTagTypes>(token, json, "Gebruikerstag type");
                    case (char)(Endpoints.RfidTags):
                        return await Communicate<UserTags>(token, json, "Gebruikerstag");
                    // The callback gets Communicate's output as a string and may record a weapon
                    // handout from it.
                    case (char)(Endpoints.Weapons):
                        return await Communicate<Weapons>(token, json, "Schietlijn", async (output) =>
                        {
                            int? wepId = null;
                            try
                            {
                                // Any parse failure, including null, non-numeric or overflowing
                                // text, leaves wepId null, and the callback returns without
                                // saving.
                                wepId = int.Parse(output);
                            }
                            catch
                            {
                            }

                            if (wepId == null)
                                return;

                            // No handout is recorded when the parsed number equals the synced
                            // entry's Id.
                            if (cached.Id == wepId)
                                return;

                            try
                            {
                                // Saves a new handout row with a fresh GUID and RecordTransferred
                                // set to false, holding the parsed number as TargetId.
                                var result = await App.Database.SaveWeaponHandoutHistory(new WeaponsHandoutHistory
                                {
                                    RecordTransferred = false,
                                    TargetId = wepId.Value,
                                    UID = Guid.NewGuid().ToString()
                                });

                                // Only a valid save is logged and sent on. An invalid result is
                                // dropped silently.
                                if (result.IsValid)
                                {
                                    Message("Het is gelukt om een nieuwe uitgifte item toe te voegen..");
#pragma warning disable CS4014
                                    // The upload is started without awaiting it, and CS4014 is
                                    // silenced for that. The callback returns at once, and
                                    // exceptions inside the task are not caught by the catch
                                    // below.
                                    Task.Run(async () =>
                                    {
                                        await TransmitData(new
                                        {
                                            UID = result.Weapon!.UID,
                                            record = result.Weapon,
                                            cmd = (char)Endpoints.WeaponHandoutHistory,
                                            Upload = 0
                                        }, token);
                                    });
#pragma warning restore CS4014
                                }
                            }
                            catch (Exception exception)
                            {
                                // Catches failures from the save call or the validity check and
                                // reports only the message.
                                Message($"Er is iets fout gegeanen=: {exception.Message}");
                            }
                        });
                    case (char)Endpoints.CanteenItems:
                        return await Communicate<CanteenItems>(token, json, "Canteen item");
                    case (char)(Endpoints.WeaponHandoutHistory):
                        return await Communicate<WeaponsHandoutHistory>(
                            token, await UnpackObject(token, new
                            {
                                UID = uid,
                                cmd = cached.Command
                            }), "Uitgifte item");
                    case (char)(Endpoints.IntroduceeRegister):
                        return await Communicate<IntroduceeRegister>(token, json, "Introducee item");
                    case (char)(Endpoints.SytarexTypes):
                        return await Communicate<SytarexTypes>(token, json, "SYTAREX type");
                    case (char)(Endpoints.SytarexCard):
                        return await Communicate<SytarexCards>(token, json, "SYTAREX kaart");
                    case (char)(Endpoints.SytarexResults):
                        return await Communicate<SytarexResults>(token, json, "SYTAREX resultaat");
                    case (char)(Endpoints.Setting):
                        return await Communicate<Setting>(token, json, "Instelling");
                    case (char)(Endpoints.UserSetting):
                        return await Communicate<UserSettings>(token, json, "Gebruikersinstelling");
                    default:
                        // An unknown command ends the whole sync call with ERR, and no later
                        // entries are tried.
                        return new Response((int)Commands.ERR, "ONBEKENDE COMMANDO", false, "");
                }
            }

            // Reached only when every entry was skipped by the UID, version or fetch checks.
            return new Response((int)Commands.ACK, "OK..");
        }
        else
        {
            // Reached when neither the received JSON nor the newer-record check yielded any entry.
            // It is still acknowledged as OK.
            Message("Het aantal wijzigingen is 0, controleer als de communicatie wel goed gaat..");
            return new Response((int)Commands.ACK, "OK..");
        }

    }
}
