/*
 * Property-only model of a transfer of Amount from FromAccountId to ToAccountId, recording both
 * accounts' Saldo values before and after, plus creator, modifier, their dates and an Erased flag.
 */
using System;

namespace PrinoVex.Database.Models
{
    public class WalletTransaction
    {
        public Int64 WalletTransactionId { get; set; }  // Integers are 64 bit in SQLite
        public Int64 FromAccountId { get; set; }
        public Int64 ToAccountId { get; set; }  // Integers are 64 bit in SQLite
        public Int64 Amount { get; set; }
        public Int64 SaldoBeforeFromAccount { get; set; }
        public Int64 SaldoBeforeToAccount { get; set; }
        public Int64 SaldoAfterFromAccount { get; set; }
        public Int64 SaldoAfterToAccount { get; set; }
        /// <summary>
        /// Dates are kept as strings, not DateTime, so their format is whatever the writer stores.
        /// </summary>
        public string TransactionDateUTC { get; set; }
        // When and by whom created
        public Int64 CreatedByUserId { get; set; }
        public string DateCreatedUTC { get; set; }
        public Int64 ModifiedByUserId { get; set; }
        public string DateModifiedUTC { get; set; }
        public bool Erased { get; set; }
    }
}
