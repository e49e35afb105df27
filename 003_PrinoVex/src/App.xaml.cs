/*
 * A .NET MAUI application class that sets up logging, loads the club name from Settings.json,
 * registers navigation routes and creates the main window. A power monitor's suspend and resume
 * events are routed into the same OnSleep and OnResume overrides the platform calls. Those
 * handlers, like OnStart, act only once the admin database file exists and the engine's licence
 * check passes; they then resume or sleep the engine's volatile data and message queue. The engine
 * starts on the window's first activation. It stops, and handlers are unhooked, when the window is
 * destroyed on Android or Windows.
 */
using System.IO;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Microsoft.Extensions.Logging;
using PrinoVex.Core;
using PrinoVex.Helpers;

namespace PrinoVex
{
	public partial class App : Application
	{
		#region Initialize Application

		private readonly PowerMonitorHelper _PowerMonitorHelper;
		/// <summary>
		/// One static engine, built once for the type with the current time, is shared by every App
		/// instance and reached through the Engine property.
		/// </summary>
		private static readonly Engine _engine = new(DateTime.Now);
		private readonly ILogger<App> _Log;
		private MainWindow? _AppMainWindow;
		/// <summary>
		/// Activated fires whenever the window gains focus, so this flag makes StartApplication run
		/// only on the first activation.
		/// </summary>
		private bool _EngineStarted;

		internal static Engine Engine => _engine;

		/// <summary>
		/// The logger factory the app was built with; pages and controls create their loggers
		/// from it.
		/// </summary>
		public static ILoggerFactory Logger { get; private set; } = null!;

		public App(ILogger<App> logger, ILoggerFactory loggerFactory, PowerMonitorHelper powerMonitorHelper)
		{
			InitializeComponent();

			_Log = logger;
			_Log.LogCritical($"App constructor called.");

			Logger = loggerFactory;
			Engine.SetLogFactory(loggerFactory);

			JsonLoadSettings();

			// The pages LoginPage opens by route (Views/LoginPage.xaml.cs, Routing.GoToAsync).
			Microsoft.Maui.Controls.Routing.RegisterRoute("AttendanceKioskPage", typeof(TrainingRegister.SignInOutPage));
			Microsoft.Maui.Controls.Routing.RegisterRoute("FinancialManagementPage", typeof(FinancialManagement.FinancePage));
			Microsoft.Maui.Controls.Routing.RegisterRoute("MemberPage", typeof(Views.MemberPage));
			Microsoft.Maui.Controls.Routing.RegisterRoute("HomePage", typeof(Views.LandingPage));
			Microsoft.Maui.Controls.Routing.RegisterRoute("SettingsPage", typeof(Settings.SettingsPage));

			_PowerMonitorHelper = powerMonitorHelper;
			// A system suspend or resume therefore runs the same gating logic as the app's own
			// sleep and resume.
			_PowerMonitorHelper.SuspendingHandler = () => OnSleep();
			_PowerMonitorHelper.ResumingHandler = () => OnResume();

			if (Current != null) Current.UserAppTheme = AppTheme.Light;

			// The pages LoginPage's area routing opens (Routing.GoToAsync), one route each.
			Microsoft.Maui.Controls.Routing.RegisterRoute("DisplayGunCagePage", typeof(GunCageDisplay.StartPage));
			Microsoft.Maui.Controls.Routing.RegisterRoute("WeaponsManagementPage", typeof(WeaponsManagement.WeaponsManagementPage));
			Microsoft.Maui.Controls.Routing.RegisterRoute("CanteenPage", typeof(Canteen.CanteenPage));
			Microsoft.Maui.Controls.Routing.RegisterRoute("SytarexPage", typeof(SYTAREX.SytarexScoresPage));
			// The kiosk mode is the attendance kiosk; a workstation's page is the home page.
			Microsoft.Maui.Controls.Routing.RegisterRoute("KioskModePage", typeof(TrainingRegister.SignInOutPage));
			Microsoft.Maui.Controls.Routing.RegisterRoute("WorkstationPage", typeof(Views.LandingPage));
		}

		public static Page Page
		{
			get
			{
				// Falls back to a new empty Page, so callers never receive null even before any
				// window exists.
				if (Current != null && Current.Windows.Count > 0 && Current.Windows[0].Page != null) return Current.Windows[0].Page!; // this points to the current visible page
				else return new Page(); // normally not reach here
			}
		}

		protected override Window CreateWindow(IActivationState? activationState)
		{
			_ = Engine; // create class instance to receive first update

			_AppMainWindow = new MainWindow();
			_AppMainWindow.Activated += Window_Activated;
			_AppMainWindow.Destroying += Window_Destroying;
			return _AppMainWindow;
		}

#pragma warning disable IL2026
		private static void JsonLoadSettings()
		{
			string SettingsPath = Path.Combine(Engine.GetBrivevioPath, "Settings.json");

			var Item = new Models.Settings();
			// With no file, Name becomes NO_NAME. If the file deserializes to null, a fresh
			// Settings is used and its default Name is copied instead.
			if (File.Exists(SettingsPath)) Item = Newtonsoft.Json.JsonConvert.DeserializeObject<Models.Settings>(File.ReadAllText(SettingsPath)) ?? new();
			
			else Item.Name = "NO_NAME";

			Engine.ClubSettings.Name = Item.Name;
		}
#pragma warning restore IL2026

		#endregion

		#region Application LifeCycle Handlers

