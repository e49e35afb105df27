/*
 * Answers client requests on the sync server by reading tables from the local database and sending
 * the rows back as JSON. A request names one of three actions. The first reports which members
 * changed since a client timestamp. The second sends the full records of chosen members. The third
 * sends one table from a numbered full-load sequence. Member data goes out in blocks of at most
 * 200 rows, one message per block, while the other tables go out whole in a single message. Every
 * reply puts a JSON string inside a ClientServerRequestResponse built with
 * App.Engine.CommunicationsPassword and tagged "Response_" plus the request name, so the receiver
 * decodes twice.
 */
using PrinoVex.Communication.Models;
using PrinoVex.Database.Models;
using PrinoVex.Services;
using Makaretu.Dns;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

namespace PrinoVex.Communication
{
    internal partial class DeltaSyncServer
    {
        /// <summary>
        /// Dispatches on Data.Request, and Data.Data holds a JSON body whose shape depends on that
        /// request. A request name that matches no case is ignored and gets no reply. Replies are
        /// sent as they are built rather than collected first. One request can therefore produce
        /// several messages, and a failure partway through leaves the messages already sent in
        /// place.
        /// </summary>
        private async Task HandleRequestClientServer(ClientServerRequest Data)
        {
            // The try covers deserialization, every query and every send. A malformed body, a
            // missing field or a database error all end in the catch below, and the client
            // receives no reply saying the request failed.
            try
            {
                // Each case reads its own body type from Data.Data, so the same JSON text is
                // interpreted differently depending on the request name.
                switch (Data.Request)
                {
                    // The body carries a TimeStamp. DateTime.MinValue selects the first branch,
                    // which lists members without comparing dates. Any other value selects the
                    // second branch, which lists only rows changed after that moment.
                    case Constants.Request_GetMemberChangedDateTimes:
                        {

                            // If Data.Data is the JSON literal null, JsonConvert returns null,
                            // reading TimeStamp then throws, and the catch logs it.
                            RequestMemberDateChanges Decoded = JsonConvert.DeserializeObject<RequestMemberDateChanges>(Data.Data);

                            // The comparison is exact, so only a timestamp left at its default
                            // selects the listing without dates. Any real date, however old, goes
                            // through the delta branch.
                            if (Decoded.TimeStamp == DateTime.MinValue)
                            {
                                // In this case, always ask to update the member
                                int RecCount = await App.Engine.Database.connection.Table<ShooterDataModel>().CountAsync();
                                List<ShooterDataModel> ShooterTable = new();

                                // Make chunks of 200
                                int MaxCount = Math.Min(RecCount, 200);
                                // The figure 200 appears in MaxCount, in both arms of the Take and
                                // in the delta flush check. Changing the block size means changing
                                // every one of these together.
                                int BlockNr = 0;
                                // A ceiling division of RecCount by MaxCount. With 450 rows,
                                // MaxCount is 200 and (450 + 199) / 200 gives 3 blocks of 200, 200
                                // and 50. With 150 rows, MaxCount is 150 and (150 + 149) / 150
                                // gives 1. With 0 rows the guard skips the division, and no
                                // message is sent.
                                int NumberOfBlocks = (MaxCount == 0) ? 0 : (RecCount + MaxCount - 1) / MaxCount;

                                // Each pass skips BlockNr * MaxCount rows. While BlockNr is below
                                // NumberOfBlocks the Take argument works out to 200, so the last
                                // block returns whatever rows remain.
                                while (BlockNr < NumberOfBlocks)
                                {
                                    // Fetch the next block of member records.
                                    ShooterTable = await App.Engine.Database.connection.Table<ShooterDataModel>().Where(c => c.Registered == 1).Skip(BlockNr * MaxCount).
                                        Take((BlockNr == NumberOfBlocks) ? Math.Min(200, (RecCount - (BlockNr * MaxCount))) : 200).ToListAsync();

                                    // A new list for each block keeps every message limited to the
                                    // rows of its own block.
                                    List<MemberChangedDateResponse> Response = [];
                                    foreach (ShooterDataModel Item in ShooterTable)
                                    {
                                        // Each entry is flagged NeedToUpdate and carries the
                                        // member's ClubShooterID together with both change dates,
                                        // the data date and the photo date.
                                        MemberChangedDateResponse _Item = new MemberChangedDateResponse
                                        {
                                            ChangedAt = Item.ChangedAt,
                                            ChangedAt_Photo = Item.ChangedAt_Photo,
                                            ClubShooterID = Item.ClubShooterID,
                                            NeedToUpdate = true
                                        };
                                        Response.Add(_Item);
                                    }

                                    // The entry list is serialized into Data, and then the whole
                                    // response object is serialized again. The RequestID and the
                                    // second argument to Send are the same "Response_" name, so
                                    // every block of one request carries an identical tag.
                                    Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                                    {
                                        RequestID = "Response_" + Data.Request,
                                        Data = JsonConvert.SerializeObject(Response)
                                    }), "Response_" + Data.Request);

                                    // Advancing BlockNr moves the Skip offset forward by one block
                                    // and is what ends the loop.
                                    BlockNr++;
                                }
                            }
                            else
                            {
                                // In the delta branch, entries are gathered one by one and flushed
                                // every 200 entries, instead of being counted and paged by the
                                // database.
                                List<MemberChangedDateResponse> Response = [];

                                // The first entry describes the club customization rather than a
                                // member. ClubShooterID -1 marks it, and both of its dates are
                                // Customization.ChangedAt. It is added even when the customization
                                // did not change after TimeStamp, so every delta reply holds at
                                // least this entry and at least one message goes out.
                                Response.Add(new MemberChangedDateResponse
                                {
                                    ChangedAt = App.Engine.Customization.ChangedAt,
                                    ChangedAt_Photo = App.Engine.Customization.ChangedAt,
                                    ClubShooterID = -1,
                                    NeedToUpdate = true
                                });

                                // Fetch ALL member changeable record at once.
                                List<ShooterDataModel> ShooterTable = await App.Engine.Database.connection.Table<ShooterDataModel>().Where(c => c.ChangedAt > Decoded.TimeStamp || c.ChangedAt_Photo > Decoded.TimeStamp).ToListAsync();
                                // The query keeps members whose data or photo changed after the
                                // client's timestamp. Either date alone is enough, and this branch
                                // does not look at the Registered field.
                                foreach (ShooterDataModel Item in ShooterTable)
                                {
                                    // The same two-date test as the query, applied to each row
                                    // before an entry is built.
                                    if ((Item.ChangedAt > Decoded.TimeStamp) || (Item.ChangedAt_Photo > Decoded.TimeStamp))
                                    {
                                        MemberChangedDateResponse _Item = new MemberChangedDateResponse
                                        {
                                            ChangedAt = Item.ChangedAt,
                                            ChangedAt_Photo = Item.ChangedAt_Photo,
                                            ClubShooterID = Item.ClubShooterID,
                                            NeedToUpdate = true
                                        };
                                        Response.Add(_Item);
                                    }

                                    // Flushes at 200 entries. The customization entry sits in the
                                    // first list, so the first message holds only 199 members. For
                                    // example, 450 changed members make 451 entries, which go out
                                    // as messages of 200, 200 and 51.
                                    if (Response.Count == 200)
                                    {
                                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                                        {
                                            RequestID = "Response_" + Data.Request,
                                            Data = JsonConvert.SerializeObject(Response)
                                        }), "Response_" + Data.Request);
                                        // Clear runs after the list has already been turned into a
                                        // JSON string for Send, so the message sent keeps its
                                        // contents while the list is reused for the next 200.
                                        Response.Clear();
                                    }
                                }

                                // Sends the leftover entries. If the total was an exact multiple
                                // of 200, the last flush already emptied the list and nothing more
                                // is sent. For example, 399 members plus the customization entry
                                // make 400 entries, which go out as exactly two messages.
                                if (Response.Count > 0)
                                {
                                    Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                                    {
                                        RequestID = "Response_" + Data.Request,
                                        Data = JsonConvert.SerializeObject(Response)
                                    }), "Response_" + Data.Request);
                                }
                            }
                            // Both branches end here. The delta branch always sends at least one
                            // message, while the first branch sends none when the member table is
                            // empty.
                            break;
                        }

                    // Returns full member rows for a list of ClubShooterIDs chosen by the client,
                    // paged in blocks of 200 in the same way as the other member listings.
                    case Constants.Request_GetSelectedMemberInformation:
                        {
                            // The body's ClubShooterIDs list filters both the count and each block
                            // fetch, so the two queries see the same set of rows.
                            RequestSelectedMemberInformation Decoded = JsonConvert.DeserializeObject<RequestSelectedMemberInformation>(Data.Data);

                            // An ID repeated in the request still matches its row once, so
                            // RecCount counts distinct rows. An empty or unmatched ID list gives
                            // 0, and the client receives no message at all.
                            int RecCount = await App.Engine.Database.connection.Table<ShooterDataModel>().Where(c => Decoded.ClubShooterIDs.Contains(c.ClubShooterID)).CountAsync();
                            List<ShooterDataModel> ShooterTable = new();

                            // Make chunks of 200
                            int MaxCount = Math.Min(RecCount, 200);
                            int BlockNr = 0;
                            // The same ceiling division as above. For example, 30 requested
                            // members give MaxCount 30 and a single block, and 401 give 3 blocks.
                            int NumberOfBlocks = (MaxCount == 0) ? 0 : (RecCount + MaxCount - 1) / MaxCount;

                            // Each pass fetches the next block from the same filtered query,
                            // offset by BlockNr * MaxCount.
                            while (BlockNr < NumberOfBlocks)
                            {
                                // Fetch the next block of the selected member records.
                                ShooterTable = await App.Engine.Database.connection.Table<ShooterDataModel>().Where(c => Decoded.ClubShooterIDs.Contains(c.ClubShooterID)).Skip(BlockNr * MaxCount).
                                    Take((BlockNr == NumberOfBlocks) ? Math.Min(200, (RecCount - (BlockNr * MaxCount))) : 200).ToListAsync();

                                // These blocks carry whole ShooterDataModel rows rather than date
                                // summaries, so each message holds every column of each requested
                                // member.
                                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                                {
                                    RequestID = "Response_" + Data.Request,
                                    Data = JsonConvert.SerializeObject(ShooterTable)
                                }), "Response_" + Data.Request);

                                // Advancing BlockNr moves the Skip offset forward by one block and
                                // ends the loop after the last one.
                                BlockNr++;
                            }
                            break;
                        }

                    // One step of a full load. The body reuses RequestSelectedMemberInformation,
                    // but only FullLoadCounter is read here. Each request answers exactly one
                    // step, so the client asks for each table separately.
                    case Constants.Request_GetFullLoadRecords:
                        {
                            RequestSelectedMemberInformation Decoded = JsonConvert.DeserializeObject<RequestSelectedMemberInformation>(Data.Data);

                            // ShooterTable is assigned only in step 0. The other steps declare
                            // their own local Table.
                            List<ShooterDataModel> ShooterTable;

                            // FullLoadCounter picks which table to send. Values outside 0 to 26
                            // match no case, send nothing and raise no error, so the reply itself
                            // does not mark the end of the sequence.
                            switch (Decoded.FullLoadCounter)
                            {
                                // Step 0 sends members in blocks of 200. The block count comes
                                // from the registered members, which are also the records
                                // fetched.
                                case 0:
                                    {
                                        // When there is no registered member, RecCount is 0, the
                                        // loop never runs, and step 0 sends no message.
                                        int RecCount = await App.Engine.Database.connection.Table<ShooterDataModel>().Where(c => c.Registered == 1).CountAsync();

                                        // Make chunks of 200
                                        int MaxCount = Math.Min(RecCount, 200);
                                        // The block bookkeeping is local to step 0 and restarts
                                        // for every request.
                                        int BlockNr = 0;
                                        // For example, 205 registered members give MaxCount 200
                                        // and 2 blocks, of 200 and 5 rows.
                                        int NumberOfBlocks = (MaxCount == 0) ? 0 : (RecCount + MaxCount - 1) / MaxCount;

                                        // The same loop as the other member listings, sending
                                        // whole rows instead of date summaries.
                                        while (BlockNr < NumberOfBlocks)
                                        {
                                            // Fetch the next block of member records.
                                            ShooterTable = await App.Engine.Database.connection.Table<ShooterDataModel>().Where(c => c.Registered == 1).Skip(BlockNr * MaxCount).
                                                Take((BlockNr == NumberOfBlocks) ? Math.Min(200, (RecCount - (BlockNr * MaxCount))) : 200).ToListAsync();

                                            // The tag is "Response_" plus the request name only,
                                            // and it carries no step number. The receiver has to
                                            // know which step it asked for in order to read the
                                            // payload as the right type.
                                            Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                                            {
                                                RequestID = "Response_" + Data.Request,
                                                Data = JsonConvert.SerializeObject(ShooterTable)
                                            }), "Response_" + Data.Request);

                                            // Advancing BlockNr moves the Skip offset forward by
                                            // one block and ends the loop after the last one.
                                            BlockNr++;
                                        }
                                        // Step 0 may have sent several messages by this point, one
                                        // per block.
                                        break;
                                    }

                                // From step 1 on, each step loads its whole table into memory and
                                // sends it as one message. Nothing is split into blocks, so the
                                // message size grows with the row count.
                                case 1:
                                    {
                                        // ToListAsync reads every row with no filter and no date
                                        // test, unlike the member delta request.
                                        List<Attendance> Table = await App.Engine.Database.connection.Table<Attendance>().ToListAsync();

                                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                                        {
                                            RequestID = "Response_" + Data.Request,
                                            Data = JsonConvert.SerializeObject(Table)
                                        }), "Response_" + Data.Request);

                                        break;
                                    }

                                // Steps 2 to 4 follow the same one-table, one-message pattern for
                                // the caliber and ammunition category tables.
                                case 2:
                                    {
                                        List<Caliber> Table = await App.Engine.Database.connection.Table<Caliber>().ToListAsync();

                                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                                        {
                                            RequestID = "Response_" + Data.Request,
                                            Data = JsonConvert.SerializeObject(Table)
                                        }), "Response_" + Data.Request);

                                        break;
                                    }

                                case 3:
                                    {
                                        List<CaliberTypes> Table = await App.Engine.Database.connection.Table<CaliberTypes>().ToListAsync();

                                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                                        {
                                            RequestID = "Response_" + Data.Request,
                                            Data = JsonConvert.SerializeObject(Table)
                                        }), "Response_" + Data.Request);

                                        break;
                                    }

                                case 4:
                                    {
                                        List<AmmunitionCategories> Table = await App.Engine.Database.connection.Table<AmmunitionCategories>().ToListAsync();

                                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                                        {
                                            RequestID = "Response_" + Data.Request,
                                            Data = JsonConvert.SerializeObject(Table)
                                        }), "Response_" + Data.Request);

                                        break;
                                    }

                                case 5:
                                    {
                                        // The Ammunition table is read in full, with no filter.
                                        List<Ammunition> Table = await App.Engine.Database.connection.Table<Ammunition>().ToListAsync();

                                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                                        {
                                            RequestID = "Response_" + Data.Request,
                                            Data = JsonConvert.SerializeObject(Table)
                                        }), "Response_" + Data.Request);

                                        break;
                                    }

                                // Steps 6 to 8 send history tables such as wallet transactions,
                                // sales and attendance history, again in full with no date limit.
                                case 6:
                                    {
                                        // Every row of WalletTransactionHistory goes out in this
                                        // single message.
                                        List<WalletTransactionHistory> Table = await App.Engine.Database.connection.Table<WalletTransactionHistory>().ToListAsync();

                                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                                        {
                                            RequestID = "Response_" + Data.Request,
                                            Data = JsonConvert.SerializeObject(Table)
                                        }), "Response_" + Data.Request);

                                        break;
                                    }

                                case 7:
                                    {
                                        List<SalesDataHistory> Table = await App.Engine.Database.connection.Table<SalesDataHistory>().ToListAsync();

                                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                                        {
                                            RequestID = "Response_" + Data.Request,
                                            Data = JsonConvert.SerializeObject(Table)
                                        }), "Response_" + Data.Request);

                                        break;
                                    }

                                case 8:
                                    {
                                        List<AttendanceHistory> Table = await App.Engine.Database.connection.Table<AttendanceHistory>().ToListAsync();

                                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                                        {
                                            RequestID = "Response_" + Data.Request,
                                            Data = JsonConvert.SerializeObject(Table)
                                        }), "Response_" + Data.Request);
                                        break;
                                    }

                                case 9:
                                    {
                                        List<Attendance> Table = await App.Engine.Database.connection.Table<Attendance>().ToListAsync();

                                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                                        {
                                            RequestID = "Response_" + Data.Request,
                                            Data = JsonConvert.SerializeObject(Table)
                                        }), "Response_" + Data.Request);
                                        break;
                                    }

                                // Steps 10 to 18 send lookup and tag tables, each as one list.
                                case 10:
                                    {
                                        List<AttendanceStatusType> Table = await App.Engine.Database.connection.Table<AttendanceStatusType>().ToListAsync();

                                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                                        {
                                            RequestID = "Response_" + Data.Request,
                                            Data = JsonConvert.SerializeObject(Table)
                                        }), "Response_" + Data.Request);
                                        break;
                                    }

                                case 11:
                                    {
                                        List<MemberCategories> Table = await App.Engine.Database.connection.Table<MemberCategories>().ToListAsync();

                                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                                        {
                                            RequestID = "Response_" + Data.Request,
                                            Data = JsonConvert.SerializeObject(Table)
                                        }), "Response_" + Data.Request);

                                        break;
                                    }

                                case 12:
                                    {
                                        List<Target> Table = await App.Engine.Database.connection.Table<Target>().ToListAsync();

                                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                                        {
                                            RequestID = "Response_" + Data.Request,
                                            Data = JsonConvert.SerializeObject(Table)
                                        }), "Response_" + Data.Request);

                                        break;
                                    }

                                case 13:
                                    {
                                        List<UserRoles> Table = await App.Engine.Database.connection.Table<UserRoles>().ToListAsync();

                                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                                        {
                                            RequestID = "Response_" + Data.Request,
                                            Data = JsonConvert.SerializeObject(Table)
                                        }), "Response_" + Data.Request);

                                        break;
                                    }

                                case 14:
                                    {
                                        List<WeaponCategory> Table = await App.Engine.Database.connection.Table<WeaponCategory>().ToListAsync();

                                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                                        {
                                            RequestID = "Response_" + Data.Request,
                                            Data = JsonConvert.SerializeObject(Table)
                                        }), "Response_" + Data.Request);

                                        break;
                                    }

                                case 15:
                                    {
                                        List<SytarexResults> Table = await App.Engine.Database.connection.Table<SytarexResults>().ToListAsync();

                                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                                        {
                                            RequestID = "Response_" + Data.Request,
                                            Data = JsonConvert.SerializeObject(Table)
                                        }), "Response_" + Data.Request);

                                        break;
                                    }

                                case 16:
                                    {
                                        List<WeaponTypes> Table = await App.Engine.Database.connection.Table<WeaponTypes>().ToListAsync();

                                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                                        {
                                            RequestID = "Response_" + Data.Request,
                                            Data = JsonConvert.SerializeObject(Table)
                                        }), "Response_" + Data.Request);

                                        break;
                                    }

                                case 17:
                                    {
                                        List<UserTagTypes> Table = await App.Engine.Database.connection.Table<UserTagTypes>().ToListAsync();

                                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                                        {
                                            RequestID = "Response_" + Data.Request,
                                            Data = JsonConvert.SerializeObject(Table)
                                        }), "Response_" + Data.Request);

                                        break;
                                    }

                                case 18:
                                    {
                                        List<UserTags> Table = await App.Engine.Database.connection.Table<UserTags>().ToListAsync();

                                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                                        {
                                            RequestID = "Response_" + Data.Request,
                                            Data = JsonConvert.SerializeObject(Table)
                                        }), "Response_" + Data.Request);

                                        break;
                                    }

                                // Weapons is written with the Database.Models prefix, which pins
                                // the model type from that namespace for both the query and the
                                // serialized list.
                                case 19:
                                    {
                                        List<Database.Models.Weapons> Table = await App.Engine.Database.connection.Table<Database.Models.Weapons>().ToListAsync();

                                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                                        {
                                            RequestID = "Response_" + Data.Request,
                                            Data = JsonConvert.SerializeObject(Table)
                                        }), "Response_" + Data.Request);

                                        break;
                                    }

                                // CanteenItems also uses the Database.Models prefix.
                                case 20:
                                    {
                                        List<Database.Models.CanteenItems> Table = await App.Engine.Database.connection.Table<Database.Models.CanteenItems>().ToListAsync();

                                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                                        {
                                            RequestID = "Response_" + Data.Request,
                                            Data = JsonConvert.SerializeObject(Table)
                                        }), "Response_" + Data.Request);

                                        break;
                                    }

                                case 21:
                                    {
                                        List<IntroduceeRegister> Table = await App.Engine.Database.connection.Table<IntroduceeRegister>().ToListAsync();

                                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                                        {
                                            RequestID = "Response_" + Data.Request,
                                            Data = JsonConvert.SerializeObject(Table)
                                        }), "Response_" + Data.Request);

                                        break;
                                    }

                                // Step 22 sends the whole WeaponsHandoutHistory table with no date
                                // filter.
                                case 22:
                                    {
                                        List<WeaponsHandoutHistory> Table = await App.Engine.Database.connection.Table<WeaponsHandoutHistory>().ToListAsync();

                                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                                        {
                                            RequestID = "Response_" + Data.Request,
                                            Data = JsonConvert.SerializeObject(Table)
                                        }), "Response_" + Data.Request);

                                        break;
                                    }

                                case 23:
                                    {
                                        List<SytarexTypes> Table = await App.Engine.Database.connection.Table<SytarexTypes>().ToListAsync();

                                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                                        {
                                            RequestID = "Response_" + Data.Request,
                                            Data = JsonConvert.SerializeObject(Table)
                                        }), "Response_" + Data.Request);

                                        break;
                                    }

                                case 24:
                                    {
                                        List<SytarexCards> Table = await App.Engine.Database.connection.Table<SytarexCards>().ToListAsync();

                                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                                        {
                                            RequestID = "Response_" + Data.Request,
                                            Data = JsonConvert.SerializeObject(Table)
                                        }), "Response_" + Data.Request);

                                        break;
                                    }

                                // Steps 25 and 26 send the Setting and UserSettings rows as
                                // stored, serialized with all their fields.
                                case 25:
                                    {
                                        List<Setting> Table = await App.Engine.Database.connection.Table<Setting>().ToListAsync();

                                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                                        {
                                            RequestID = "Response_" + Data.Request,
                                            Data = JsonConvert.SerializeObject(Table)
                                        }), "Response_" + Data.Request);

                                        break;
                                    }

                                // Step 26 is the highest counter handled here, and any larger
                                // value falls through with no reply.
                                case 26:
                                    {
                                        List<UserSettings> Table = await App.Engine.Database.connection.Table<UserSettings>().ToListAsync();

                                        Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                                        {
                                            RequestID = "Response_" + Data.Request,
                                            Data = JsonConvert.SerializeObject(Table)
                                        }), "Response_" + Data.Request);

                                        break;
                                    }
                            }
                            // Ends the full-load case after whichever single step ran.
                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                // Only ex.Message is logged. The stack trace, the request name and the step are
                // not recorded, and the loop or step stops at the point of failure.
                App.Engine.WriteErrorLog(ex.Message);
            }
        }
    }
}
