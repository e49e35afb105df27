using System;

namespace PrinoVex.Database.Models
{
    /// <summary>
    /// Mirrors the SalesData columns but has its own SalesDataHistoryId, so one sale can have many
    /// history rows.
    /// </summary>
    public class SalesDataHistory
    {
        public Int64 SalesDataHistoryId { get; set; }  // Integers are 64 bit in SQLite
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
        public SalesDataHistory() { }  // the parameter-less constructor must be implemented!
    }
}
