/*
 * Scores a password and compares it with a second string through a chain of small step functions
 * that share ref counters. Each routing step writes the number of the next step into state. Each
 * value-producing step instead clears step, or sets it to 13, and returns its result. One chain
 * builds a PasswordValidationModel: it starts at 100, takes 20 off at each Penalize step,
 * subtracts LengthPenalty, records whether the strings are equal and clamps the score at zero.
 * Another chain buckets a length against 20, 16, 12 and 8 and yields 0, 5, 10, 30 or 50.
 */
using System;
using System.Linq;
using PrinoVex.Models;

namespace PrinoVex.Services
{
    internal partial class PasswordValidationService
    {
        private static IntPtr[] handles;

        /// <summary>
        /// A length outcome: it returns 30 and clears step instead of writing state, as every
        /// value-producing step in this class does.
        /// </summary>
        private static int ReturnStateThirty(ref int state, ref int step, ref int spare, ref int length, ref int extra, string text)
        {
            int result = 30;
            step = 0;
            return result;
        }

        /// <summary>
        /// Lengths below 16 go to state 21 and the rest to 19. The returned 0 carries nothing,
        /// since the decision is held in state.
        /// </summary>
        private static int RouteLengthUnder16(ref int state, ref int step, ref int spare, ref int length, ref int extra, string text)
        {
            int result = length < 16 ? 21 : 19;
            state = result;
            return 0;
        }

        /// <summary>
        /// Takes 20 off the score, then picks state 4 if the password has a lowercase letter and 3
        /// if not. The null return marks the model as unfinished.
        /// </summary>
        private static PasswordValidationModel PenalizeAndCheckLower(ref int state, ref int step, ref int spare, ref PasswordValidationModel container, PasswordValidationService service, string password, string challenge)
        {
            container.StrengthScore -= 20;
            int containsLower = (container.ContainsLower ? 1 : 0);
            int result = containsLower * 1 + 3;
            state = result;
            return null;
        }

        /// <summary>
        /// A length outcome: it returns 5 and clears step.
        /// </summary>
        private static int ReturnStateFive(ref int state, ref int step, ref int spare, ref int length, ref int extra, string text)
        {
            int result = 5;
            step = 0;
            return result;
        }

        /// <summary>
        /// Takes 20 off the score, then picks state 8 when a symbol is present and 7 otherwise.
        /// </summary>
        private static PasswordValidationModel PenalizeAndCheckSymbol(ref int state, ref int step, ref int spare, ref PasswordValidationModel container, PasswordValidationService service, string password, string challenge)
        {
            container.StrengthScore -= 20;
            int containsSymbol = (container.ContainsSymbol ? 1 : 0);
            int result = containsSymbol * 1 + 7;
            state = result;
            return null;
        }

        /// <summary>
        /// char.IsUpper follows Unicode categories, so accented capitals count. An empty string
        /// gives false.
        /// </summary>
        private static bool HasUpper(ref int state, ref int step, ref int spare, string text)
        {
            bool result = text.Any(char.IsUpper);
            step = 0;
            return result;
        }

        /// <summary>
        /// Sets IsMatch and hands over to state 11 rather than returning the model, so clamping is
        /// left to a later step.
        /// </summary>
        private static PasswordValidationModel MarkMatch(ref int state, ref int step, ref int spare, ref PasswordValidationModel container, PasswordValidationService service, string password, string challenge)
        {
            container.IsMatch = true;
            state = 11;
            return null;
        }

        /// <summary>
        /// A length outcome: it returns 0 and clears step.
        /// </summary>
        private static int ReturnStateZero(ref int state, ref int step, ref int spare, ref int length, ref int extra, string text)
        {
            int result = 0;
            step = 0;
            return result;
        }

        /// <summary>
        /// Works like ApplyLengthPenalty but takes an extra 20 off first. For example, a score of
        /// 40 with a penalty of 30 ends at -10 here, which a later clamp raises to 0.
        /// </summary>
        private static PasswordValidationModel PenalizeAndApplyLength(ref int state, ref int step, ref int spare, ref PasswordValidationModel container, PasswordValidationService service, string password, string challenge)
        {
            container.StrengthScore -= 20;
            container.StrengthScore -= service.LengthPenalty(password);
            container.Length = password.Length;
            int matchFlag;
            // The == operator does an ordinal, case-sensitive comparison, so "Abc" and "abc" count
            // as different and lead to state 10.
            if (password == challenge)
            {
                matchFlag = 0;
            }
            else
            {
                matchFlag = 1;
            }
            int result = matchFlag * 1 + 9;
            state = result;
            return null;
        }

        /// <summary>
        /// char.IsNumber accepts any Unicode numeric character, such as superscripts and fractions,
        /// not only 0–9.
        /// </summary>
        private static bool HasNumber(ref int state, ref int step, ref int spare, string text)
        {
            bool result = text.Any(char.IsNumber);
            step = 0;
            return result;
        }

