/*
 * Holds one sale as a SQLite row keyed by SalesDataId and moves it between three forms.
 * SyncThisRecord copies every field from an incoming sync message onto this instance and upserts
 * it. CreateCSV and CreateTSV flatten it to one text line, and ReadTSV parses the TSV line back.
 * The writers and ReadTSV share one column order, SalesDataId first and Erased thirteenth, so a
 * field added or moved in one must be matched in the others.
 */
using PrinoVex.Communication.Models;
using SQLite;
using System;

namespace PrinoVex.Database.Models
{
    public class SalesData
    {
        /// <summary>
        /// SalesDataId is the primary key that InsertOrReplace in SyncThisRecord matches on, so a
        /// synced row with an existing id overwrites that row.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public Int64 SalesDataId { get; set; }  // Integers are 64 bit in SQLite
        public Int64 MemberId { get; set; }  // Integers are 64 bit in SQLite
        public Int64 Quantity { get; set; }
        public Int64 KiriSoldToCaliberCollectionId { get; set; }
        public Int64 KiriBoughtFromCaliberCollectionId { get; set; }
        public Int64? KiriComingFromTransactionId { get; set; }  // null if inserted when member bought object from BRIVEVIO
        public string? LotNumber { get; set; }
        public Int64 WalletTransactionId { get; set; }  // Integers are 64 bit in SQLite
        public Int64 CreatedByUserId { get; set; }
        public string DateCreatedUTC { get; set; }
        public Int64 ModifiedByUserId { get; set; }
        public string DateModifiedUTC { get; set; }
        public bool Erased { get; set; }

        // Methods used by Delta sync to sync the record to the database
        public SalesData() { }  // the parameter-less constructor must be implemented!

        /// <summary>
        /// The message must be a SalesData at run time or the cast fails. All thirteen fields,
        /// Erased included, are copied, so a record flagged as erased is still written, not
        /// deleted.
        /// </summary>
        public bool SyncThisRecord(BaseMessage pMessage)
        {
            SalesData transportClass = (SalesData)pMessage;

            SalesDataId = transportClass.SalesDataId;
            MemberId = transportClass.MemberId;
            Quantity = transportClass.Quantity;
            KiriSoldToCaliberCollectionId = transportClass.KiriSoldToCaliberCollectionId;
            KiriBoughtFromCaliberCollectionId = transportClass.KiriBoughtFromCaliberCollectionId;
            KiriComingFromTransactionId = transportClass.KiriComingFromTransactionId;
            LotNumber = transportClass.LotNumber;
            WalletTransactionId = transportClass.WalletTransactionId;
            CreatedByUserId = transportClass.CreatedByUserId;
            DateCreatedUTC = transportClass.DateCreatedUTC;
            ModifiedByUserId = transportClass.ModifiedByUserId;
            DateModifiedUTC = transportClass.DateModifiedUTC;
            Erased = transportClass.Erased;

            // InsertOrReplace returns the number of rows changed, so true means the row was
            // stored.
            return App.Engine.Database._Connection.InsertOrReplace(this) > 0;
        }

        public string CreateCSV()
        {
            string str = "";
            str += SalesDataId.ToString() + ",";
            str += MemberId.ToString() + ",";
            str += Quantity.ToString() + ",";
            str += KiriSoldToCaliberCollectionId.ToString() + ",";
            str += KiriBoughtFromCaliberCollectionId.ToString() + ",";
            // A null KiriComingFromTransactionId or LotNumber concatenates as an empty string,
            // leaving that column empty.
            str += KiriComingFromTransactionId + ",";
            str += LotNumber + ",";
            str += WalletTransactionId.ToString() + ",";
            str += CreatedByUserId.ToString() + ",";
            str += DateCreatedUTC.ToString() + ",";
            str += ModifiedByUserId.ToString() + ",";
            str += DateModifiedUTC.ToString() + ",";
            // Every field, the last included, gets a trailing comma, which the Substring below
            // drops.
            str += Erased.ToString() + ",";

            // Tas bort sista kommatecknet.
            str = str.Substring(0, str.Length - 1);

            return str;
        }

        /// <summary>
        /// Same columns and order as CreateCSV, joined by Common.Globals.COLUMN_SPLIT so that
        /// ReadTSV splits the line at the same places; the final separator is cut by keeping all
        /// but the last character.
        /// </summary>
        public string CreateTSV()
        {
            string str = "";

            str += SalesDataId.ToString() + Common.Globals.COLUMN_SPLIT;
            str += MemberId.ToString() + Common.Globals.COLUMN_SPLIT;
            str += Quantity.ToString() + Common.Globals.COLUMN_SPLIT;
            str += KiriSoldToCaliberCollectionId.ToString() + Common.Globals.COLUMN_SPLIT;
            str += KiriBoughtFromCaliberCollectionId.ToString() + Common.Globals.COLUMN_SPLIT;
            str += KiriComingFromTransactionId + Common.Globals.COLUMN_SPLIT;
            str += LotNumber + Common.Globals.COLUMN_SPLIT;
            str += WalletTransactionId.ToString() + Common.Globals.COLUMN_SPLIT;
            str += CreatedByUserId.ToString() + Common.Globals.COLUMN_SPLIT;
            str += DateCreatedUTC.ToString() + Common.Globals.COLUMN_SPLIT;
            str += ModifiedByUserId.ToString() + Common.Globals.COLUMN_SPLIT;
            str += DateModifiedUTC.ToString() + Common.Globals.COLUMN_SPLIT;
            str += Erased.ToString() + Common.Globals.COLUMN_SPLIT;

            // Tas bort sista separerinstecknet.
            str = str.Substring(0, str.Length - 1);

            return str;
        }

        /// <summary>
        /// Fields are read by position 0 to 12. A conversion error or missing column is swallowed
        /// by the empty catch, so the result keeps the fields parsed before the failure and
        /// defaults (0, null, false) after it; a line with only five columns yields the first five
        /// ids and WalletTransactionId 0. A null pString throws from Split, outside the try.
        /// </summary>
        public static SalesData ReadTSV(string pString)
        {
            SalesData res = new SalesData();
            string[] items = pString.Split(Common.Globals.COLUMN_SPLIT);

            try
            {
                res.SalesDataId = Convert.ToInt64(items[0]);
                res.MemberId = Convert.ToInt64(items[1]);
                res.Quantity = Convert.ToInt64(items[2]);
                res.KiriSoldToCaliberCollectionId = Convert.ToInt64(items[3]);
                res.KiriBoughtFromCaliberCollectionId = Convert.ToInt64(items[4]);
                // An empty column maps back to null, matching how CreateTSV writes a null id.
                res.KiriComingFromTransactionId = string.IsNullOrEmpty(items[5]) ? (Int64?)null : Convert.ToInt64(items[5]);
                // An empty column gives an empty string, not null, so a null LotNumber comes back
                // empty after a round trip.
                res.LotNumber = Convert.ToString(items[6]);
                res.WalletTransactionId = Convert.ToInt64(items[7]);
                res.CreatedByUserId = Convert.ToInt64(items[8]);
                res.DateCreatedUTC = Convert.ToString(items[9]);
                res.ModifiedByUserId = Convert.ToInt64(items[10]);
                res.DateModifiedUTC = Convert.ToString(items[11]);
                // Convert.ToBoolean accepts the True or False text that bool.ToString wrote.
                res.Erased = Convert.ToBoolean(items[12]);

            }
            catch (Exception exc)
            {

            }
            return res;
        }
    }
}
