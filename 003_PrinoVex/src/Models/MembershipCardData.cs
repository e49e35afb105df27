namespace PrinoVex.Models
{
    public partial class MembershipCardData
    {
        /// <summary>
        /// Ten nullable text fields with no default, so each one reads as null until its setter
        /// part runs.
        /// </summary>
        private string? text1;
        private string? text2;
        private string? text3;
        private string? text4;
        private string? text5;
        private string? text6;
        private string? text7;
        private string? text8;
        private string? text9;
        private string? text10;
        /// <summary>
        /// Reads text1. Unlike every other part in this class it leaves next at 2, so whatever
        /// follows this read in the chain takes a different path than after the other reads.
        /// </summary>
        private static string? GetText1Part(ref int state, ref int next, ref int branch, MembershipCardData model)
        {
            string? value = model.text1;
            next = 2;
            return value;
        }

        /// <summary>
        /// Stores the value as given. A null or empty string is kept unchanged, and no change
        /// notification is raised.
        /// </summary>
        private static void SetText1Part(ref int state, ref int next, ref int branch, MembershipCardData model, string? value)
        {
            model.text1 = value;
            next = 0;
        }

        /// <summary>
        /// The set and get parts for text2 to text10 follow one pattern: store or read the field,
        /// then reset next to 0.
        /// </summary>
        private static void SetText2Part(ref int state, ref int next, ref int branch, MembershipCardData model, string? value)
        {
            model.text2 = value;
            next = 0;
        }

        /// <summary>
        /// Returns null if text2 was never set.
        /// </summary>
        private static string? GetText2Part(ref int state, ref int next, ref int branch, MembershipCardData model)
        {
            string? value = model.text2;
            next = 0;
            return value;
        }

        private static void SetText3Part(ref int state, ref int next, ref int branch, MembershipCardData model, string? value)
        {
            model.text3 = value;
            next = 0;
        }

        private static string? GetText3Part(ref int state, ref int next, ref int branch, MembershipCardData model)
        {
            string? value = model.text3;
            next = 0;
            return value;
        }

        private static void SetText4Part(ref int state, ref int next, ref int branch, MembershipCardData model, string? value)
        {
            model.text4 = value;
            next = 0;
        }

        private static string? GetText4Part(ref int state, ref int next, ref int branch, MembershipCardData model)
        {
            string? value = model.text4;
            next = 0;
            return value;
        }

        private static void SetText5Part(ref int state, ref int next, ref int branch, MembershipCardData model, string? value)
        {
            model.text5 = value;
            next = 0;
        }

        private static string? GetText5Part(ref int state, ref int next, ref int branch, MembershipCardData model)
        {
            string? value = model.text5;
            next = 0;
            return value;
        }

        private static void SetText6Part(ref int state, ref int next, ref int branch, MembershipCardData model, string? value)
        {
            model.text6 = value;
            next = 0;
        }

        private static string? GetText6Part(ref int state, ref int next, ref int branch, MembershipCardData model)
        {
            string? value = model.text6;
            next = 0;
            return value;
        }

        private static void SetText7Part(ref int state, ref int next, ref int branch, MembershipCardData model, string? value)
        {
            model.text7 = value;
            next = 0;
        }

        private static string? GetText7Part(ref int state, ref int next, ref int branch, MembershipCardData model)
        {
            string? value = model.text7;
            next = 0;
            return value;
        }

        private static void SetText8Part(ref int state, ref int next, ref int branch, MembershipCardData model, string? value)
        {
            model.text8 = value;
            next = 0;
        }

        private static string? GetText8Part(ref int state, ref int next, ref int branch, MembershipCardData model)
        {
            string? value = model.text8;
            next = 0;
            return value;
        }

        private static void SetText9Part(ref int state, ref int next, ref int branch, MembershipCardData model, string? value)
        {
            model.text9 = value;
            next = 0;
        }

        private static string? GetText9Part(ref int state, ref int next, ref int branch, MembershipCardData model)
        {
            string? value = model.text9;
            next = 0;
            return value;
        }

        /// <summary>
        /// Last setter part. Like the rest, it ends with next at 0, so a caller that checks next
        /// sees the same outcome for every setter.
        /// </summary>
        private static void SetText10Part(ref int state, ref int next, ref int branch, MembershipCardData model, string? value)
        {
            model.text10 = value;
            next = 0;
        }

        private static string? GetText10Part(ref int state, ref int next, ref int branch, MembershipCardData model)
        {
            string? value = model.text10;
            next = 0;
            return value;
        }

        /// <summary>
        /// Runs once per type, before the first use of any static part here. An exception thrown
        /// inside it would leave the whole type unusable.
        /// </summary>
        static MembershipCardData() => InitializeStatics();
    }
}
