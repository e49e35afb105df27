using System.Runtime.CompilerServices;

namespace PrinoVex.Models;

/// <summary>
/// The members RangeBooking.Common.cs calls that no file declares: its static initialisers (nothing
/// to set up here), the reset queued on the main thread, and the reset machine's steps in order.
/// </summary>
public partial class RangeBooking
{
    static void CreatorGroupServerSidObjectUser() { }

    /// <summary>The member the booking is for (the range details page's log line).</summary>
    public string MemberName { get; set; } = string.Empty;

    public string RangeTypeDescription => RangeType.ToString();

    /// <summary>Empties the booking (the reset steps below).</summary>
    public void Clear() => knq();

    /// <summary>Returns every field but Cancelled to its empty value (RunOnMainThreadPart queues it).</summary>
    void knq()
    {
        int state = 0, next = 0, branch = 0;
        ResetStateMachine machine = default;
        StartResetPart(ref state, ref next, ref branch, ref machine, this);
    }

    private partial struct ResetStateMachine
    {
        static void StringToHGlobalAnsieventMessage() { }

        public void MoveNext()
        {
            int state = 0, next = 0, branch = 0;
            RangeBooking booking = null;
            DateTime time = default;
            Exception caught = null;
            try
            {
                LoadOwnerPart(ref state, ref next, ref branch, null, ref booking, ref time, ref caught, ref this);
                ResetPart(ref state, ref next, ref branch, null, ref booking, ref time, ref caught, ref this);
            }
            catch (Exception exception)
            {
                FailPart(ref state, ref next, ref branch, exception, ref booking, ref time, ref caught, ref this);
                return;
            }
            CompletePart(ref state, ref next, ref branch, null, ref booking, ref time, ref caught, ref this);
        }

        public void SetStateMachine(IAsyncStateMachine stateMachine)
        {
            int state = 0, next = 0, branch = 0;
            SetStateMachinePart(ref state, ref next, ref branch, ref this, stateMachine);
        }
    }
}
