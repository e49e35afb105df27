using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Syncfusion.Maui.ListView;
using Syncfusion.Maui.Popup;
using PrinoVex.Database.Models;
using PrinoVex.SYTAREX.Models;
using PrinoVex.Models;

namespace PrinoVex.SYTAREX.Controls;

public partial class SytarexScoreCardControl : ContentView
{
	public static readonly BindableProperty SytarexScoreCardModelProperty = BindableProperty.Create(nameof(SytarexScoreCard), typeof(SytarexScoreCardModel), typeof(SytarexScoreCardControl), new SytarexScoreCardModel(), defaultBindingMode: BindingMode.TwoWay, propertyChanged: SytarexScoreCardModelPropertyChanged);
	public static readonly BindableProperty MemberDataProperty = BindableProperty.Create(nameof(MemberData), typeof(MemberData), typeof(SytarexScoreCardControl), new MemberData(), defaultBindingMode: BindingMode.TwoWay, propertyChanged: MemberDataPropertyChanged);
	public static readonly BindableProperty SytarexCaliberProperty = BindableProperty.Create(nameof(SytarexCaliber), typeof(SytarexCaliberModel), typeof(SytarexScoreCardControl), new SytarexCaliberModel(), defaultBindingMode: BindingMode.TwoWay, propertyChanged: SytarexCaliberPropertyChanged);

	public SytarexScoreCardModel SytarexScoreCard
	{
		get => (SytarexScoreCardModel)GetValue(SytarexScoreCardModelProperty);
		set => SetValue(SytarexScoreCardModelProperty, value);
	}

	public MemberData MemberData
	{
		get => (MemberData)GetValue(MemberDataProperty);
		set => SetValue(MemberDataProperty, value);
	}

	public SytarexCaliberModel SytarexCaliber
	{
		get => (SytarexCaliberModel)GetValue(SytarexCaliberProperty);
		set => SetValue(SytarexCaliberProperty, value);
	}

	public SytarexScoreCardControl()
	{
		InitializeComponent();
	}

	/// <summary>
	/// The target the keypad types into: the row tapped last, else the card's first target.
	/// </summary>
	private SytarexScoreModel _SelectedScore;

	private SytarexScoreModel SelectedScore => this.SytarexScoreCard.SytarexRegisteredScores.Contains(_SelectedScore)
		? _SelectedScore
		: this.SytarexScoreCard.SytarexRegisteredScores.OrderBy(s => s.CardNumber).FirstOrDefault();

	/// <summary>
	/// A keypad digit is added to the chosen target's score, which stores it.
	/// </summary>
	public void KeyPressed(int number)
	{
		if (this.SelectedScore is SytarexScoreModel score)
			score.Score = score.Score * 10 + (uint)number;
	}

	public void BackSpace()
	{
		if (this.SelectedScore is SytarexScoreModel score)
			score.Score /= 10;
	}

    private static void SytarexScoreCardModelPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
		if (bindable is not SytarexScoreCardControl control)
			return;

		control.SytarexScoreCard = (SytarexScoreCardModel)newValue;
    }

	public void Clear()
	{
		this.SytarexScoreCard = new SytarexScoreCardModel();
	}

	/// <summary>
	/// Each load starts from a fresh empty card, so results from a previous calibre never stay in
	/// the list; the early returns below leave that empty card showing.
	/// </summary>
	private async Task Load()
	{
		this.Clear();

		if (this.SytarexCaliber == null)
			return;

		if (Guid.Empty == this.SytarexCaliber.RowGuid)
			return;

		// Only the calibre's own guids are checked here; the member guid is checked separately
		// because AddMissingScores stamps it on every padding entry.
		if (Guid.Empty == this.MemberData.RowGuid)
			return;

		var sytarexCard = await App.Engine.Database.GetSytarexCardByRowGuid(this.SytarexCaliber.SytarexCardRowGuid);

		var sytarexType = await App.Engine.Database.GetSytarexTypesByRowGuid(sytarexCard.SytarexTypeRowGuid);
		this.SytarexScoreCard.Description = sytarexType.Description;

		var sytarexResults = await App.Engine.Database.GetResultsBySytarexCard(sytarexCard.RowGuid);

		foreach (var result in sytarexResults)
		{
			var score = new SytarexScoreModel();
			score.SetItem(result);
			this.SytarexScoreCard.Add(score);
		}

		// Pads the list with empty entries up to ten, tagged with the member, type and card guids,
		// so the two-column grid always shows a full card even with fewer recorded results.
		this.SytarexScoreCard.AddMissingScores(this.MemberData.RowGuid, sytarexType.RowGuid, sytarexCard.RowGuid, 10);
		this.SytarexScoreCard.ReorderScores();
	}

	private static void MemberDataPropertyChanged(BindableObject bindable, object oldValue, object newValue)
	{
	}

	/// <summary>
	/// async void because BindableProperty callbacks cannot return a Task; an exception thrown in
	/// Load is not observed by any caller.
	/// </summary>
	private async static void SytarexCaliberPropertyChanged(BindableObject bindable, object oldValue, object newValue)
	{
		if (bindable is not SytarexScoreCardControl control)
			return;

		control.SytarexCaliber = (SytarexCaliberModel)newValue;
		// Only a calibre change triggers a reload; setting MemberData alone does not refresh the
		// card.
		await control.Load();
	}

    /// <summary>
    /// The tapped row becomes the keypad's target. Selection is cleared right after it happens so
    /// rows never stay highlighted; it is queued on the main thread to run after the list finishes
    /// its own selection handling.
    /// </summary>
    private void LstViewSytarexScoreCard_SelectionChanged(object? sender, ItemSelectionChangedEventArgs e)
    {
		// The clearing raises this event again with nothing added; it has nothing to clear (the
		// main thread runs the clearing at once, so clearing again would never end).
		if (e.AddedItems.Count == 0)
			return;

		_SelectedScore = e.AddedItems.OfType<SytarexScoreModel>().First();
		MainThread.BeginInvokeOnMainThread(() =>
		{
			this.LstViewSytarexScoreCard.SelectedItems.Clear();
		});
    }
}
