/*
 * A MAUI view for picking a target from a list, editing its fields in entry boxes, and saving,
 * deleting or discarding the changes. Load empties TargetsList and refills it from
 * App.Engine.Database, converting each database Target with TargetModel.Convert and changing the
 * collection on the main thread. Selecting an item copies it into SelectedTarget and writes its
 * fields into the entries. Reset does the same with a fresh TargetModel and then reloads. The
 * button handlers write to or delete from the database by the selected RowGuid and finish with
 * Reset.
 */
using PrinoVex.Database.Models;
using System.Collections.ObjectModel;
using PrinoVex.Models;
using Microsoft.Extensions.Logging;
using Syncfusion.Maui.ListView;

namespace PrinoVex.GunCage.Controls;

public partial class TargetManagementControl : ContentView
{
    private readonly ILogger<TargetManagementControl> _Log;

    public TargetManagementControl(ILogger<TargetManagementControl> log)
    {
        this._Log = log;
        this.InitializeComponent();

        // Starts with a blank target, so RowGuid and the other fields have values before anything
        // is selected.
        this.SelectedTarget = this.GetNewTarget();

        this.listViewTargets.SelectionChanged += (sender, e) =>
        {
            if (sender is not SfListView listView)
            {
                return;
            }

            // A cleared selection, or an item that is not a TargetModel, falls back to a blank
            // target, so the entries show its default values.
            this.SelectedTarget = listView.SelectedItem as TargetModel ?? this.GetNewTarget();
            EntryTargetName.Text = this.SelectedTarget.TargetName;
            EntryTargetPrice.Text = this.SelectedTarget.Price.ToString();
            EntryTargetDescription.Text = this.SelectedTarget.Description;
            EntryTargetBarcode.Text = this.SelectedTarget.Barcode;
            EntryTargetAmount.Text = this.SelectedTarget.Amount.ToString();
        };
    }

    /// <summary>
    /// TwoWay binding lets the hosting page supply or read back the collection that Load fills.
    /// </summary>
    public static readonly BindableProperty TargetsModelProperty =
        BindableProperty.Create(
            propertyName: "TargetsList",
            returnType: typeof(ObservableCollection<TargetModel>),
            declaringType: typeof(TargetManagementControl),
            defaultValue: new ObservableCollection<TargetModel>(),
            defaultBindingMode: BindingMode.TwoWay
            );

    /// <summary>
    /// TwoWay binding lets the page observe which target is being edited.
    /// </summary>
    public static readonly BindableProperty TargetModelProperty =
    BindableProperty.Create(
        propertyName: "SelectedTarget",
        returnType: typeof(TargetModel),
        declaringType: typeof(TargetManagementControl),
        defaultValue: new TargetModel(),
        defaultBindingMode: BindingMode.TwoWay
        );

    public ObservableCollection<TargetModel> TargetsList
    {
        get => (ObservableCollection<TargetModel>)this.GetValue(TargetsModelProperty);
        set => this.SetValue(TargetsModelProperty, value);
    }

    public TargetModel SelectedTarget
    {
        get => (TargetModel)this.GetValue(TargetModelProperty);
        set => this.SetValue(TargetModelProperty, value);
    }

    private TargetModel GetNewTarget()
    {
        return new TargetModel();
    }

    public async Task Load()
    {
        // The collection is cleared on the main thread before the database call, because bound
        // list changes update the UI.
        await Microsoft.Maui.ApplicationModel.MainThread.InvokeOnMainThreadAsync(() => this.TargetsList.Clear());

        List<Database.Models.Target> targets = await App.Engine.Database.GetTargetsAsync();

        await Microsoft.Maui.ApplicationModel.MainThread.InvokeOnMainThreadAsync(() =>
        {
            foreach (var target in targets)
            {
                this.TargetsList.Add(PrinoVex.Models.TargetModel.Convert(target));
            }
        });
    }

    private async Task Reset()
    {
        // Writes the same fields into the entries as the selection handler, so pending edits are
        // dropped.
        this.SelectedTarget = this.GetNewTarget();
        EntryTargetName.Text = this.SelectedTarget.TargetName;
        EntryTargetPrice.Text = this.SelectedTarget.Price.ToString();
        EntryTargetDescription.Text = this.SelectedTarget.Description;
        EntryTargetBarcode.Text = this.SelectedTarget.Barcode;
        EntryTargetAmount.Text = this.SelectedTarget.Amount.ToString();

        await this.Load();
    }

    async void save_Clicked(object sender, EventArgs e)
    {
        uint amount = 0;
        double price = 0;

        try
        {
            // uint.Parse rejects empty, negative or non-numeric text such as "" or "-1", and
            // double.Parse reads the price in the current culture; either failure is logged and
            // nothing is saved.
            amount = uint.Parse(EntryTargetAmount.Text);
            price = double.Parse(EntryTargetPrice.Text);
        }
        catch (Exception ex)
        {
            this._Log.LogError(ex, "Conversion of the value is not possible. Target amount: {entry_quantity}, Target price {entry_price}", EntryTargetAmount.Text, EntryTargetPrice.Text);
            return;
        }

        var dbEngine = App.Engine.Database;

        var target = new PrinoVex.Database.Models.Target()
        {
            Amount = amount,
            Barcode = EntryTargetBarcode.Text,
            Description = EntryTargetDescription.Text,
            Price = price,
            TargetName = EntryTargetName.Text,
            RowGuid = this.SelectedTarget.RowGuid
        };

        // updatedTarget refers to the same object as target, so the ID set below is the one
        // SaveTarget receives.
        PrinoVex.Database.Models.Target updatedTarget = target;

        // The stored row's ID is looked up by the selected RowGuid and copied onto the new object.
        int targetId = (await App.Engine.Database.GetTargetByGuid(this.SelectedTarget.RowGuid)).ID;
        updatedTarget.ID = targetId;
        await dbEngine.SaveTarget(target, false);

        await this.Reset();
        await this.Load();
    }

    async void delete_Clicked(object sender, EventArgs e)
    {
        // Deletes by the selected RowGuid, then Reset clears the entries and reloads the list.
        await App.Engine.Database.DeleteTarget(this.SelectedTarget.RowGuid);
        await this.Reset();
    }

    async void cancel_Clicked(object sender, EventArgs e)
    {
        // Discards edits by reloading a blank target and the list from the database.
        await this.Reset();
    }
}
