/*
 * Holds one line of a gun cage sales report, nested inside GunCageSalesReport. Each line has a
 * name, an unsigned count, an amount, a remark, and subtotal, VAT and total figures held as
 * doubles. Each field has a private static Get/Set pair that takes the row explicitly as target
 * and writes a code into next. That code is 0 for all of them except GetName, which writes 2. No
 * setter computes one figure from another, so subtotal, vat and total are stored exactly as
 * callers pass them. The static constructor calls InitializeType once before the type is first
 * used.
 */
using System;

namespace PrinoVex.PdfReports.Models
{
    public partial class GunCageSalesReport {
    public partial class ReportData
    {
        /// <summary>
        /// SetName stores any string, null included, without a check.
        /// </summary>
        private string name;

        private uint count;

        /// <summary>
        /// A double, so the amount is stored as given and not rounded to cents.
        /// </summary>
        private double amount;

        private string remark;

        private double subtotal;

        /// <summary>
        /// Stored as given; SetVat does not update subtotal or total.
        /// </summary>
        private double vat;

        private double total;

        private static nint[] stubs;

        /// <summary>
        /// Runs once, before the first static member access or the first instance is created.
        /// </summary>
        static ReportData() => InitializeType();
        private static void SetVat(ref int state, ref int next, ref int step, ReportData target, double value)
        {
            target.vat = value;
            next = 0;
        }

        private static void SetName(ref int state, ref int next, ref int step, ReportData target, string value)
        {
            target.name = value;
            next = 0;
        }

        private static double GetVat(ref int state, ref int next, ref int step, ReportData target)
        {
            var result = target.vat;
            next = 0;
            return result;
        }

        private static void SetAmount(ref int state, ref int next, ref int step, ReportData target, double value)
        {
            target.amount = value;
            next = 0;
        }

        private static void SetCount(ref int state, ref int next, ref int step, ReportData target, uint value)
        {
            target.count = value;
            next = 0;
        }

        private static double GetAmount(ref int state, ref int next, ref int step, ReportData target)
        {
            var result = target.amount;
            next = 0;
            return result;
        }

        private static string GetRemark(ref int state, ref int next, ref int step, ReportData target)
        {
            var result = target.remark;
            next = 0;
            return result;
        }

        private static void SetRemark(ref int state, ref int next, ref int step, ReportData target, string value)
        {
            target.remark = value;
            next = 0;
        }

        /// <summary>
        /// The only accessor in this class that writes 2 into next; all others write 0.
        /// </summary>
        private static string GetName(ref int state, ref int next, ref int step, ReportData target)
        {
            var result = target.name;
            next = 2;
            return result;
        }

        private static void SetSubtotal(ref int state, ref int next, ref int step, ReportData target, double value)
        {
            target.subtotal = value;
            next = 0;
        }

        /// <summary>
        /// Stores the total as passed; it is not checked against subtotal plus vat.
        /// </summary>
        private static void SetTotal(ref int state, ref int next, ref int step, ReportData target, double value)
        {
            target.total = value;
            next = 0;
        }

        private static double GetSubtotal(ref int state, ref int next, ref int step, ReportData target)
        {
            var result = target.subtotal;
            next = 0;
            return result;
        }

        private static double GetTotal(ref int state, ref int next, ref int step, ReportData target)
        {
            var result = target.total;
            next = 0;
            return result;
        }

        private static uint GetCount(ref int state, ref int next, ref int step, ReportData target)
        {
            var result = target.count;
            next = 0;
            return result;
        }
    }
}
}
