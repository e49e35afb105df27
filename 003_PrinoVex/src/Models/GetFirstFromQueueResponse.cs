/*
 * Holds the outcome of taking the first item from a queue: a success flag together with the queue
 * row, the mail and the mailbox entry, which the public properties read and write directly. Each
 * field also has a static Get or Set helper. The helper takes the instance as an explicit
 * argument, reports a code through the ref next parameter, and leaves state and flags untouched.
 */
using PrinoVex.Database.Models;
using PrinoVex.Send.Models;

namespace PrinoVex.Models;

internal partial class GetFirstFromQueueResponse {
	/// <summary>
	/// The only field without a public property, so outside the helpers it is reached through the
	/// field itself.
	/// </summary>
	internal bool success;
	private Queue queue;
	private QueueEmailMessageModel emailMessage;
	private MailboxQueue mailboxQueue;
	private static nint[] staticMethodTable;

	/// <summary>
	/// Returns the stored entry as it is, with no null check, and resets next to 0, as every helper
	/// here does except GetSuccess.
	/// </summary>
	private static MailboxQueue GetMailboxQueue(ref int state, ref int next, ref int flags, GetFirstFromQueueResponse response) {
		MailboxQueue result = response.mailboxQueue;
		next = 0;
		return result;
	}

	private static void SetEmailMessage(ref int state, ref int next, ref int flags, GetFirstFromQueueResponse response, QueueEmailMessageModel value) {
		response.emailMessage = value;
		next = 0;
	}

	/// <summary>
	/// The one helper that reports 2 through next instead of 0.
	/// </summary>
	private static bool GetSuccess(ref int state, ref int next, ref int flags, GetFirstFromQueueResponse response) {
		bool result = response.success;
		next = 2;
		return result;
	}

	/// <summary>
	/// Stores the value and leaves the other three fields as they were, so a false flag can sit
	/// beside a filled queue, message or mailbox entry.
	/// </summary>
	private static void SetSuccess(ref int state, ref int next, ref int flags, GetFirstFromQueueResponse response, bool value) {
		response.success = value;
		next = 0;
	}

	private static void SetQueue(ref int state, ref int next, ref int flags, GetFirstFromQueueResponse response, Queue value) {
		response.queue = value;
		next = 0;
	}

	private static void SetMailboxQueue(ref int state, ref int next, ref int flags, GetFirstFromQueueResponse response, MailboxQueue value) {
		response.mailboxQueue = value;
		next = 0;
	}

	private static QueueEmailMessageModel GetEmailMessage(ref int state, ref int next, ref int flags, GetFirstFromQueueResponse response) {
		QueueEmailMessageModel result = response.emailMessage;
		next = 0;
		return result;
	}

	private static Queue GetQueue(ref int state, ref int next, ref int flags, GetFirstFromQueueResponse response) {
		Queue result = response.queue;
		next = 0;
		return result;
	}

	static GetFirstFromQueueResponse() => InitializeStatics();

	/// <summary>The type's one-time set-up; it has nothing to prepare.</summary>
	private static void InitializeStatics() { }

	/// <summary>The queue row the item was read from.</summary>
	public Queue source { get => queue; set => queue = value; }

	/// <summary>The mail the item carries.</summary>
	public QueueEmailMessageModel Message { get => emailMessage; set => emailMessage = value; }

	/// <summary>The decrypted mailbox entry of the item.</summary>
	public MailboxQueue MailboxQueue { get => mailboxQueue; set => mailboxQueue = value; }
}