        /// <summary>
        /// Stores the length in both length and extra for later routing steps. A 25-character text
        /// gives state 17, and a 10-character text gives 18.
        /// </summary>
        private static int StoreLength(ref int state, ref int step, ref int spare, ref int length, ref int extra, string text)
        {
            int textLength = text.Length;
            length = textLength;
            extra = length;
            int result = (length < 20 ? 1 : 0) * 1 + 17;
            state = result;
            return 0;
        }

        /// <summary>
        /// Finishes the model for unequal strings. It sets IsMatch to false, raises a negative
        /// score to 0 (-15 becomes 0), sets step to 13 and returns the model as the final result.
        /// </summary>
        private static PasswordValidationModel MarkMismatchAndClamp(ref int state, ref int step, ref int spare, ref PasswordValidationModel container, PasswordValidationService service, string password, string challenge)
        {
            container.IsMatch = false;
            container.StrengthScore = ((container.StrengthScore < 0) ? 0 : container.StrengthScore);
            step = 13;
            return container;
        }

        /// <summary>
        /// The same clamp without touching IsMatch, so a true value set earlier by MarkMatch
        /// survives.
        /// </summary>
        private static PasswordValidationModel ClampScore(ref int state, ref int step, ref int spare, ref PasswordValidationModel container, PasswordValidationService service, string password, string challenge)
        {
            container.StrengthScore = ((container.StrengthScore < 0) ? 0 : container.StrengthScore);
            step = 13;
            return container;
        }

        /// <summary>
        /// Takes 20 off the score, then picks state 6 when a number is present and 5 otherwise.
        /// </summary>
        private static PasswordValidationModel PenalizeAndCheckNumber(ref int state, ref int step, ref int spare, ref PasswordValidationModel container, PasswordValidationService service, string password, string challenge)
        {
            container.StrengthScore -= 20;
            int containsNumber = (container.ContainsNumber ? 1 : 0);
            int result = containsNumber * 1 + 5;
            state = result;
            return null;
        }

        private static int ReturnStateFifty(ref int state, ref int step, ref int spare, ref int length, ref int extra, string text)
        {
            int result = 50;
            step = 0;
            return result;
        }

        /// <summary>
        /// char.IsLower is Unicode-aware. An empty string gives false.
        /// </summary>
        private static bool HasLower(ref int state, ref int step, ref int spare, string text)
        {
            bool result = text.Any(char.IsLower);
            step = 0;
            return result;
        }

        /// <summary>
        /// Subtracts the service's LengthPenalty and records Length in UTF-16 code units. It then
        /// routes equal strings to state 9 and unequal ones to 10.
        /// </summary>
        private static PasswordValidationModel ApplyLengthPenalty(ref int state, ref int step, ref int spare, ref PasswordValidationModel container, PasswordValidationService service, string password, string challenge)
        {
            container.StrengthScore -= service.LengthPenalty(password);
            container.Length = password.Length;
            int matchFlag;
            if (password == challenge)
            {
                matchFlag = 0;
            }
            else
            {
                matchFlag = 1;
            }
            int result = matchFlag * 1 + 9;
            state = result;
            return null;
        }

        /// <summary>
        /// Lengths below 12 go to state 24 and the rest to 22.
        /// </summary>
        private static int RouteLengthUnder12(ref int state, ref int step, ref int spare, ref int length, ref int extra, string text)
        {
            int result = length < 12 ? 24 : 22;
            state = result;
            return 0;
        }

        /// <summary>
        /// Lengths below 8 go to state 27 and the rest to 25.
        /// </summary>
        private static int RouteLengthUnder8(ref int state, ref int step, ref int spare, ref int length, ref int extra, string text)
        {
            int result = length < 8 ? 27 : 25;
            state = result;
            return 0;
        }

        /// <summary>
        /// Traced: at length 19 the factor is 0, giving 0*-1+20 = 20. At length 25 it is -1, giving
        /// 1+20 = 21. So lengths under 20 go to 20.
        /// </summary>
        private static int RouteLengthOver20(ref int state, ref int step, ref int spare, ref int length, ref int extra, string text)
        {
            int result = (length < 20 ? 0 : -1) * -1 * 1 + 20;
            state = result;
            return 0;
        }

        /// <summary>
        /// A length outcome: it returns 10 and clears step.
        /// </summary>
        private static int ReturnStateTen(ref int state, ref int step, ref int spare, ref int length, ref int extra, string text)
        {
            int result = 10;
            step = 0;
            return result;
        }

        /// <summary>
        /// The same routing as PenalizeAndCheckLower without the deduction: state 4 with a
        /// lowercase letter, 3 without.
        /// </summary>
        private static PasswordValidationModel CheckLower(ref int state, ref int step, ref int spare, ref PasswordValidationModel container, PasswordValidationService service, string password, string challenge)
        {
            int containsLower = (container.ContainsLower ? 1 : 0);
            int result = containsLower * 1 + 3;
            state = result;
            return null;
        }

