/*
 * Code-behind for a booking page that walks the user through discipline, range, rounds, range
 * number, caliber and time steps, tracking the current step in _ePos and filling in
 * _PageViewModel.RangeBooking along the way. Handlers for the sub-controls write the picked value
 * into the booking, record the matching "_selected" position and call MoveNext to advance. The
 * Show methods and HideAll work through the view model's visibility flags: each step first hides
 * everything, then turns on its own control and navigation buttons. Completed and SignOut
 * subscriptions are stored in gpd and gpe through lock-free add/remove accessors.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using PrinoVex.Database;
using PrinoVex.Models;
using PrinoVex.TrainingRegister.Controls;
using PrinoVex.TrainingRegisterViewModels;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

using Newtonsoft.Json;

namespace PrinoVex.TrainingRegister;

public partial class RangeDetailsPage : ContentPage
{
	#region handlers

	/// <summary>
	/// Subscribers receive the page as sender and the chosen booking, which the signature allows to
	/// be null.
	/// </summary>
	public delegate void RangeDetailsCompletedHandler( RangeDetailsPage sender, RangeBooking? bSelected );
	public delegate void SignOutHandler( RangeDetailsPage sender, object? sArgument );

	#endregion

	#region classdefinitions

	/// <summary>
	/// Each step has a "_selection" value, set when its control is shown, and a "_selected" value,
	/// set by a handler once the user has picked something.
	/// </summary>
	private enum EnumRangeDetailsPagePosition
	{
		uninitialized,
		discipline_selection,
		discipline_selected,
		range_selection,
		range_selected,
		amount_selection,
		amount_selected,
		range_number_selection,
		range_number_selected,
		caliber_selection,
		caliber_selected,
		discipline_details_selection,
		discipline_details_selected,
		time_selection,
		time_selected
	}

	#endregion

	#region Properties

	public event RangeDetailsCompletedHandler Completed
	{
		add
		{
			RangeDetailsCompletedHandler? handler2;
			RangeDetailsCompletedHandler? handler = this.gpd;
			do
			{
				handler2 = handler;
				// Delegate.Combine with a null handler2 returns value itself, so the first
				// subscriber needs no special case.
				RangeDetailsCompletedHandler handler3 = (RangeDetailsCompletedHandler)Delegate.Combine( (Delegate) handler2, (Delegate) value );
				// The swap succeeds only if gpd still equals handler2; if another thread changed
				// it meanwhile, the newer value differs and the loop retries with it, so no
				// concurrent subscription is lost.
				handler = Interlocked.CompareExchange<RangeDetailsCompletedHandler>( ref this.gpd, handler3, handler2 );
			}
			while (handler != handler2);
		}
		remove
		{
			RangeDetailsCompletedHandler? handler2;
			RangeDetailsCompletedHandler? handler = this.gpd;
			do
			{
				handler2 = handler;
				// Removing a handler that is not subscribed leaves the list unchanged; removing
				// the last one leaves gpd null.
				RangeDetailsCompletedHandler handler3 = (RangeDetailsCompletedHandler)Delegate.Remove( (Delegate) handler2, (Delegate) value );
				handler = Interlocked.CompareExchange<RangeDetailsCompletedHandler>( ref this.gpd, handler3, handler2 );
			}
			while (handler != handler2);
		}
	}

	#endregion

	#region Eventhandlers

	/// <summary>
	/// Same compare-and-swap pattern as Completed, storing handlers in gpe.
	/// </summary>
	public event SignOutHandler SignOut
	{
		add
		{
			SignOutHandler? handler2;
			SignOutHandler? handler = this.gpe;
			do
			{
				handler2 = handler;
				SignOutHandler handler3 = (SignOutHandler)Delegate.Combine( (Delegate) handler2, (Delegate) value );
				handler = Interlocked.CompareExchange<SignOutHandler>( ref this.gpe, handler3, handler2 );
			}
			while (handler != handler2);
		}
		remove
		{
			SignOutHandler? handler2;
			SignOutHandler? handler = this.gpe;
			do
			{
				handler2 = handler;
				SignOutHandler handler3 = (SignOutHandler)Delegate.Remove( (Delegate) handler2, (Delegate) value );
				handler = Interlocked.CompareExchange<SignOutHandler>( ref this.gpe, handler3, handler2 );
			}
			while (handler != handler2);
		}
	}

	private void ButtonBackClicked( object? sender, EventArgs e )
	{
		this.MoveBack();
	}

	private void ButtonClubClosedClicked( object? sender, EventArgs e )
	{
		// Raises SignOut rather than Completed, passing a new RangeBooking whose only set field is
		// Discipline.
		this.gpe?.Invoke( this, new RangeBooking() { Discipline = "Niet geschoten; Club gesloten" } );
	}

	/// <summary>
	/// The three discipline handlers are identical: store the discipline, mark discipline_selected,
	/// then advance.
	/// </summary>
	private void SmallRifleDisciplineCtrl_DisciplineSelected( string sDiscipline )
	{
		this._PageViewModel.RangeBooking.Discipline = sDiscipline;
		this._ePos = EnumRangeDetailsPagePosition.discipline_selected;
		this.MoveNext();
	}

	private void LargeRifleDisciplineCtrl_DisciplineSelected( string sDiscipline )
	{
		this._PageViewModel.RangeBooking.Discipline = sDiscipline;
		this._ePos = EnumRangeDetailsPagePosition.discipline_selected;
		this.MoveNext();
	}

	private void HandgunDisciplineCtrl_DisciplineSelected( string sDiscipline )
	{
		this._PageViewModel.RangeBooking.Discipline = sDiscipline;
		this._ePos = EnumRangeDetailsPagePosition.discipline_selected;
		this.MoveNext();
	}

	private void HandgunCaliberSelectionCtrl_CaliberSelected( string sCaliber, EnumCaliberType eCaliberType )
	{
		this.SetCaliber( sCaliber, eCaliberType );
		this._ePos = EnumRangeDetailsPagePosition.caliber_selected;
		this.MoveNext();
	}

	/// <summary>
	/// Unlike the handgun path, a rifle caliber goes straight to ShowDiscipline instead of
	/// recording caliber_selected and calling MoveNext.
	/// </summary>
	private void RifleCaliberSelectionCtrl_CaliberSelected( string sCaliber, EnumCaliberType eCaliberType )
	{
		this.SetCaliber( sCaliber, eCaliberType );
		this.ShowDiscipline();
	}

	private void RangeNumberSelected( int iRangeNumber )
	{
		this._PageViewModel.RangeBooking.RangeNumber = iRangeNumber;
		this._ePos = EnumRangeDetailsPagePosition.range_number_selected;
		this.MoveNext();
	}

	#endregion

	#region Initialize

	#endregion

	#region Methods

	/// <summary>
	/// Clears every visibility flag, including both navigation buttons, so each Show method starts
	/// from an empty screen and turns on only what its step needs.
	/// </summary>
	private void HideAll()
	{
		this._PageViewModel.HandgunRangeUsageControlIsVisible = false;
		this._PageViewModel.RifleRangeUsageControlIsVisible = false;
		this._PageViewModel.AmountOfRoundsControlIsVisible = false;
		this._PageViewModel.RangeTimeCtrlIsVisible = false;
		this._PageViewModel.HandgunCaliberSelectionControlIsVisible = false;
		this._PageViewModel.RifleCaliberSelectionControlIsVisible = false;
		this._PageViewModel.SmallRifleDisciplineControleIsVisible = false;
		this._PageViewModel.LargeRifleDisciplineControleIsVisible = false;
		this._PageViewModel.LargeHandgunDisciplineControleIsVisible = false;
		this._PageViewModel.SmallHandgunDisciplineControleIsVisible = false;
		this._PageViewModel.ButtonNextIsVisible = false;
		this._PageViewModel.ButtonBackIsVisible = false;
		this._PageViewModel.GridRangeSelectionIsVisible = false;
	}

	/// <summary>
	/// Removes the border highlight from the three range-type buttons, hides everything, then
	/// resets the listed sub-controls.
	/// </summary>
	private void ResetPage()
	{
		this.ButtonHandGunRange.BorderWidth = 0d;
		this.ButtonHandGunRange.BorderColor = null;
		this.ButtonJustForCoffe.BorderWidth = 0d;
		this.ButtonJustForCoffe.BorderColor = null;
		this.ButtonRifleRange.BorderWidth = 0d;
		this.ButtonRifleRange.BorderColor = null;
		this.HideAll();
		this.HandgunRangeUsageCtrl.Reset();
		this.RifleRangeUsageCtrl.Reset();
		this.HandgunCaliberSelectionCtrl.Reset();
		this.RifleCaliberSelectionCtrl.Reset();
		this.SmallRifleDisciplineCtrl.Reset();
		this.LargeRifleDisciplineCtrl.Reset();
		this.AmountOfRoundsCtrl.Reset();
	}

	private void ShowAmountSelection()
	{
		this.HideAll();
		// AmountOfRounds 0 keeps Next hidden while 50 shows it, so returning to this step with a
		// stored amount lets the user continue without choosing again.
		this._PageViewModel.ButtonNextIsVisible = this._PageViewModel.RangeBooking.AmountOfRounds != 0;
		this._PageViewModel.ButtonBackIsVisible = true;
		this._PageViewModel.AmountOfRoundsControlIsVisible = true;
		this._ePos = EnumRangeDetailsPagePosition.amount_selection;
	}

	private void ShowTimeSelection()
	{
		this.HideAll();
		// default(DateTime) is DateTime.MinValue and stands for no end time chosen yet; any other
		// value shows Next.
		this._PageViewModel.ButtonNextIsVisible = this._PageViewModel.RangeBooking.RangeEndTime != default( DateTime );
		this._PageViewModel.ButtonBackIsVisible = true;
		this._PageViewModel.RangeTimeCtrlIsVisible = true;
		this._ePos = EnumRangeDetailsPagePosition.time_selection;
	}

	#endregion
}
