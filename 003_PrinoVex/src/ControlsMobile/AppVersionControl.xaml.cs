using System;
#if WINDOWS
using Microsoft.UI;
using Microsoft.UI.Windowing;
using WinRT.Interop;
#endif

using Microsoft.Maui;
using Microsoft.Maui.Controls;

namespace PrinoVex.ControlsMobile;

public partial class AppVersionControl : ContentView
{
	//==========
	// Properties

	public static readonly BindableProperty AppVersionProperty = BindableProperty.Create(nameof(AppVersion), typeof(string), typeof(AppVersionControl), string.Empty, BindingMode.TwoWay);

	public string AppVersion
	{
		get => (string)GetValue(AppVersionProperty);
		set => SetValue(AppVersionProperty, value);
	}

	//==========
	// Constructors

	public AppVersionControl()
	{
		InitializeComponent();
	}

	//==========

#if WINDOWS
	AppWindow GetAppWindow(MauiWinUIWindow aWindow)
	{
		var WindowId = Win32Interop.GetWindowIdFromWindow(WindowNative.GetWindowHandle(aWindow));
		return AppWindow.GetFromWindowId(WindowId);
	}

	//==========

	OverlappedPresenter? GetPresenter()
	{
		// Resolves the native WinUI window behind the page's parent window; throws when the
		// handler's platform view is not a MauiWinUIWindow.
		MauiWinUIWindow window = ((Element)App.Page.GetParentWindow()).Handler.PlatformView as MauiWinUIWindow ?? throw new ApplicationException();
		// Null when the window uses a presenter other than OverlappedPresenter, so every toggle
		// silently does nothing then.
		return GetAppWindow(window).Presenter as OverlappedPresenter;
	}

#endif
	//==========

	internal void ToggleFullScreen()
	{
#if WINDOWS
		OverlappedPresenter? presenter = GetPresenter();
		if (presenter == null)
			return;

		// Any non-maximized state, including minimized, takes the maximize branch.
		if (presenter.State == OverlappedPresenterState.Maximized)
		{
			// The title bar is put back before restoring, so the window returns to normal size
			// with its border and title bar.
			presenter.SetBorderAndTitleBar(true, true);
			presenter.Restore();
		}
		else
		{
			// The border stays but the title bar is dropped before maximizing, giving full screen
			// without a title bar.
			presenter.SetBorderAndTitleBar(true, false);
			presenter.Maximize();
		}
#endif
	}

#if WINDOWS
	//==========

	void ToggleMaximizable()
	{
		OverlappedPresenter? presenter = GetPresenter();
		if (presenter != null)
			presenter.IsMaximizable = !presenter.IsMaximizable;
	}

	//==========

	void ToggleMinimizable()
	{
		OverlappedPresenter? presenter = GetPresenter();
		if (presenter != null)
			presenter.IsMinimizable = !presenter.IsMinimizable;
	}
#endif
}