        /// <summary>
        /// Routes to state 6 when a number is present and 5 otherwise, leaving the score unchanged.
        /// </summary>
        private static PasswordValidationModel CheckNumber(ref int state, ref int step, ref int spare, ref PasswordValidationModel container, PasswordValidationService service, string password, string challenge)
        {
            int containsNumber = (container.ContainsNumber ? 1 : 0);
            int result = containsNumber * 1 + 5;
            state = result;
            return null;
        }

        /// <summary>
        /// Lengths under 12 give state 26 and the rest 27, the same state that RouteLengthUnder8
        /// picks for lengths under 8.
        /// </summary>
        private static int RouteLengthOver12(ref int state, ref int step, ref int spare, ref int length, ref int extra, string text)
        {
            int result = (length < 12 ? 0 : -1) * -1 * 1 + 26;
            state = result;
            return 0;
        }

        /// <summary>
        /// Replaces the model through the ref parameter, so the caller's variable points at the new
        /// instance. All four character-class flags are filled before any scoring. The routing then
        /// goes to state 2 when an uppercase letter exists and 1 otherwise.
        /// </summary>
        private static PasswordValidationModel InitializeModel(ref int state, ref int step, ref int spare, ref PasswordValidationModel container, PasswordValidationService service, string password, string challenge)
        {
            container = new PasswordValidationModel();
            container.StrengthScore = 100;
            container.ContainsNumber = service.IncludesNumber(password);
            container.ContainsLower = service.IncludesLower(password);
            container.ContainsUpper = service.IncludesUpper(password);
            container.ContainsSymbol = service.IncludesSymbol(password);
            int containsUpper = (container.ContainsUpper ? 1 : 0);
            int result = containsUpper * 1 + 1;
            state = result;
            return null;
        }

        /// <summary>
        /// The new SymbolSearch is stored both in container and in the local variable, so the
        /// caller can see the same instance. The flag is reset before ipw runs on each character,
        /// and for an empty string it stays false.
        /// </summary>
        private static bool ScanForSymbol(ref int state, ref int step, ref int spare, ref PasswordValidationService.SymbolSearch container, string text)
        {
            PasswordValidationService.SymbolSearch search = (container = new PasswordValidationService.SymbolSearch());
            char[] array = text.ToCharArray();
            search.containsSymbol = false;
            Array.ForEach(array, new Action<char>(search.ipw));
            bool result = search.containsSymbol;
            step = 0;
            return result;
        }

        /// <summary>
        /// Lengths under 16 give state 23 and the rest 24.
        /// </summary>
        private static int RouteLengthOver16(ref int state, ref int step, ref int spare, ref int length, ref int extra, string text)
        {
            int result = (length < 16 ? 0 : -1) * -1 * 1 + 23;
            state = result;
            return 0;
        }

        /// <summary>
        /// Routes to state 8 when a symbol is present and 7 otherwise, without any deduction.
        /// </summary>
        private static PasswordValidationModel CheckSymbol(ref int state, ref int step, ref int spare, ref PasswordValidationModel container, PasswordValidationService service, string password, string challenge)
        {
            int containsSymbol = (container.ContainsSymbol ? 1 : 0);
            int result = containsSymbol * 1 + 7;
            state = result;
            return null;
        }

        /// <summary>
        /// Runs once, before the class is first used.
        /// </summary>
        static PasswordValidationService()
        {
            PasswordValidationService.ApplicationStateDispositionResetAbort();
        }

        private sealed partial class SymbolSearch
        {
            /// <summary>
            /// Reset by ScanForSymbol before each scan and only ever set to true by MarkSymbol, so
            /// it answers whether any scanned character counted as a symbol.
            /// </summary>
            public bool containsSymbol;

            private static IntPtr[] handles;

            /// <summary>
            /// Clears step only and leaves containsSymbol as it is.
            /// </summary>
            private static void ResetStep(ref int state, ref int step, ref int spare, char character, PasswordValidationService.SymbolSearch search)
            {
                step = 0;
            }

            /// <summary>
            /// Letters and digits give state 3, and anything else, such as '!' or a space, gives 2.
            /// For example, 'a' leads to 3 and '#' leads to 2.
            /// </summary>
            private static void RouteLetterOrDigit(ref int state, ref int step, ref int spare, char character, PasswordValidationService.SymbolSearch search)
            {
                int result = (char.IsLetterOrDigit(character) ? 1 : 0) * 1 + 2;
                state = result;
            }

            /// <summary>
            /// The flag is never set back to false here, so one matching character is enough for
            /// the whole scan.
            /// </summary>
            private static void MarkSymbol(ref int state, ref int step, ref int spare, char character, PasswordValidationService.SymbolSearch search)
            {
                search.containsSymbol = true;
                step = 0;
            }

            static SymbolSearch()
            {
                ISTOREENUMASSEMBLIESFLAGMATCHSERVICINGgetCalendarWeekRule();
            }
        }
    }
}
