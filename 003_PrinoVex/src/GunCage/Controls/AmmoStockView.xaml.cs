/*
 * Shows the ammunition stock record for a bound category in a MAUI view. Changing
 * AmmunitionCategory fetches the record from App.Engine.Database and stores it in the Ammunition
 * property. Engine change events then replace that record when their row guid matches. Event
 * subscriptions are made at construction and on each load, and dropped on unload or when the
 * engine shuts down.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using PrinoVex.Database.Models;
using PrinoVex.Database;
using PrinoVex.GunCage.Models;
using PrinoVex.Helpers;
using Microsoft.Maui.Controls;
using Syncfusion.Maui.Popup;

namespace PrinoVex.GunCage.Controls;

public partial class AmmoStockView : ContentView
{
	#region Dependency properties

	/// <summary>
	/// Two-way bindable category whose change callback starts the stock lookup.
	/// </summary>
	public static readonly BindableProperty AmmunitionCategoryProperty 
		= BindableProperty.Create(
			nameof(AmmunitionCategory),
			typeof(AmmunitionCategories),
			typeof(AmmoStockView),
			default(string),
			BindingMode.TwoWay,
			propertyChanged: AmmunitionCategoryPropertyChanged);

	public AmmunitionCategories AmmunitionCategory
	{
		get => (AmmunitionCategories)GetValue(AmmunitionCategoryProperty);
		set
		{
			SetValue(AmmunitionCategoryProperty, value);
		}
	}

	#endregion

	#region Constructor and dependency properties

	public AmmoStockView()
	{
		InitializeComponent();

        // The constructor and every Loaded event subscribe, so a view that is unloaded and later
        // reloaded is attached again.
        RegisterEventHandlers();
        Loaded += (s, e) => RegisterEventHandlers();
        // Detaching on unload keeps engine events from updating a view that is no longer shown.
        Unloaded += (s, e) =>
        {
            App.Engine.Database.OnAmmunitionChanged -= Database_OnAmmunitionChanged;
            App.Engine.Database.OnDatabaseShutdown -= Engine_OnDatabaseShutdown;
        };
    }

	private void RegisterEventHandlers()
	{
        // Removing before adding makes repeated calls idempotent, leaving exactly one subscription
        // of each handler.
        App.Engine.Database.OnAmmunitionChanged -= Database_OnAmmunitionChanged;
        App.Engine.Database.OnDatabaseShutdown -= Engine_OnDatabaseShutdown;
        App.Engine.Database.OnAmmunitionChanged += Database_OnAmmunitionChanged;
        App.Engine.Database.OnDatabaseShutdown += Engine_OnDatabaseShutdown;
    }

	/// <summary>
	/// Only the record currently shown is replaced, and updates for other rows are ignored.
	/// </summary>
	private void Database_OnAmmunitionChanged(DatabaseEngine sender, Ammunition e)
	{
		if (e.RowGuid == Ammunition?.RowGuid)
			Ammunition = e;
    }

    private void Engine_OnDatabaseShutdown(DatabaseEngine sender, EventArgs args)
    {
        // The raising engine is passed on so detachment targets that instance.
        UnregisterEventHandlers(sender);
    }

    #endregion

    /// <summary>
    /// Detaches from the engine that raised the shutdown; the instance subscribes again when it
    /// is next loaded.
    /// </summary>
    private void UnregisterEventHandlers(DatabaseEngine sender)
	{
        sender.OnAmmunitionChanged -= Database_OnAmmunitionChanged;
        sender.OnDatabaseShutdown -= Engine_OnDatabaseShutdown;

        Task.Run(async () => await App.Engine.Database.GetAmmunitionStock(AmmunitionCategory)).Forget();
    }

    /// <summary>
    /// MAUI calls this on each category change, and Ammunition is assigned only once the awaited
    /// query completes. A new value that isn't an AmmunitionCategories falls back to a fresh
    /// instance.
    /// </summary>
    private static async void AmmunitionCategoryPropertyChanged(BindableObject bindable, object? oldValue, object? newValue)
	{
		if (bindable is AmmoStockView instance)
			instance.Ammunition = await App.Engine.Database.GetAmmunitionStock(newValue as AmmunitionCategories ?? new AmmunitionCategories());
	}

	private static void AmmunitionPropertyChanged(BindableObject bindable, object? oldValue, object? newValue)
	{
	}

	/// <summary>
	/// Two-way bindable record filled by category lookups and change events. Its change callback
	/// does nothing.
	/// </summary>
	public static readonly BindableProperty AmmunitionProperty 
		= BindableProperty.Create(
			nameof(Ammunition),
			typeof(Ammunition),
			typeof(AmmoStockView),
			default(string),
			BindingMode.TwoWay,
			propertyChanged: AmmunitionPropertyChanged);

	public Ammunition Ammunition
	{
		get => (Ammunition)GetValue(AmmunitionProperty);
		set
		{
			SetValue(AmmunitionProperty, value);
		}
	}
}
