/*
 * Keeps in-memory app state: a login that lapses 120 minutes after LoginDateTime, and start-page
 * popup flags driven by timed events stored in App.Engine.Database. Sleep and Resume shift
 * LoginDateTime so that a suspended session lapses shortly unless it is resumed in time. The
 * constructor seeds missing timed-event rows and evaluates them on a background task, and
 * CheckAllowed and the timer handler re-run that evaluation. The Reset methods mark an event as
 * shown now and clear its flag, and SetStartPagePopupType chooses which one ResetStartPagePopup
 * resets.
 */
using PrinoVex.Database.Models;
using System;
using System.Collections.Frozen;
using System.Collections.Generic;
using System.Timers;
using static PrinoVex.Models.VolatileDataModel;

namespace PrinoVex.Models
{
	/// <summary>
	/// The engine's view of the volatile data (Engine.GetVolatileData).
	/// </summary>
	public interface IVolatileData
	{
		bool IsLoggedIn { get; set; }
	}

	public class VolatileDataModel : IVolatileData
	{
		public delegate void ResumeApp(object source, EventArgs args);
		/// <summary>
		/// Raised by Update with a null sender and null args, so handlers must not rely on either.
		/// </summary>
		public event ResumeApp? OnUpdate;

		public enum eTimedEvents : int
		{
			NotDefined = 0,
			ShowPopupDataPrivacy = 1,
			ShowPopupDataCleaning = 2,
			ShowOptInNewsLetter = 3,
			AskForAndroidReview = 4,
		}

		private readonly System.Timers.Timer CheckTimedEventsTimer;
		private readonly List<Task> CheckTimedEventsTasks;

		private bool _IsLoggedIn;
		private DateTime _LoginDateBeforeSleep;
		private bool _ShowPopupDataPrivacy;
		private bool _ShowPopupCleanData;
		/// <summary>
		/// Session length in minutes, used by the IsLoggedIn getter and by Sleep.
		/// </summary>
		private readonly double _maxLoginTime = 120D;
		private bool _AskForAndroidReview;

		public DateTime LoginDateTime { get; set; }
		public bool CheckAllPassed { get; set; }

		public void Update()
		{
			if (OnUpdate != null)
				OnUpdate(null, null);
		}
		/// <summary>
		/// If the session survived the sleep window, this puts back the pre-sleep login time;
		/// otherwise it restarts the clock from now.
		/// </summary>
		public void Resume()
		{
			if (IsLoggedIn)
			{
				LoginDateTime = _LoginDateBeforeSleep;
			}
			else
			{
				LoginDateTime = DateTime.Now;
			}
		}
		/// <summary>
		/// Sets LoginDateTime to now minus 115 minutes, so the getter's 120-minute test expires the
		/// session 5 minutes after sleeping unless Resume runs first.
		/// </summary>
		public void Sleep()
		{
			_LoginDateBeforeSleep = LoginDateTime;

			LoginDateTime = DateTime.Now.AddMinutes(-_maxLoginTime + 5);
		}


		public bool IsLoggedIn
		{
			// Only setting true stamps LoginDateTime; setting false leaves the timestamp
			// unchanged.
			set
			{
				_IsLoggedIn = value;

				if (_IsLoggedIn)
				{
					LoginDateTime = DateTime.Now;
				}
			}
			get
			{
				// Expiry is applied lazily on read, and once cleared the flag stays false until
				// true is set again.
				if (LoginDateTime <= DateTime.Now.AddMinutes(-_maxLoginTime))
				{
					_IsLoggedIn = false;
				}

				return _IsLoggedIn;
			}
		}

		public VolatileDataModel()
		{
			// Fires every 60 seconds while enabled, but it is created disabled here.
			CheckTimedEventsTimer = new System.Timers.Timer(60000)
			{
				AutoReset = true,
				Enabled = false
			};

			CheckTimedEventsTasks = [];
			// Seeds the rows before checking them, so a fresh database raises every seeded popup
			// flag straight away.
			CheckTimedEventsTasks.Add(Task.Run(async () =>
			{
				await BuildTimedEvents();
				await CheckTimedEvents();
			}));

			if (CheckTimedEventsTimer is not null)
				CheckTimedEventsTimer.Elapsed += CheckTimedEventsTimer_Elapsed;
		}

		public eTimedEvents StartPagePopupType { get; set; }

