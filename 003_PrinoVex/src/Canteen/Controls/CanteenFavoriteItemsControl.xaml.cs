/*
 * Shows the canteen's favourite items as a three-column grid of buttons and raises ProductSelected
 * with quantity one when a button is tapped. Each load runs in the background, takes a one-slot
 * semaphore, reads the favourites from the database, then rebuilds the grid on the main thread.
 * ToggleVisibility shows or hides the buttons built by the latest load.
 */
using PrinoVex.Canteen.Args;
using PrinoVex.CustomControls;
using PrinoVex.Database.Models;
using Microsoft.Maui.ApplicationModel;

namespace PrinoVex.Canteen.Controls;

public partial class CanteenFavoriteItemsControl : ContentView
{
	internal delegate void ProductSelectedHandler(BrivevioButton source, ProductSelectedEventArgs args);

	private List<BrivevioButton> _Buttons = new List<BrivevioButton>();

	/// <summary>
	/// Limits the grid to one rebuild at a time, so two loads can't interleave their clears and
	/// adds.
	/// </summary>
	private readonly SemaphoreSlim _SempaphoreSlim_Load = new SemaphoreSlim(1);

	internal event ProductSelectedHandler? ProductSelected;

	public CanteenFavoriteItemsControl()
	{
		InitializeComponent();
		Load();
	}

	/// <summary>
	/// Loads the favourites again, so buttons hidden for a basket show again.
	/// </summary>
	public void Clear() => Load();

	private void Load()
	{
		// Not awaited, so the constructor and Clear return before the grid is filled.
		Task.Run(() => LoadFavoritesAndCreateControlsAsync());
	}

	private async Task LoadFavoritesAndCreateControlsAsync()
	{
		await LockLoad();
		try
		{
			// The second argument is true only when the user is neither canteen manager nor system
			// administrator.
			List<CanteenItems> favorites = await App.Engine.Database.GetCanteenItemsAsync(true, !App.Engine.LoggedOnUser.CanteenManager && !App.Engine.LoggedOnUser.SystemAdministrator);
			await MainThread.InvokeOnMainThreadAsync(() =>
			{
				_Buttons.Clear();
				GridFavoriteItems.Clear();
				GridFavoriteItems.RowDefinitions.Clear();
				GridFavoriteItems.ColumnDefinitions.Clear();
				GridFavoriteItems.AddRowDefinition(new RowDefinition
				{
					Height = GridLength.Auto
				});

				// Together with the first row, this gives Count / 3 + 1 rows. Seven items give
				// three rows, enough for indexes 0 to 6.
				int rowCount = favorites.Count() / 3;
				for (int rowIndex = 0; rowIndex < rowCount; rowIndex++)
				{
					GridFavoriteItems.AddRowDefinition(new RowDefinition
					{
						Height = GridLength.Auto
					});
				}

				int skipped = 0;
				for (int index = 0; index < favorites.Count(); index++)
				{
					// Skipped items leave no gap: if the second item has Amount 0, the third goes
					// to row 0, column 1.
					int row = (index - skipped) / 3;
					int column = (index - skipped) % 3;
					CanteenItems item = favorites[index];
					if (item.Amount == 0)
					{
						skipped++;
						continue;
					}

					// Only the first three shown items add a column, so fewer than three shown
					// items give fewer columns.
					if (index - skipped < 3)
					{
						GridFavoriteItems.AddColumnDefinition(new ColumnDefinition
						{
							Width = GridLength.Star
						});
					}

					BrivevioButton button = new BrivevioButton
					{
						Text = item.LineItemName,
						RowGuid = item.RowGuid,
						FontSize = 20.0
					};
					button.Clicked += FavoriteButton_Clicked;
					GridFavoriteItems.Add(button, column, row);
					_Buttons.Add(button);
				}
			});
		}
		finally
		{
			UnlockLoad();
		}
	}

	private void FavoriteButton_Clicked(object? source, EventArgs _)
	{
		BrivevioButton button = source as BrivevioButton ?? new BrivevioButton();
		ProductSelected?.Invoke(button, new ProductSelectedEventArgs
		{
			ProductGuid = button.RowGuid,
			Quantity = 1u
		});
	}

	public async Task ToggleVisibility(Guid canteenItemRowGuid, bool isVisible)
	{
		// Returns without change when no button from the latest load has that RowGuid.
		BrivevioButton? button = _Buttons.FirstOrDefault(b => b.RowGuid == canteenItemRowGuid);
		if (button != null)
		{
			await MainThread.InvokeOnMainThreadAsync(() =>
			{
				button.IsVisible = isVisible;
			});
		}
	}

	private async Task LockLoad()
	{
		// Polls with a one-millisecond wait and awaits 100 ms between tries, so the waiting task
		// never holds a thread while blocked.
		while (!_SempaphoreSlim_Load.Wait(1))
		{
			await Task.Delay(100);
		}
	}

	private void UnlockLoad()
	{
		_SempaphoreSlim_Load.Release();
	}
}
