/*
 * Carries a payment's outcome to event handlers as a status value plus two flags: one for a paid
 * payment and one for a payment that ended unpaid. The public properties and the private static
 * Get/Set helpers read and write the same three fields, so a value written through one path is
 * seen through the other. Each helper takes the instance explicitly as target and writes a code
 * into next. That code is 0 for all helpers except GetStatus, which writes 2.
 */
using System;

namespace PrinoVex.PaymentProcessor
{
    public partial class MollieIDealEventArgs : EventArgs
    {
        private EnumPaymentStatus status;

        private bool isPaid;

        /// <summary>
        /// Backs Terminated, so GetIsHandled and SetIsHandled read and write the same value as that
        /// property.
        /// </summary>
        private bool isHandled;

        private static nint[] stubs;

        /// <summary>
        /// Runs once, before the first static member access or the first instance is created.
        /// </summary>
        static MollieIDealEventArgs() => ToFourDigitYearBeginFinallyBlock();

        /// <summary>The type's one-time set-up; it has nothing to prepare.</summary>
        private static void ToFourDigitYearBeginFinallyBlock() { }

        /// <summary>The payment's status as the payment service reported it.</summary>
        public EnumPaymentStatus Status { get => status; set => status = value; }

        /// <summary>Whether the payment was paid.</summary>
        public bool PaymentCompleted { get => isPaid; set => isPaid = value; }

        /// <summary>Whether the payment has ended (failed, expired or cancelled) without being paid.</summary>
        public bool Terminated { get => isHandled; set => isHandled = value; }
        /// <summary>
        /// Stores the Terminated flag on the given instance and resets next to 0.
        /// </summary>
        private static void SetIsHandled(ref int state, ref int next, ref int step, MollieIDealEventArgs target, bool value)
        {
            target.isHandled = value;
            next = 0;
        }

        private static bool GetIsPaid(ref int state, ref int next, ref int step, MollieIDealEventArgs target)
        {
            var result = target.isPaid;
            next = 0;
            return result;
        }

        private static void SetIsPaid(ref int state, ref int next, ref int step, MollieIDealEventArgs target, bool value)
        {
            target.isPaid = value;
            next = 0;
        }

        /// <summary>
        /// Unlike every other helper in this class, writes 2 into next rather than 0.
        /// </summary>
        private static EnumPaymentStatus GetStatus(ref int state, ref int next, ref int step, MollieIDealEventArgs target)
        {
            var result = target.status;
            next = 2;
            return result;
        }

        private static bool GetIsHandled(ref int state, ref int next, ref int step, MollieIDealEventArgs target)
        {
            var result = target.isHandled;
            next = 0;
            return result;
        }

        private static void SetStatus(ref int state, ref int next, ref int step, MollieIDealEventArgs target, EnumPaymentStatus value)
        {
            target.status = value;
            next = 0;
        }
    }
}
