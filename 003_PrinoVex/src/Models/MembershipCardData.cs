/*
 * Holds ten nullable text values for a membership card, each with a static set part and get part.
 * Every part takes the instance as model, plus state, next and branch passed by reference. A part
 * reads or writes just its own field and then writes next, and it never touches state or branch.
 * Only GetDateOfTraineeMembershipPart leaves next at 2; every other part writes 0, so a caller
 * that checks next after a read can tell that field from the rest. The static constructor runs
 * InitializeStatics once, before the type is first used.
 */
namespace PrinoVex.Models
{
    public partial class MembershipCardData
    {
        /// <summary>
        /// All ten fields start as null, so any get part called before its matching set part
        /// returns null rather than an empty string.
        /// </summary>
        private string? _dateOfTraineeMembership;
        private string? _dateOfMembership;
        private string? _bloodtype;
        private string? _permitNumber;
        private string? _dateOfIssue;
        private string? _surname;
        private string? _membershipNumber;
        private string? _knsaNumber;
        private string? _dob;
        private string? _memberFoto;
        /// <summary>
        /// Reads _dateOfTraineeMembership. Unlike every other part in this class it leaves next at 2, so whatever
        /// follows this read in the chain takes a different path than after the other reads.
        /// </summary>
        private static string? GetDateOfTraineeMembershipPart(ref int state, ref int next, ref int branch, MembershipCardData model)
        {
            string? value = model._dateOfTraineeMembership;
            next = 2;
            return value;
        }

        /// <summary>
        /// Writes 0 to next even though the matching get part writes 2, so a set that follows that
        /// read clears the 2 it left in next.
        /// </summary>
        private static void SetDateOfTraineeMembershipPart(ref int state, ref int next, ref int branch, MembershipCardData model, string? value)
        {
            model._dateOfTraineeMembership = value;
            next = 0;
        }

        /// <summary>
        /// The set and get parts for _dateOfMembership to _memberFoto follow one pattern: store or read the field,
        /// then reset next to 0.
        /// </summary>
        private static void SetDateOfMembershipPart(ref int state, ref int next, ref int branch, MembershipCardData model, string? value)
        {
            model._dateOfMembership = value;
            next = 0;
        }

        /// <summary>
        /// Returns null if _dateOfMembership was never set.
        /// </summary>
        private static string? GetDateOfMembershipPart(ref int state, ref int next, ref int branch, MembershipCardData model)
        {
            string? value = model._dateOfMembership;
            next = 0;
            return value;
        }

        /// <summary>
        /// Stores value as given, null included, with no check or trimming, so an empty string
        /// stays distinct from null.
        /// </summary>
        private static void SetBloodtypePart(ref int state, ref int next, ref int branch, MembershipCardData model, string? value)
        {
            model._bloodtype = value;
            next = 0;
        }

        private static string? GetBloodtypePart(ref int state, ref int next, ref int branch, MembershipCardData model)
        {
            string? value = model._bloodtype;
            next = 0;
            return value;
        }

        private static void SetPermitNumberPart(ref int state, ref int next, ref int branch, MembershipCardData model, string? value)
        {
            model._permitNumber = value;
            next = 0;
        }

        private static string? GetPermitNumberPart(ref int state, ref int next, ref int branch, MembershipCardData model)
        {
            string? value = model._permitNumber;
            next = 0;
            return value;
        }

        private static void SetDateOfIssuePart(ref int state, ref int next, ref int branch, MembershipCardData model, string? value)
        {
            model._dateOfIssue = value;
            next = 0;
        }

        private static string? GetDateOfIssuePart(ref int state, ref int next, ref int branch, MembershipCardData model)
        {
            string? value = model._dateOfIssue;
            next = 0;
            return value;
        }

        private static void SetSurnamePart(ref int state, ref int next, ref int branch, MembershipCardData model, string? value)
        {
            model._surname = value;
            next = 0;
        }

        private static string? GetSurnamePart(ref int state, ref int next, ref int branch, MembershipCardData model)
        {
            string? value = model._surname;
            next = 0;
            return value;
        }

        private static void SetMembershipNumberPart(ref int state, ref int next, ref int branch, MembershipCardData model, string? value)
        {
            model._membershipNumber = value;
            next = 0;
        }

        private static string? GetMembershipNumberPart(ref int state, ref int next, ref int branch, MembershipCardData model)
        {
            string? value = model._membershipNumber;
            next = 0;
            return value;
        }

        /// <summary>
        /// Like the other set parts here, it overwrites without comparing to the old value and
        /// raises no change notification itself, unlike the set parts in RangeBooking.
        /// </summary>
        private static void SetKnsaNumberPart(ref int state, ref int next, ref int branch, MembershipCardData model, string? value)
        {
            model._knsaNumber = value;
            next = 0;
        }

        private static string? GetKnsaNumberPart(ref int state, ref int next, ref int branch, MembershipCardData model)
        {
            string? value = model._knsaNumber;
            next = 0;
            return value;
        }

        private static void SetDobPart(ref int state, ref int next, ref int branch, MembershipCardData model, string? value)
        {
            model._dob = value;
            next = 0;
        }

        private static string? GetDobPart(ref int state, ref int next, ref int branch, MembershipCardData model)
        {
            string? value = model._dob;
            next = 0;
            return value;
        }

        private static void SetMemberFotoPart(ref int state, ref int next, ref int branch, MembershipCardData model, string? value)
        {
            model._memberFoto = value;
            next = 0;
        }

        /// <summary>
        /// Last get part in the class; it returns the field as is, or null when it was never set.
        /// </summary>
        private static string? GetMemberFotoPart(ref int state, ref int next, ref int branch, MembershipCardData model)
        {
            string? value = model._memberFoto;
            next = 0;
            return value;
        }

        /// <summary>
        /// Because this is a static constructor, InitializeStatics runs once, before the first
        /// instance is created or any static member is used; an exception thrown there surfaces as
        /// a TypeInitializationException and leaves the type unusable.
        /// </summary>
        static MembershipCardData() => InitializeStatics();
    }
}
