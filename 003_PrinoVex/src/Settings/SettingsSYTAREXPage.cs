/*
 * Turns menu-control events into panel visibility on the page view model. MoveToMenuPosition first
 * hides the four panels and then turns on the ones the chosen item needs. The async void handlers
 * just await it or Close. A member selected from the list is opened on the main thread.
 */
using CommunityToolkit.Mvvm.Input;
using PrinoVex.Models;
using PrinoVex.Settings;
using PrinoVex.ViewModels;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.ApplicationModel;
using Mollie.Api.Models.Payment;
using System;
using System.Threading.Tasks;
using Syncfusion.Maui.Core;
using Syncfusion.Maui.Buttons;
using Syncfusion.Maui.Inputs;
using Syncfusion.Maui.Popup;

namespace PrinoVex.Settings;

public partial class SettingsSYTAREXPage : ContentPage, IDisposable
{
	private async void MenuCtrl_OnClose(object? sender, EventArgs e)
	{
		await Close();
	}

	private async void MenuCtrl_OnMenuClickded(SYTAREX.Controls.MenuControl sender, EnumSytarexMenuItems menuItem)
	{
		await MoveToMenuPosition(menuItem);
	}

	private async Task MoveToMenuPosition(EnumSytarexMenuItems menuItem)
	{
		// Resetting every panel here means each case below only switches on its own panels.
		_PageViewModel.RegisterMemberCtrlIsVisible = false;
		_PageViewModel.MemberOverviewCtrlIsVisible = false;
		_PageViewModel.SignedInMembersIsVisible = false;
		_PageViewModel.SytarexTypesSelectionCtrlIsVisible = false;

		switch (menuItem)
		{

			case EnumSytarexMenuItems.submit:
				// A nonzero Lid_nr means a member is loaded, so Restart runs before the view model
				// is cleared.
				if (_PageViewModel.MemberData.Lid_nr != 0)
				{
					await Restart();
				}

				await _PageViewModel.Clear();
				break;

			case EnumSytarexMenuItems.member_login:
				if (IsValideMenuLocation(EnumSytarexMenuItems.submit))
				{
					_PageViewModel.MemberOverviewCtrlIsVisible = true;
					_PageViewModel.ActiveMenuItem = EnumSytarexMenuItems.submit;

					await MoveToMenuPosition(EnumSytarexMenuItems.member_login);

					_PageViewModel.RegisterMemberCtrlIsVisible = true;
					_PageViewModel.SignedInMembersIsVisible = true;
					_PageViewModel.ActiveMenuItem = EnumSytarexMenuItems.member_login;

					// Queued rather than awaited, so ShowSignedInMembers runs on the UI thread
					// after this call returns.
					MainThread.BeginInvokeOnMainThread(ShowSignedInMembers);
				}
				else
				{
					// When the location check fails, the menu control is sent back to member
					// login.
					MenuCtrl.MemberLogin();
				}

				break;

			case EnumSytarexMenuItems.select_sytarex_type:
				if (IsValideMenuLocation(EnumSytarexMenuItems.submit))
				{
					_PageViewModel.MemberOverviewCtrlIsVisible = true;
					_PageViewModel.ActiveMenuItem = EnumSytarexMenuItems.select_sytarex_type;
					_PageViewModel.SytarexTypesSelectionCtrlIsVisible = true;
				}
				else
				{
					MenuCtrl.MemberLogin();
				}

				break;

			default:
				// Items without a case only get a log entry and leave every panel hidden.
				this._Log.LogInformation("Menu item not implemented: {menu_item}", menuItem);
				break;

		}

	}

	private async void HandleMemberSelected(int MemberID)
	{
		// Marshals OpenMemberAsync onto the UI thread and awaits it.
		await MainThread.InvokeOnMainThreadAsync(() => OpenMemberAsync(MemberID));
	}

}
