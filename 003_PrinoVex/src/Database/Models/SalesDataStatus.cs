using SQLite;
using System;

namespace PrinoVex.Database.Models
{
    /// <summary>
    /// Holds the same columns as SalesData, so a row can be copied field by field between the two
    /// tables.
    /// </summary>
    public class SalesDataStatus
    {
        /// <summary>
        /// The attribute applies to SalesDataId below, since the comment in between is not a
        /// declaration.
        /// </summary>
        [PrimaryKey, AutoIncrement]

        // Contains outgoing and incoming members
        public Int64 SalesDataId { get; set; }  // Integers are 64 bit in SQLite
        public Int64 MemberId { get; set; }  // Integers are 64 bit in SQLite
        public Int64 Quantity { get; set; }
        public Int64 KiriSoldToCaliberCollectionId { get; set; }
        public Int64 KiriBoughtFromCaliberCollectionId { get; set; }
        /// <summary>
        /// Kept nullable to match SalesData, so a sale with no source transaction copies over
        /// without a value.
        /// </summary>
        public Int64? KiriComingFromTransactionId { get; set; }  // null if inserted when member bought object from BRIVEVIO
        public string LotNumber { get; set; }
        public Int64 WalletTransactionId { get; set; }  // Integers are 64 bit in SQLite
        public Int64 CreatedByUserId { get; set; }
        public string DateCreatedUTC { get; set; }
        public Int64 ModifiedByUserId { get; set; }
        public string DateModifiedUTC { get; set; }
        public bool Erased { get; set; }
    }
}