		public void SetStartPagePopupType(eTimedEvents popupType)
		{
			StartPagePopupType = popupType;
		}
		public void ResetStartPagePopup()
		{
			switch (StartPagePopupType)
			{
				case eTimedEvents.ShowPopupDataPrivacy:
					ResetPopupDataPrivacy();
					break;
				case eTimedEvents.ShowPopupDataCleaning:
					ResetPopupCleanData();
					break;
				case eTimedEvents.ShowOptInNewsLetter:
					// The newsletter event has no stored flag, so there is nothing to reset.
					break;
				case eTimedEvents.AskForAndroidReview:
					ResetAskForAndroidReview();
					break;
			}
		}
		public async void ResetPopupDataPrivacy()
		{
			var te = await App.Engine.Database.GetTimedEvent(eTimedEvents.ShowPopupDataPrivacy);
			// Rebuilds the seed rows when this event is missing, then reads it again before
			// stamping it.
			if (te is null)
			{
				await BuildTimedEvents();
				te = await App.Engine.Database.GetTimedEvent(eTimedEvents.ShowPopupDataPrivacy);
			}

			te.EventLastShown = DateTime.Now;
			await App.Engine.Database.SaveTimedEvent(te);

			// The flag is cleared only after the save has been awaited.
			ShowPopupDataPrivacy = false;
		}
		public async void ResetPopupCleanData()
		{
			var te = await App.Engine.Database.GetTimedEvent(eTimedEvents.ShowPopupDataCleaning);
			if (te is null)
			{
				await BuildTimedEvents();
				te = await App.Engine.Database.GetTimedEvent(eTimedEvents.ShowPopupDataCleaning);
			}

			te.EventLastShown = DateTime.Now;
			await App.Engine.Database.SaveTimedEvent(te);

			ShowPopupCleanData = false;
		}
		public async void ResetAskForAndroidReview()
		{
			var te = await App.Engine.Database.GetTimedEvent(eTimedEvents.AskForAndroidReview);
			if (te is null)
			{
				await BuildTimedEvents();
				te = await App.Engine.Database.GetTimedEvent(eTimedEvents.AskForAndroidReview);
			}

			te.EventLastShown = DateTime.Now;
			await App.Engine.Database.SaveTimedEvent(te);

			AskForAndroidReview = false;
		}

		public bool AskForAndroidReview
		{
			set { _AskForAndroidReview = value; }
			get { return _AskForAndroidReview; }
		}
		public bool ShowPopupDataPrivacy
		{
			set { _ShowPopupDataPrivacy = value; }
			get { return _ShowPopupDataPrivacy; }
		}
		public bool ShowPopupCleanData
		{
			set { _ShowPopupCleanData = value; }
			get { return _ShowPopupCleanData; }
		}


		public void CheckAllowed()
		{
			// Removes at most one completed task per call, because of the break.
			for (int i = 0; i < CheckTimedEventsTasks.Count; i++)
			{
				if (CheckTimedEventsTasks[i].IsCompleted)
				{
					CheckTimedEventsTasks.RemoveAt(i--);
					break;
				}
			}

			// With no pending task left, this queues a fresh evaluation without rebuilding the
			// seed rows.
			if (CheckTimedEventsTasks.Count == 0)
			{
				CheckTimedEventsTasks.Add(Task.Run(async () => await CheckTimedEvents()));
			}

			if (CheckTimedEventsTasks[0].Status == TaskStatus.Created)
				CheckTimedEventsTasks[0].Start();
		}
		private async Task CheckTimedEvents()
		{
			var timedEvents = await App.Engine.Database.GetTimedEvents();

			foreach (var te in timedEvents)
			{
				// MaxAge is negative, so with -180 days this is true when the event was last shown
				// more than 180 days ago. The DateTime(0) seed value is always older than that.
				if (te.EventLastShown < DateTime.Now.Add(te.MaxAge))
				{
					switch (te.EventID)
					{
						case eTimedEvents.ShowPopupDataPrivacy:
							ShowPopupDataPrivacy = true;
							break;
						case eTimedEvents.ShowPopupDataCleaning:
							ShowPopupCleanData = true;
							break;
						case eTimedEvents.ShowOptInNewsLetter:
							break;
						case eTimedEvents.AskForAndroidReview:
							AskForAndroidReview = true;
							break;
					}
				}
			}
		}

		/// <summary>
		/// Covers three event types; the newsletter event is never seeded.
		/// </summary>
		private async Task BuildTimedEvents()
		{
			await CreateTimedEvent(eTimedEvents.ShowPopupDataPrivacy, 180);
			await CreateTimedEvent(eTimedEvents.ShowPopupDataCleaning, 180);
			await CreateTimedEvent(eTimedEvents.AskForAndroidReview, 180);
		}

		private async Task<TimedEvents?> CreateTimedEvent(eTimedEvents eventType, int recuranceInDays)
		{
			var te = await App.Engine.Database.GetTimedEvent(eventType);
			if (te is null)
			{
				// Stores the recurrence as a negative span so that CheckTimedEvents can add it to
				// now.
				var item = new TimedEvents { EventID = eventType, EventLastShown = new DateTime(0), MaxAge = TimeSpan.FromDays(-recuranceInDays) };
				te = await App.Engine.Database.SaveTimedEvent(item);
			}

			return te;
		}

		private void CheckTimedEventsTimer_Elapsed(object? sender, ElapsedEventArgs e)
		{
			// Cleared here but never set true in this class.
			CheckAllPassed = false;

			var orphanTask = Task.Run(CheckTimedEvents);

			// Wait for up to 5 seconds for the orphan() task to complete.
			try
			{
				// Any exception from the wait is swallowed, and after 5 seconds the check keeps
				// running unobserved.
				orphanTask.Wait(5000);
			}
			catch (Exception)
			{
			}

			// Trims from the front, since i-- and i++ keep i at 0. With 13 tasks, the first 3 are
			// removed.
			if (CheckTimedEventsTasks.Count > 10)
			{
				for (int i = 0; i < CheckTimedEventsTasks.Count; i++)
				{
					if (CheckTimedEventsTasks.Count <= 10)
						break;

					CheckTimedEventsTasks.RemoveAt(i--);
				}
			}

		}
	}
}
