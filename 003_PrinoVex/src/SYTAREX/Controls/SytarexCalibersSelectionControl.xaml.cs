using System.Collections.ObjectModel;
using PrinoVex.Database.Models;
using PrinoVex.SYTAREX.Models;
using Microsoft.Maui.Controls;
using Syncfusion.Maui.Inputs;
using System.Diagnostics;
using System.Threading.Tasks;

namespace PrinoVex.SYTAREX.Controls;

public partial class SytarexCalibersSelectionControl : ContentView 
{

    /// <summary>
    /// The model passed is the control's selected item at the moment the combo box selection
    /// changed.
    /// </summary>
    public delegate void SytarexCaliberChangedHandler(SytarexCalibersSelectionControl source, SytarexCaliberModel sytarexCaliber);

    /// <summary>
    /// Event raised when the SytarexCaliber property is changed
    /// </summary>
    public event SytarexCaliberChangedHandler? SytarexCaliberChanged;

    public SytarexCalibersSelectionControl()
    {
        InitializeComponent();
    }

    /// <summary>
    /// This property is reserved for future use, it is not yet supported
    /// </summary>
    public static readonly BindableProperty SaleModeProperty = BindableProperty.Create(
            propertyName: nameof(SaleMode),
            returnType: typeof(bool),
            declaringType: typeof(SytarexCalibersSelectionControl),
            defaultValue: default,
            defaultBindingMode: BindingMode.OneWay,
            propertyChanged: SaleModePropertyChanged);

