/*
 * Runs a background loop that takes messages from the "MailboxQueue" database queue one at a time
 * and sends each as an HTML e-mail over SMTP. Before sending, the loop writes each attachment into
 * the PDF folder, and it deletes those files afterwards. StartProcessor starts the loop,
 * ClearAllDelays cuts short its current wait, and MailQueueDepth reports the backlog after every
 * wait. _DelaySend sets the pause between passes: zero after a success, five seconds when the
 * queue is empty, and five seconds longer after each failure, up to five minutes.
 */
using PrinoVex.Helpers;
using PrinoVex.Models;
using PrinoVex.Send;
using PrinoVex.Send.Models;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.ApplicationModel.Communication;
using Microsoft.Maui.Storage;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace PrinoVex.Services;

public class EmailService
{
	private readonly ILogger<EmailService> _Log;

	private Task? _Processor;

	private CancellationTokenSource? _ClearAllDelaysToken;

	private TimeSpan _DelaySend;

	public EmailService(ILogger<EmailService> logger)
	{
		_Log = logger;
		_ClearAllDelaysToken = new CancellationTokenSource();
	}

	public event MailQueueDepthHandler? MailQueueDepth;

	public void StartProcessor(CancellationToken cancellationToken)
	{
		// The engine starts its service on every read; a second pump would send each mail twice.
		if (_Processor is not null) return;
		_Processor = StartProcessing(cancellationToken);
		_Processor.Start();
	}

	internal void ClearAllDelays()
	{
		// Cancelling ends the pending Task.Delay at once, and the fresh source lets later delays
		// wait normally again.
		_ClearAllDelaysToken.Cancel();
		_ClearAllDelaysToken = new CancellationTokenSource();
	}

	private Task StartProcessing(CancellationToken cancellationToken)
	{
		return new Task(async delegate
		{
			int totalBacklog = await App.Engine.Database.GetTotalInQueue("MailboxQueue");
			if (totalBacklog > 0)
			{
				_DelaySend = TimeSpan.Zero;
			}
			// The stop token is checked only here and is not passed to the delay, so a stop
			// request takes effect after the current wait ends.
			while (!cancellationToken.IsCancellationRequested)
			{
				// Five-second steps reach this cap after 60 failures in a row, so the wait never
				// goes above 300 seconds.
				if (_DelaySend > TimeSpan.FromMinutes(5.0))
				{
					_DelaySend = TimeSpan.FromMinutes(5.0);
				}
				try
				{
					await Task.Delay(_DelaySend, _ClearAllDelaysToken.Token);
				}
				catch (TaskCanceledException ex4)
				{
					// A cancelled wait is logged, and the loop then goes straight on to check the
					// queue.
					_Log.LogError(ex4, "Delay in e-mail service was cancelled.", Array.Empty<object>());
				}
				totalBacklog = await App.Engine.Database.GetTotalInQueue("MailboxQueue");
				MailQueueDepth?.Invoke(this, totalBacklog);
				if (totalBacklog <= 0)
				{
					_DelaySend = TimeSpan.FromSeconds(5.0);
					continue;
				}
				GetFirstFromQueueResponse getFirstFromQueueResponse = await QueueHelper.GetFirstFromQueue("MailboxQueue");
				if (!getFirstFromQueueResponse.success)
				{
					continue;
				}
				if (getFirstFromQueueResponse.Message == null)
				{
					continue;
				}
				// A null or empty recipient marks the message as undeliverable, but it is still
				// sent.
				bool invalidAddress = false;
				foreach (string address in getFirstFromQueueResponse.Message.To)
				{
					if (string.IsNullOrEmpty(address))
					{
						invalidAddress = true;
					}
				}
				if (invalidAddress)
				{
					// Blank recipients are removed, the subject and body are marked as an error,
					// and the board addresses are added, so the notice reaches someone.
					getFirstFromQueueResponse.Message.To.RemoveAll(string.IsNullOrEmpty);
					getFirstFromQueueResponse.Message.Subject = "(ZaldaVexAdmnistratie) NIET VERSTUURD!";
					getFirstFromQueueResponse.Message.Body = "<h1>Error<h1><div><p>E-Mail address onbekend.<br>-----------------------------<br></p></div>" + getFirstFromQueueResponse.Message.Body;
					getFirstFromQueueResponse.Message.To.AddRange(await App.Engine.GetBoardEmailAddresses());
				}
				BrivevioEmailMessage brivevioEmailMessage = new BrivevioEmailMessage
				{
					To = getFirstFromQueueResponse.Message.To,
					BodyFormat = EmailBodyFormat.Html,
					Body = getFirstFromQueueResponse.Message.Body,
					Subject = getFirstFromQueueResponse.Message.Subject,
					Bcc = getFirstFromQueueResponse.Message.Bcc
				};
				// Tracks both the attachment writes and the send result. After the first failed
				// write, the remaining files are neither written nor attached, and Send is
				// skipped.
				bool flag = true;
				foreach (string attachment in getFirstFromQueueResponse.Message.Attachments)
				{
					QueueAttachementModel queueAttachementModel;
					if ((queueAttachementModel = JsonConvert.DeserializeObject<QueueAttachementModel>(attachment)) == null)
					{
						continue;
					}
					string fullPath = Path.Combine(Core.Engine.GetPdfPath, queueAttachementModel.FileName);
					try
					{
						if (flag)
						{
							File.WriteAllBytes(fullPath, Convert.FromBase64String(queueAttachementModel.BinaryData));
						}
					}
					catch (Exception ex)
					{
						_Log.LogError(ex, "Error writing attachement to disk. File: {fullPath}", fullPath);
						flag = false;
					}
					if (flag && brivevioEmailMessage.Attachments != null)
					{
						brivevioEmailMessage.Attachments.Add(new EmailAttachment(fullPath));
					}
				}
				if (flag)
				{
					flag = await Send(brivevioEmailMessage);
				}
				// Only files that were attached get deleted here; a file whose write failed is
				// never added to the list.
				if (brivevioEmailMessage.Attachments == null)
				{
					brivevioEmailMessage.Attachments = new List<EmailAttachment>();
				}
				foreach (EmailAttachment emailAttachment in brivevioEmailMessage.Attachments)
				{
					try
					{
						File.Delete(emailAttachment.FullPath);
					}
					catch (Exception ex2)
					{
						_Log.LogError(ex2, "");
					}
				}
				// The item leaves the queue whatever the outcome, and on failure it is re-added
				// below.
				if (!await App.Engine.Database.RemoveFromQueue(getFirstFromQueueResponse.source))
				{
					_Log.LogInformation("Error removing item from the Queue database. ID: {id} ", getFirstFromQueueResponse.source.ID);
				}
				if (flag)
				{
					_DelaySend = TimeSpan.Zero;
					continue;
				}
				// On failure the item is queued again with a higher retry count. For example,
				// three failures in a row make the next wait 15 seconds.
				getFirstFromQueueResponse.MailboxQueue.RetryCount++;
				await App.Engine.Database.AddToQueue(getFirstFromQueueResponse.MailboxQueue);
				_DelaySend += TimeSpan.FromSeconds(5.0);
			}
		});
	}

	private static async Task<bool> Send(BrivevioEmailMessage emailMessage)
	{
		// The boolean returned here decides whether the item is re-queued and whether the wait
		// resets to zero.
		return await new MailEngine().SendMessage(emailMessage, string.Empty, "SMTP");
	}

	public delegate void MailQueueDepthHandler(EmailService source, int count);
}
