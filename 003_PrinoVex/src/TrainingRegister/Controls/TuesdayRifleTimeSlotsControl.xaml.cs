/*
 * Lets the user pick one of eight time-slot buttons, framing the chosen one with a green border
 * and reporting its text through TimeSelected. Each click handler stores its button's text and
 * passes the button to SetButtonHighlight. That method unframes every button, then frames the
 * tapped one, unless it was already framed, in which case the tap acts as a toggle-off. A host can
 * call ClearSelection to reset the control.
 */
namespace PrinoVex.TrainingRegister.Controls;


	public partial class TuesdayRifleTimeSlotsControl : Grid
	{
	/// <summary>
	/// Holds the text of the last tapped button. A toggle-off tap leaves it unchanged; only
	/// ClearSelection empties it.
	/// </summary>
	private string _TimeSlot;

	public event TimeSelectedHandler? TimeSelected;

	public TuesdayRifleTimeSlotsControl()
	{
		InitializeComponent();
	}

	private void ButtonTimeSlot1_Clicked(object sender, EventArgs e)
	{
		_TimeSlot = ButtonTimeSlot1.Text;
		SetButtonHighlight(sender as Button ?? new Button());
	}

	private void ButtonTimeSlot2_Clicked(object sender, EventArgs e)
	{
		_TimeSlot = ButtonTimeSlot2.Text;
		SetButtonHighlight(sender as Button ?? new Button());
	}

	private void ButtonTimeSlot3_Clicked(object sender, EventArgs e)
	{
		_TimeSlot = ButtonTimeSlot3.Text;
		SetButtonHighlight(sender as Button ?? new Button());
	}

	private void ButtonTimeSlot4_Clicked(object sender, EventArgs e)
	{
		_TimeSlot = ButtonTimeSlot4.Text;
		SetButtonHighlight(sender as Button ?? new Button());
	}

	private void ButtonTimeSlot5_Clicked(object sender, EventArgs e)
	{
		_TimeSlot = ButtonTimeSlot5.Text;
		SetButtonHighlight(sender as Button ?? new Button());
	}

	private void ButtonTimeSlot6_Clicked(object sender, EventArgs e)
	{
		_TimeSlot = ButtonTimeSlot6.Text;
		SetButtonHighlight(sender as Button ?? new Button());
	}

	private void ButtonTimeSlot7_Clicked(object sender, EventArgs e)
	{
		_TimeSlot = ButtonTimeSlot7.Text;
		SetButtonHighlight(sender as Button ?? new Button());
	}

	private void ButtonTimeSlot8_Clicked(object sender, EventArgs e)
	{
		_TimeSlot = ButtonTimeSlot8.Text;
		SetButtonHighlight(sender as Button ?? new Button());
	}

	private void SetButtonHighlight(Button button)
	{
		// Read the border before ResetToDefault, because the reset sets every width to 0. A width
		// of 4 marks the framed button.
		bool test = 4 == button.BorderWidth;
		ResetToDefault();
		if (test)
		{
			button.BorderWidth = 0;
			button.BorderColor = null;
			// Returning here skips the event, so unselecting a slot notifies no one.
			return;
		}
		else
		{
			button.BorderWidth = 4;
			button.BorderColor = Colors.Green;
		}
		// Raised when a tap frames a slot, not when it unframes one, with the tapped button's text
		// such as "18:00 - 18:30".
		TimeSelected?.Invoke(this, _TimeSlot);
	}

	private void ResetToDefault()
	{
		ButtonTimeSlot1.BorderWidth = 0;
		ButtonTimeSlot1.BorderColor = null;
		ButtonTimeSlot2.BorderWidth = 0;
		ButtonTimeSlot2.BorderColor = null;
		ButtonTimeSlot3.BorderWidth = 0;
		ButtonTimeSlot3.BorderColor = null;
		ButtonTimeSlot4.BorderWidth = 0;
		ButtonTimeSlot4.BorderColor = null;
		ButtonTimeSlot5.BorderWidth = 0;
		ButtonTimeSlot5.BorderColor = null;
		ButtonTimeSlot6.BorderWidth = 0;
		ButtonTimeSlot6.BorderColor = null;
		ButtonTimeSlot7.BorderWidth = 0;
		ButtonTimeSlot7.BorderColor = null;
		ButtonTimeSlot8.BorderWidth = 0;
		ButtonTimeSlot8.BorderColor = null;
	}

	/// <summary>
	/// Unlike a tap, this raises no TimeSelected event.
	/// </summary>
	public void ClearSelection()
	{
		_TimeSlot = string.Empty;
		ResetToDefault();
	}

	/// <summary>
	/// Subscribers receive this control as the source and the slot text as the time slot.
	/// </summary>
	public delegate void TimeSelectedHandler(TuesdayRifleTimeSlotsControl source, string timeSlot);
}