    private static async void SaleModePropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is SytarexCalibersSelectionControl)
        {
        }
    }

    /// <summary>
    /// Reserved for future use, it is not yet supported
    /// </summary>
    public bool SaleMode
    {
        get => (bool)GetValue(SaleModeProperty);
        set => SetValue(SaleModeProperty, value);
    }



    /// <summary>
    /// The items shown in the combo box. Load adds to this collection in place, and Clear replaces
    /// it.
    /// </summary>
    public static readonly BindableProperty SytarexCalibersModelProperty = BindableProperty.Create(
            propertyName: nameof(SytarexCaliberModelList),
            returnType: typeof(ObservableCollection<SytarexCaliberModel>),
            declaringType: typeof(SytarexCalibersSelectionControl),
            defaultValue: new ObservableCollection<SytarexCaliberModel>(),
            defaultBindingMode: BindingMode.OneWay
            );

    /// <summary>
    /// The SytarexCalibers list to select from
    /// </summary>
    public ObservableCollection<SytarexCaliberModel> SytarexCaliberModelList
    {
        get => (ObservableCollection<SytarexCaliberModel>)GetValue(SytarexCalibersModelProperty);
        set => SetValue(SytarexCalibersModelProperty, value);
    }






    public static readonly BindableProperty SytarexTypeRowGuidProperty = BindableProperty.Create(
            propertyName: nameof(SytarexTypeRowGuid),
            returnType: typeof(Guid),
            declaringType: typeof(SytarexCalibersSelectionControl),
            defaultValue: null,
            defaultBindingMode: BindingMode.OneWay,
            propertyChanged: SytarexTypeRowGuidPropertyChanged);

    /// <summary>
    /// Every change of type reloads the list, which also clears any selection made so far.
    /// </summary>
    private static async void SytarexTypeRowGuidPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is SytarexCalibersSelectionControl sytarexCalibersControl)
        {
            Debug.Print("SytarexTypeRowGuidPropertyChanged: " + sytarexCalibersControl.SytarexTypeRowGuid);
            await sytarexCalibersControl.Load();
        }
    }



    public Guid SytarexTypeRowGuid
    {
        get => (Guid)GetValue(SytarexTypeRowGuidProperty);
        set => SetValue(SytarexTypeRowGuidProperty, value);
    }



    /// <summary>
    /// Holds the combo box's current choice. A new, empty model stands for "nothing selected"
    /// rather than null.
    /// </summary>
    public static readonly BindableProperty SytarexCaliberSelectedItemProperty = BindableProperty.Create(
            propertyName: nameof(SytarexCaliberSelectedItem),
            returnType: typeof(SytarexCaliberModel),
            declaringType: typeof(SytarexCalibersSelectionControl),
            defaultValue: new SytarexCaliberModel(),
            defaultBindingMode: BindingMode.OneWay
            );

    public SytarexCaliberModel SytarexCaliberSelectedItem
    {
        get => (SytarexCaliberModel)GetValue(SytarexCaliberSelectedItemProperty);
        set => SetValue(SytarexCaliberSelectedItemProperty, value);
    }





    public static readonly BindableProperty MemberDataRowGuidProperty = BindableProperty.Create(
            propertyName: nameof(MemberDataRowGuid),
            returnType: typeof(Guid),
            declaringType: typeof(SytarexCalibersSelectionControl),
            defaultValue: null,
            defaultBindingMode: BindingMode.OneWay,
            propertyChanged: MemberDataRowGuidPropertyChanged);

    /// <summary>
    /// A change of member reloads the list in the same way as a change of type.
    /// </summary>
    private static async void MemberDataRowGuidPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is SytarexCalibersSelectionControl sytarexCaliberControl)
        {
            await sytarexCaliberControl.Load();
        }
    }

    /// <summary>
    /// The DataRowGuid we are selecting Icccards for
    /// </summary>
    public Guid MemberDataRowGuid
    {
        get => (Guid)GetValue(MemberDataRowGuidProperty);
        set => SetValue(MemberDataRowGuidProperty, value);
    }


    public static readonly BindableProperty ShowAllProperty = BindableProperty.Create(
            propertyName: nameof(ShowAll),
            returnType: typeof(bool),
            declaringType: typeof(SytarexCalibersSelectionControl),
            defaultValue: default,
            defaultBindingMode: BindingMode.OneWay,
            propertyChanged: ShowAllPropertyChanged);

    /// <summary>
    /// Changing ShowAll does not reload by itself. It takes effect at the next change of type or
    /// member.
    /// </summary>
    private static async void ShowAllPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is SytarexCalibersSelectionControl)
        {
        }
    }


    /// <summary>
    /// Show the calibers of the SytarexType instead of the member's SytarexCards of this year
    /// </summary>
    public bool ShowAll
    {
        get => (bool)GetValue(ShowAllProperty);
        set => SetValue(ShowAllProperty, value);
    }

    /// <summary>
    /// Reset the selection and the list to select from
    /// </summary>
    public void Clear()
    {
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            // Clears the combo box's own selection first, so that no stale item stays shown once
            // the list is replaced.
            comboBoxSytarexCaliber.SelectedIndex = -1;
            SytarexCaliberSelectedItem = new();
            SytarexCaliberModelList = new();
        });
    }

    void ComboBoxSytarexCaliber_SelectionChanged(object? sender, Syncfusion.Maui.Inputs.SelectionChangedEventArgs e)
    {
        // Passes the bound selected item rather than the event arguments, so listeners always get
        // the SytarexCaliberModel as the control holds it.
        SytarexCaliberChanged?.Invoke(this, SytarexCaliberSelectedItem);
    }

    /// <summary>
    /// Load the SytarexCalibers that apply to the SytarexType <seealso cref="SytarexTypeRowGuidProperty"/>,
    /// either from the member's SytarexCards of the current year or from the SytarexType itself
    /// </summary>
    private async Task Load()
    {
        // Empties the list and the selection before anything is added, so a reload never mixes
        // items from an earlier type or member with the new ones.
        await MainThread.InvokeOnMainThreadAsync(() => Clear());
        // This load fills the list its own Clear put in place: a load started after it replaces
        // the list, so this load's items and choice no longer reach the combo box.
        var sytarexCaliberModelList = SytarexCaliberModelList;

        // With no type chosen, the list stays empty and nothing is selected.
        if (System.Guid.Empty == SytarexTypeRowGuid)
        {
            return;
        }

        var items = new List<SytarexCards>();
        // ShowAll offers calibers taken from the type itself. Otherwise only the cards the member
        // already holds for this type in the current calendar year are offered.
        if (ShowAll)
        {
            var sytarexType = await App.Engine.Database.GetSytarexTypesByRowGuid(SytarexTypeRowGuid);
            // A type that allows multiple calibers lists every known caliber, each wrapped in a
            // card that carries only the type and caliber guids. For three calibers in the
            // database, the list gets three entries.
            if (sytarexType.MultipleCalibersAllowed)
            {
                var caliberList = await App.Engine.Database.GetCalibersAndSortAsync();
                foreach (var item in caliberList)
                {
                    // Allows multiple, show all calibers
                    sytarexCaliberModelList.Add(await SytarexCaliberModel.FromSytarexCard(
                        new SytarexCards()
                        {
                            SytarexTypeRowGuid = sytarexType.RowGuid,
                            CaliberRowGuid = item.RowGuid
                        }));
                }
            }
            else
            {
                // A single-caliber type offers exactly one entry, built from the type's default
                // caliber.
                sytarexCaliberModelList.Add(await SytarexCaliberModel.FromSytarexCard(
                    new SytarexCards()
                    {
                        SytarexTypeRowGuid = sytarexType.RowGuid,
                        CaliberRowGuid = sytarexType.DefaultSytarexCaliber
                    }));
            }

            // A single choice is selected for the user. Setting the combo box selection raises its
            // SelectionChanged, so SytarexCaliberChanged also fires for this automatic choice.
            if (sytarexCaliberModelList.Count == 1 && sytarexCaliberModelList == SytarexCaliberModelList)
            {
                comboBoxSytarexCaliber.SelectedItem = sytarexCaliberModelList[0];
            }
        }
        else
        {
            // The lookup is keyed on the current year, so the same member and type can give a
            // different list after the turn of the year.
            items = await App.Engine.Database.ListSytarexCardsAsync(SytarexTypeRowGuid, MemberDataRowGuid, DateTime.Now.Year);
            // The list is bound to the combo box, so it is filled on the main thread.
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                foreach (var sytarexCard in items)
                {
                    sytarexCaliberModelList.Add(await SytarexCaliberModel.FromSytarexCard(sytarexCard));
                }

                // With zero or several cards nothing is preselected, and the user must choose.
                if (sytarexCaliberModelList.Count == 1 && sytarexCaliberModelList == SytarexCaliberModelList)
                {
                    comboBoxSytarexCaliber.SelectedItem = sytarexCaliberModelList[0];
                }
            });
        }
    }

}
