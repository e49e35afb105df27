/*
 * A row of eight time-slot buttons that acts as a single-choice picker, where a green border marks
 * the chosen slot. Each button's click handler stores that button's text and passes the button to
 * SetButtonHighlight. SetButtonHighlight clears every border and then either selects the tapped
 * slot or, if it was already selected, leaves all slots unselected. ClearSelection lets callers
 * reset the picker from outside.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics;
using System;
using System.Runtime.CompilerServices;

namespace PrinoVex.TrainingRegister.Controls;

public partial class ThursdayRifleTimeSlotsControl : Grid
{
	/// <summary>
	/// Raised only when a tap selects a slot; deselecting a slot or calling ClearSelection raises
	/// nothing.
	/// </summary>
	public event TimeSelectedHandler? TimeSelected;

	/// <summary>
	/// Text of the last tapped slot. It is set before the highlight logic runs, so a tap that
	/// deselects still overwrites it.
	/// </summary>
	private string _TimeSlot = string.Empty;

	public ThursdayRifleTimeSlotsControl()
	{
		// Must run first because it creates the ButtonTimeSlot buttons that the lines below
		// modify.
		this.InitializeComponent();

		// Clear the border of all time slots
		this.ButtonTimeSlot1.BorderWidth = 0;
		this.ButtonTimeSlot1.BorderColor = null;
		this.ButtonTimeSlot2.BorderWidth = 0;
		this.ButtonTimeSlot2.BorderColor = null;
		this.ButtonTimeSlot3.BorderWidth = 0;
		this.ButtonTimeSlot3.BorderColor = null;
		this.ButtonTimeSlot4.BorderWidth = 0;
		this.ButtonTimeSlot4.BorderColor = null;
		this.ButtonTimeSlot5.BorderWidth = 0;
		this.ButtonTimeSlot5.BorderColor = null;
		this.ButtonTimeSlot6.BorderWidth = 0;
		this.ButtonTimeSlot6.BorderColor = null;
		this.ButtonTimeSlot7.BorderWidth = 0;
		this.ButtonTimeSlot7.BorderColor = null;
		this.ButtonTimeSlot8.BorderWidth = 0;
		this.ButtonTimeSlot8.BorderColor = null;
	}

	/// <summary>
	/// The slot handlers differ only in which button's text they store. If the sender is not a
	/// Button, a new detached Button is passed instead of null.
	/// </summary>
	private void ButtonTimeSlot1_Clicked(object? sender, EventArgs e)
	{
		_TimeSlot = ButtonTimeSlot1.Text;
		SetButtonHighlight(sender as Button ?? new Button());
	}

	private void ButtonTimeSlot2_Clicked(object? sender, EventArgs e)
	{
		_TimeSlot = ButtonTimeSlot2.Text;
		SetButtonHighlight(sender as Button ?? new Button());
	}

	private void ButtonTimeSlot3_Clicked(object? sender, EventArgs e)
	{
		_TimeSlot = ButtonTimeSlot3.Text;
		SetButtonHighlight(sender as Button ?? new Button());
	}

	private void ButtonTimeSlot4_Clicked(object? sender, EventArgs e)
	{
		_TimeSlot = ButtonTimeSlot4.Text;
		SetButtonHighlight(sender as Button ?? new Button());
	}

	private void ButtonTimeSlot5_Clicked(object? sender, EventArgs e)
	{
		_TimeSlot = ButtonTimeSlot5.Text;
		SetButtonHighlight(sender as Button ?? new Button());
	}

	private void ButtonTimeSlot6_Clicked(object? sender, EventArgs e)
	{
		_TimeSlot = ButtonTimeSlot6.Text;
		SetButtonHighlight(sender as Button ?? new Button());
	}

	private void ButtonTimeSlot7_Clicked(object? sender, EventArgs e)
	{
		_TimeSlot = ButtonTimeSlot7.Text;
		SetButtonHighlight(sender as Button ?? new Button());
	}

	private void ButtonTimeSlot8_Clicked(object? sender, EventArgs e)
	{
		_TimeSlot = ButtonTimeSlot8.Text;
		SetButtonHighlight(sender as Button ?? new Button());
	}

	private void SetButtonHighlight(Button button)
	{
		// A border width of 4 marks the selected slot, so it is read before ResetToDefault sets
		// every width to 0. For example, tapping selected slot 3 again leaves all eight slots
		// cleared and returns with no event, while tapping slot 5 clears slot 3 and highlights
		// slot 5.
		bool wasSelected = button.BorderWidth == 4;
		ResetToDefault();

		if (wasSelected)
		{
			button.BorderWidth = 0;
			button.BorderColor = null;
			return;
		}
		else
		{
			button.BorderWidth = 4;
			button.BorderColor = Colors.Green;
		}

		// Raised after the borders are updated when the tap selected the slot, not when it cleared
		// it. The argument is the tapped slot's text.
		TimeSelected?.Invoke(this, _TimeSlot);
	}

	/// <summary>
	/// Puts all eight buttons in the unselected state, the same state the constructor sets.
	/// </summary>
	private void ResetToDefault()
	{
		this.ButtonTimeSlot1.BorderWidth = 0;
		this.ButtonTimeSlot1.BorderColor = null;
		this.ButtonTimeSlot2.BorderWidth = 0;
		this.ButtonTimeSlot2.BorderColor = null;
		this.ButtonTimeSlot3.BorderWidth = 0;
		this.ButtonTimeSlot3.BorderColor = null;
		this.ButtonTimeSlot4.BorderWidth = 0;
		this.ButtonTimeSlot4.BorderColor = null;
		this.ButtonTimeSlot5.BorderWidth = 0;
		this.ButtonTimeSlot5.BorderColor = null;
		this.ButtonTimeSlot6.BorderWidth = 0;
		this.ButtonTimeSlot6.BorderColor = null;
		this.ButtonTimeSlot7.BorderWidth = 0;
		this.ButtonTimeSlot7.BorderColor = null;
		this.ButtonTimeSlot8.BorderWidth = 0;
		this.ButtonTimeSlot8.BorderColor = null;
	}

	/// <summary>
	/// Also empties the stored slot text, but, unlike a tap, raises no event.
	/// </summary>
	public void ClearSelection()
	{
		this._TimeSlot = string.Empty;
		ResetToDefault();
	}

	public delegate void TimeSelectedHandler(ThursdayRifleTimeSlotsControl source, string timeSlot);
}
