/*
 * Generates a contribution letter PDF for each member and queues an e-mail carrying it in the
 * database. Run walks the members in order from the first one, picking the member or guest report
 * by membership type. Each message is built and queued in its own task so the walk can continue.
 * Run raises StatusUpdate with progress text, waits for every queuing task, then clears the e-mail
 * service's delays.
 */
using PrinoVex.Database.Models;
using PrinoVex.Models;
using PrinoVex.PdfReports;
using PrinoVex.Send.Models;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.ApplicationModel.Communication;
using Microsoft.Maui.Storage;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net.Mail;

namespace PrinoVex.Send
{
	internal class SendContribution
	{
		public delegate void StatusUpdateHandler(SendContribution source, string status);

		public event StatusUpdateHandler? StatusUpdate;
		private readonly ILogger<SendContribution> _Log = App.Engine.LogFactory.CreateLogger<SendContribution>();

		public async Task Run()
		{
			// Holds BCC addresses, not log lines; the same list is assigned to every message's
			// Bcc.
			var logger = new List<string>();
			var memberCount = await App.Engine.Database.GetMemberCount();
			var counter = 1;
			List<Task> mailTasks = [];

			var bccmailServiceSettingsJson = await App.Engine.Database.LoadSetting(nameof(BccMailServicesSettings));
			if (Guid.Empty != bccmailServiceSettingsJson.RowGuid)
			{
				var bccmailServicesSettings = JsonConvert.DeserializeObject<BccMailServicesSettings>(bccmailServiceSettingsJson.Value);
				if (!string.IsNullOrWhiteSpace(bccmailServicesSettings?.BccAddress))
					logger.Add(bccmailServicesSettings.BccAddress);
			}

			var shooter = await App.Engine.Database.LoadFirstMember(false);
			if (shooter != null)
			{
				StatusUpdate?.Invoke(this, "Voorbereiden...");
				do
				{
					var member = await MemberData.Convert(shooter);
					PdfResult result;
					// These three membership values get the member letter; any other value gets
					// the guest letter.
					if (new[] { "aspirant", "inschrijf", "hoofdlid" }.Contains(member.S_Lid))
					{
						result = await PdfReports.ContributionMembers.Generate(member, member.S_Lid);
					}
					else
					{
						result = await PdfReports.ContributionGuests.Generate(member, member.S_Lid);
					}

					#region wait for all mails to send and other tasks to complete
					// The task is created cold and unwrapped before Start, so the list holds a
					// task that finishes only when the async queuing work does.
					System.Threading.Tasks.Task<System.Threading.Tasks.Task> newTask = new(async () =>
					{
						var tussenvoegsel = string.Empty;
						if (string.IsNullOrWhiteSpace(member.Tussenv))
							tussenvoegsel = " ";
						else
							tussenvoegsel += " " + member.Tussenv + " ";
						// Roepnaam "Jan", Tussenv "van", Naam "Dijk" gives "Jan van Dijk"; a blank
						// Tussenv gives "Jan Dijk".
						var name = member.Roepnaam + tussenvoegsel + member.Naam;

						var message = new BrivevioEmailMessage
						{
							Subject = "Contributie Schietvereniging Voorbeeld " + (DateTime.Now.Year + 1),
							Body = "Geachte " + name + ",<br><br>Toegevoegd uw contributiebrief voor " + (DateTime.Now.Year + 1) + "<br><br>Met vriendelijk groet, <br>Secretaris Schietvereniging Voorbeeld",
							To = new List<string> { member.E_Mail },
							BodyFormat = EmailBodyFormat.Html,
							Bcc = logger
						};
						message.Attachments?.Add(new EmailAttachment(result.FileFolderPath));

						var queueMessage = new QueueEmailMessageModel
						{
							To = message.To,
							Body = message.Body,
							Subject = message.Subject,
							Bcc = message.Bcc
						};

						// Guarantees a non-null list for the loop, since the earlier Add was
						// skipped when Attachments was null.
						message.Attachments ??= new List<EmailAttachment>();
						foreach (var attachment in message.Attachments)
						{
							try
							{
								queueMessage.Attachments.Add(JsonConvert.SerializeObject(new QueueAttachementModel
								{
									FileName = attachment.FileName,
									BinaryData = Convert.ToBase64String(File.ReadAllBytes(attachment.FullPath))
								}));
								// The PDF file is removed once its bytes are read; if reading
								// fails, the attachment is left out and only the error is logged.
								File.Delete(attachment.FullPath);
							}
							catch (Exception ex)
							{
								_Log.LogError(ex, "Error whiles sending the contribution e-mail messages.");
							}
						}

						var json = JsonConvert.SerializeObject(queueMessage);
						await App.Engine.Database.AddToQueue(new MailboxQueue { Data = json });
					});
					mailTasks.Add(newTask.Unwrap());
					newTask.Start();
					#endregion wait for all mails to send and other tasks to complete

					// Fetches the member after this Lid_nr; an ID of 0 ends the loop.
					shooter = await App.Engine.Database.GetNextMember(member.Lid_nr, false);
					member.Dispose();
					StatusUpdate?.Invoke(this, counter + "/" + memberCount);
					counter++;
				}
				while (shooter.ID != 0);
			}

			StatusUpdate?.Invoke(this, "Wait to complete.");
			// Blocks the calling thread until every queued message is stored.
			System.Threading.Tasks.Task.WaitAll([.. mailTasks]);
			App.Engine.EmailService.ClearAllDelays();
		}
	}
}