		/// <summary>
		/// Static and set only by SetShuttingDown, never cleared; only OnResume reads it.
		/// </summary>
		private static bool _IsShuttingDown = false;

		public static void SetShuttingDown()
		{
			_IsShuttingDown = true;
		}

		/// <summary>
		/// Shuts the application down through the engine (the sync servers first).
		/// </summary>
		public Task ShutdownApplication() => Engine.ShutdownApplication();

		/// <summary>
		/// Ends the application through the engine's shutdown (Engine.ShutdownApp once its final
		/// tasks are done).
		/// </summary>
		public static void ShutDown() => Engine.ShutdownApplication().Forget();

		/// <summary>
		/// A short notice to the user (a toast) while the app closes.
		/// </summary>
		public static Task ShowNotification(string message) => CommunityToolkit.Maui.Alerts.Toast.Make(message).Show();

		public static async void ExitApplication()
		{
			// The pop to root is queued on the main thread and not awaited. On Windows the first
			// window closes ten seconds later; other platforms quit at once.
			MainThread.BeginInvokeOnMainThread(async () => await Page.Navigation.PopToRootAsync());

			if (DeviceInfo.Platform == DevicePlatform.WinUI)
			{
				await Task.Delay(TimeSpan.FromSeconds(10));
				MainThread.BeginInvokeOnMainThread(() => Current?.CloseWindow(Current.Windows[0]));
			}
			else Current?.Quit();
		}

		protected override void OnStart()
		{
			// A missing admin database is treated as a first install, so nothing is resumed.
			if (File.Exists(Path.Combine(Engine.GetBrivevioPath, "BrivevioAdmin.db3")) == false)
			{
				if (_Log.IsEnabled(LogLevel.Information)) _Log.LogInformation($"first time install.");
				return;
			}

			// Blocks synchronously on the asynchronous licence check through Result.
			if (Engine.IsLicenseValid().Result == false)
			{
				if (_Log.IsEnabled(LogLevel.Information)) _Log.LogInformation($"first time install or comms password not set.");
				return;
			}

			// Only volatile data resumes at start; the message queue is started in OnResume, not
			// here.
			Engine.VolatileData.Resume();
		}

		protected override async void OnResume()
		{
			if (_IsShuttingDown)
			{
				if (_Log.IsEnabled(LogLevel.Information)) _Log.LogWarning($"App is shutting down, OnResume will not execute.");
				return;
			}

			if (_Log.IsEnabled(LogLevel.Information)) _Log.LogInformation($"App OnResume called.");

			// Same first-install gate as OnStart and OnSleep, so sleep and resume do nothing until
			// the database file exists.
			if (File.Exists(Path.Combine(Engine.GetBrivevioPath, "BrivevioAdmin.db3")) == false)
			{
				_Log.LogInformation($"first time install.");
				return;
			}

			// Volatile data and the message queue resume together, mirroring OnSleep, which puts
			// both to sleep.
			if (await Engine.IsLicenseValid())
			{
				Engine.VolatileData.Resume();
				Engine.MessageQueue.Start();
			}
		}

		protected override async void OnSleep()
		{
			if (_Log.IsEnabled(LogLevel.Information)) _Log.LogInformation($"App OnSleep called.");

			if (File.Exists(Path.Combine(Engine.GetBrivevioPath, "BrivevioAdmin.db3")) == false)
			{
				if (_Log.IsEnabled(LogLevel.Information)) _Log.LogInformation($"first time install.");
				return;
			}

			if (await Engine.IsLicenseValid())
			{
				Engine.VolatileData.Sleep();
				await Engine.MessageQueue.Suspend(false);
			}
		}

		private async void Window_Activated(object? sender, EventArgs e)
		{
			if (sender is not Window Window) return;

			// The window is forced to a fixed 1368 by 912 size on every activation. The empty
			// dispatch yields to the dispatcher queue before the position is computed.
			Window.Width = 1368;
			Window.Height = 912;
			await Window.Dispatcher.DispatchAsync(() => { });

			// set the new window position to the center
			double displayWidth = DeviceDisplay.Current.MainDisplayInfo.Width / DeviceDisplay.Current.MainDisplayInfo.Density;
			double displayHeight = DeviceDisplay.Current.MainDisplayInfo.Height / DeviceDisplay.Current.MainDisplayInfo.Density;

			Window.X = (displayWidth - Window.Width) / 2;
			Window.Y = (displayHeight - Window.Height) / 2;

			if (_EngineStarted == false)
			{
				Engine.StartApplication();
				_EngineStarted = true;
			}
		}

		/// <summary>
		/// Lets go of the window and power events once the main window is gone.
		/// </summary>
		private void CleanUp()
		{
			if (_AppMainWindow is not null)
			{
				_AppMainWindow.Activated -= Window_Activated;
				_AppMainWindow.Destroying -= Window_Destroying;
			}
			// Clearing both handlers stops the power monitor from calling OnSleep or OnResume on
			// this App afterward.
			_PowerMonitorHelper.SuspendingHandler = null;
			_PowerMonitorHelper.ResumingHandler = null;
		}

		private void Window_Destroying(object? sender, EventArgs e)
		{
			// Only Android and Windows dispose the window, stop the engine without awaiting it,
			// and unhook events; on other platforms destroying the window does nothing here.
			if (DeviceInfo.Platform == DevicePlatform.Android || DeviceInfo.Platform == DevicePlatform.WinUI)
			{
				_AppMainWindow?.Dispose();
				Engine.Stop().Forget();
				CleanUp();
			}
		}

		#endregion
	}
}
