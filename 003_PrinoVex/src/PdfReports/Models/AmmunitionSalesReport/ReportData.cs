/*
 * Holds one row of an ammunition sales report: an integer id, a date, an article Guid, unsigned
 * quantity and box counts, and a paid flag. Each field is read and written through a private
 * static Get/Set pair that takes the row explicitly as target. No field here has a public
 * property. Every accessor leaves 0 in next except GetId, which leaves 1. The static constructor
 * calls InitializeStatics once before the type is first used.
 */
using System;

namespace PrinoVex.PdfReports.Models.AmmunitionSalesReport
{
    internal partial class ReportData
    {
        private int id;

        private DateTime date;

        private Guid articleId;

        /// <summary>
        /// Unsigned, so a quantity cannot be negative; SetQuantity stores the value as given.
        /// </summary>
        private uint quantity;

        /// <summary>
        /// Kept separately from quantity; no accessor here derives one count from the other.
        /// </summary>
        private uint boxCount;

        private bool paid;

        private static nint[] stubs;

        /// <summary>
        /// Runs once, before the first static member access or the first instance is created.
        /// </summary>
        static ReportData() => InitializeStatics();
        /// <summary>
        /// Copies the Guid into the given row and resets next to 0.
        /// </summary>
        private static void SetArticleId(ref int state, ref int next, ref int step, ReportData target, Guid value)
        {
            target.articleId = value;
            next = 0;
        }

        /// <summary>
        /// The one accessor in this class that writes 1 into next instead of 0.
        /// </summary>
        private static int GetId(ref int state, ref int next, ref int step, ReportData target)
        {
            var result = target.id;
            next = 1;
            return result;
        }

        private static void SetPaid(ref int state, ref int next, ref int step, ReportData target, bool value)
        {
            target.paid = value;
            next = 0;
        }

        private static uint GetBoxCount(ref int state, ref int next, ref int step, ReportData target)
        {
            var result = target.boxCount;
            next = 0;
            return result;
        }

        private static uint GetQuantity(ref int state, ref int next, ref int step, ReportData target)
        {
            var result = target.quantity;
            next = 0;
            return result;
        }

        private static void SetBoxCount(ref int state, ref int next, ref int step, ReportData target, uint value)
        {
            target.boxCount = value;
            next = 0;
        }

        private static void SetDate(ref int state, ref int next, ref int step, ReportData target, DateTime value)
        {
            target.date = value;
            next = 0;
        }

        private static bool GetPaid(ref int state, ref int next, ref int step, ReportData target)
        {
            var result = target.paid;
            next = 0;
            return result;
        }

        private static Guid GetArticleId(ref int state, ref int next, ref int step, ReportData target)
        {
            var result = target.articleId;
            next = 0;
            return result;
        }

        private static void SetQuantity(ref int state, ref int next, ref int step, ReportData target, uint value)
        {
            target.quantity = value;
            next = 0;
        }

        private static void SetId(ref int state, ref int next, ref int step, ReportData target, int value)
        {
            target.id = value;
            next = 0;
        }

        private static DateTime GetDate(ref int state, ref int next, ref int step, ReportData target)
        {
            var result = target.date;
            next = 0;
            return result;
        }
    }
}
