/*
 * Provides a MAUI view for editing weapons. On construction it loads categories, weapon types,
 * calibers, caliber types and the weapons list from the database into bindable collections.
 * Choosing a weapon in the list copies its fields into the entries, check boxes and combo boxes
 * and shows its photo. Saving reads those controls back onto the stored weapon record and reloads
 * the list. The photo travels as a Base64 string whose setter keeps the displayed image in step,
 * and SelectedWeapon is the state that selection, save, delete and cancel share.
 */
using System.IO;
using PrinoVex.Core;
using PrinoVex.Database.Models;
using PrinoVex.Helpers;
using PrinoVex.Models;
using PrinoVex.Services;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Storage;
using Syncfusion.Maui.Core;
using Syncfusion.Maui.ListView;
using System.Collections.ObjectModel;

namespace PrinoVex.GunCage.Controls;

public partial class WeaponsManagementControl : ContentView
{
  /// <summary>
  /// Each event handler's catch block writes to this logger, so exceptions in the async void
  /// handlers are logged instead of escaping.
  /// </summary>
  private readonly ILogger<WeaponsManagementControl> _Log;

  #region Constructor
  public WeaponsManagementControl()
  {
    _Log = App.Logger.CreateLogger<WeaponsManagementControl>();
    this.InitializeComponent();

    // Each Populate call starts an async void load that returns at its first await, so the
    // constructor finishes before the data arrives. The list properties stay null until each load
    // completes.
    PopulateWeaponCategoryList();
    PopulateWeaponTypeList();
    PopulateCaliberList();
    PopulateCaliberTypeList();
  }
  #endregion

  #region Bindable Properties
  /// <summary>
  /// Registered under the wrapper property's name (WeaponsList), which the bindings use and its
  /// change notification carries.
  /// </summary>
  public static readonly BindableProperty WeaponsModelProperty = BindableProperty.Create(nameof(WeaponsList), typeof(ObservableCollection<WeaponsModel>), typeof(WeaponsManagementControl), null);

  public static readonly BindableProperty CaliberModelProperty = BindableProperty.Create(nameof(CaliberList), typeof(ObservableCollection<CaliberModel>), typeof(WeaponsManagementControl), null);

  public static readonly BindableProperty WeaponCategoryModelProperty = BindableProperty.Create(nameof(WeaponCategoryList), typeof(ObservableCollection<WeaponCategoryModel>), typeof(WeaponsManagementControl), null);

  public static readonly BindableProperty WeaponTypeListProperty = BindableProperty.Create(nameof(WeaponTypeList), typeof(ObservableCollection<WeaponTypes>), typeof(WeaponsManagementControl), null);

  public static readonly BindableProperty CaliberTypeListProperty = BindableProperty.Create(nameof(CaliberTypeList), typeof(ObservableCollection<CaliberTypes>), typeof(WeaponsManagementControl), null);

  public static readonly BindableProperty WeaponModelProperty = BindableProperty.Create(nameof(SelectedWeapon), typeof(WeaponsModel), typeof(WeaponsManagementControl), null);

  public static readonly BindableProperty WeaponPhotoProperty = BindableProperty.Create(nameof(WeaponPhoto), typeof(ImageSource), typeof(WeaponsManagementControl), null);

  public static readonly BindableProperty SelectedCaliberIndexProperty = BindableProperty.Create(nameof(SelectedCaliberIndex), typeof(int), typeof(WeaponsManagementControl), 0);

  public static readonly BindableProperty WeaponCategoryIndexProperty = BindableProperty.Create(nameof(WeaponCategoryIndex), typeof(int), typeof(WeaponsManagementControl), 0);

  #endregion

  #region Public properties
  /// <summary>
  /// Holds the path of the last picked photo file, set by LoadWeaponPhoto before the file is read.
  /// </summary>
  public string? _FileName;

  private string _Base64Image;

  /// <summary>
  /// Every assignment also refreshes WeaponPhoto. A null, empty or whitespace string shows
  /// Engine.NoPersonImage; for example, the empty string set after a failed file read shows that
  /// placeholder.
  /// </summary>
  private string Base64Image
  {
    get => _Base64Image;
    set
    {
      _Base64Image = value;
      if (string.IsNullOrWhiteSpace(_Base64Image))
      {
        WeaponPhoto = Engine.NoPersonImage;
      }
      else
      {
        WeaponPhoto = ConversionHelper.ConvertBase64ToImage(_Base64Image);
      }
    }
  }
  #endregion

  #region Events
  private void ListViewWeapons_SelectionChanged(object sender, Syncfusion.Maui.ListView.ItemSelectionChangedEventArgs e)
  {
    if (sender is SfListView listView)
    {
      // When the selection is cleared, or the item is not a WeaponsModel, a fresh default
      // WeaponsModel is used so the form falls back to empty values.
      SelectedWeapon = listView.SelectedItem as WeaponsModel ?? GetNewWeapon();

      EntryWeaponVendor.Text = SelectedWeapon.WeaponVendor;
      EntryWeaponModel.Text = SelectedWeapon.WeaponModel;
      EntryWeaponRegistration.Text = SelectedWeapon.WeaponRegistration;
      EntryWeaponClubNumber.Text = SelectedWeapon.WeaponClubNumber.ToString();
      CheckBoxMaintenance.IsChecked = SelectedWeapon.MaintenanceEnabled;
      CheckBoxIsCheckedOut.IsChecked = SelectedWeapon.IsCheckedOut;
      EntryBarcode.Text = SelectedWeapon.Barcode;

      // Each combo box is matched by RowGuid against its loaded list. A guid with no match gives
      // null, which leaves that combo box with no selection.
      comboBoxCaliber.SelectedItem = CaliberList.FirstOrDefault(p => p.RowGuid == SelectedWeapon.CaliberRowGuid);
      comboBoxWeaponCategory.SelectedItem = WeaponCategoryList.FirstOrDefault(p => p.RowGuid == SelectedWeapon.WeaponCategoryRowGuid);
      comboBoxWeaponType.SelectedItem = WeaponTypeList.FirstOrDefault(p => p.RowGuid == SelectedWeapon.WeaponTypeRowGuid);
      comboBoxCaliberType.SelectedItem = CaliberTypeList.FirstOrDefault(p => p.RowGuid == SelectedWeapon.CaliberTypeRowGuid);

      // Going through the property rather than the field also updates the displayed photo.
      Base64Image = SelectedWeapon.Base64Image;
    }
  }

  private async void UploadPhoto_Clicked(object sender, EventArgs e)
  {
    try
    {
      // PickAndShow returns null when the picker is cancelled or throws, and in that case the
      // current photo is kept.
      var result = await PickAndShow(new PickOptions
      {
        PickerTitle = PickerTitle(),
        FileTypes = PrinoVex.Core.Engine.MediaFileTypes
      });
      if (result != null)
      {
        // The picked file is read in full into memory, and its Base64 form replaces the current
        // photo string.
        await using var stream = File.Open(result.FullPath, FileMode.Open);
        MemoryStream ms = new MemoryStream();
        stream.CopyTo(ms);
        Base64Image = ConversionHelper.ConvertStreamToBase64String(ms);
      }
    }
    catch (Exception exception)
    {
      _Log.LogError(exception, "Exception in method  ImageWeaponPhoto_Clicked");
    }
  }

  private async void ButtonSave_OnClicked(object sender, EventArgs e)
  {
    try
    {
      // With no weapon chosen (or after cancel) the form holds a new weapon.
      SelectedWeapon ??= GetNewWeapon();
      _ = new WeaponsManagement.WeaponsManagementPage
      {
        BindingContext = SelectedWeapon
      };

      // The model and the database record receive the same Base64 string, so the list item and the
      // stored photo stay in step.
      SelectedWeapon.Base64Image = Base64Image;

      // The form is written over the stored weapon (a new one when none is stored), as the weapon
      // management's add does; a non-numeric club number throws before anything is saved.
      Weapons weapon = await App.Engine.Database.GetWeaponByGuid(SelectedWeapon.RowGuid);
      weapon.WeaponClubNumber = int.Parse(EntryWeaponClubNumber.Text);
      (weapon.WeaponVendor, weapon.WeaponModel, weapon.WeaponRegistration, weapon.Barcode) = (EntryWeaponVendor.Text, EntryWeaponModel.Text, EntryWeaponRegistration.Text, EntryBarcode.Text);
      (weapon.MaintenanceEnabled, weapon.IsCheckedOut, weapon.Photo) = (CheckBoxMaintenance.IsChecked, CheckBoxIsCheckedOut.IsChecked, Base64Image);
      // A combo box with nothing selected, or holding an item of another type, stores Guid.Empty
      // for that reference.
      weapon.CaliberRowGuid = (comboBoxCaliber.SelectedItem as CaliberModel)?.RowGuid ?? Guid.Empty;
      weapon.WeaponCategoryRowGuid = (comboBoxWeaponCategory.SelectedItem as WeaponCategoryModel)?.RowGuid ?? Guid.Empty;
      weapon.WeaponTypesRowGuid = (comboBoxWeaponType.SelectedItem as WeaponTypes)?.RowGuid ?? Guid.Empty;
      weapon.CaliberTypesRowGuid = (comboBoxCaliberType.SelectedItem as CaliberTypes)?.RowGuid ?? Guid.Empty;
      await App.Engine.Database.SaveWeapon(weapon, false);
      // The saved record's guid is copied back, so a later save of the same form looks up the
      // record by the guid it was stored under.
      SelectedWeapon.RowGuid = weapon.RowGuid;
      // Reloads categories and the weapons list so the list shows the saved values. The load is
      // async void and is not awaited, so the handler returns before the reload completes.
      GetWeaponCategoryList();
    }
    catch (Exception exception)
    {
      _Log.LogError(exception, "Exception in method  SaveWeapon");
    }
  }

  private async void ButtonDelete_OnClicked(object sender, EventArgs e)
  {
    try
    {
      // The chosen weapon is marked deleted and the list reloaded.
      await App.Engine.Database.DeleteWeapon(SelectedWeapon.RowGuid);
      GetWeaponCategoryList();
      // Clearing the selection happens after the reload has been started, so the form no longer
      // points at the deleted weapon.
      SelectedWeapon = null;
    }
    catch (Exception exception)
    {
      _Log.LogError(exception, "Exception in method  DeleteWeapon");
    }
  }

  private void ButtonCancel_OnClicked(object sender, EventArgs e)
  {
    try
    {
      // Only the selection is cleared here, and a following save then works on a new weapon.
      SelectedWeapon = null;
    }
    catch (Exception exception)
    {
      _Log.LogError(exception, "Exception in method  CancelWeapon");
    }
  }
  #endregion

  #region Private methods
  /// <summary>
  /// Each Populate method only forwards to the matching Get method, which does the actual database
  /// load.
  /// </summary>
  private async void PopulateCaliberTypeList()
  {
    GetCaliberTypeList();
  }

  private async void PopulateWeaponTypeList()
  {
    GetWeaponTypeList();
  }

  private async void PopulateCaliberList()
  {
    GetCaliberList();
  }

  private async void PopulateWeaponCategoryList()
  {
    GetWeaponCategoryList();
  }

  private static string PickerTitle() => "Kies een foto van het wapen";

  private async void GetCaliberTypeList()
  {
    CaliberTypeList = new ObservableCollection<CaliberTypes>(await App.Engine.Database.GetCaliberTypesListAsync());
  }

  private async void GetWeaponTypeList()
  {
    WeaponTypeList = new ObservableCollection<WeaponTypes>(await App.Engine.Database.SelectAllFromWeaponTypesAsync());
  }

  private async void GetCaliberList()
  {
    // Database caliber rows are converted one by one through CaliberModel.ToCaliberModel before
    // the collection is built.
    CaliberList = new ObservableCollection<CaliberModel>((await App.Engine.Database.GetCalibersAndSortAsync()).Select(CaliberModel.ToCaliberModel));
  }

  private async void GetWeaponCategoryList()
  {
    // Both lists are replaced with new collections. WeaponsList is first assigned empty and then
    // filled, awaiting each conversion in turn, so the bound list grows item by item in database
    // order.
    WeaponCategoryList = new ObservableCollection<WeaponCategoryModel>((await App.Engine.Database.getWeaponCategoryList()).Select(WeaponCategoryModel.FromEntity));
    WeaponsList = new ObservableCollection<WeaponsModel>();
    foreach (Weapons weapon in await App.Engine.Database.GetAllWeaponsAsync(true))
      WeaponsList.Add(await WeaponsModel.Convert(weapon));
  }

  private static WeaponsModel GetNewWeapon()
  {
    return new WeaponsModel();
  }

  /// <summary>
  /// Returns the picker's result, or null on cancel or on any exception, which is logged. On
  /// success it also loads the picked file into Base64Image.
  /// </summary>
  private async Task<FileResult> PickAndShow(PickOptions options)
  {
    try
    {
      var result = await FilePicker.Default.PickAsync(options);
      if (result != null)
      {
        LoadWeaponPhoto(result.FullPath);
      }

      return result;
    }
    catch (Exception ex)
    {
      _Log.LogError(ex, "Exception in method  PickAndShow");
    }

    return null;
  }

  private void LoadWeaponPhoto(string fileName)
  {
    // A null or whitespace path is still stored here, but the photo is left unchanged.
    _FileName = fileName;
    if (!string.IsNullOrWhiteSpace(_FileName))
    {
      try
      {
        using var stream = new FileStream(_FileName, FileMode.Open, FileAccess.Read);
        using var ms = new MemoryStream();
        stream.CopyTo(ms);
        Base64Image = ConversionHelper.ConvertStreamToBase64String(ms);
      }
      catch (Exception)
      {
        // Any read or conversion failure clears the string, which switches the view to the
        // placeholder image.
        Base64Image = string.Empty;
      }
    }
  }
  #endregion

  #region Member Variables
  /// <summary>
  /// All list and selection properties are backed by bindable properties, so XAML bindings (of the
  /// public lists) see every assignment.
  /// </summary>
  public ObservableCollection<WeaponsModel> WeaponsList
  {
    // Until the first load completes, the default value of null is returned.
    get => (ObservableCollection<WeaponsModel>)GetValue(WeaponsModelProperty);
    set => SetValue(WeaponsModelProperty, value);
  }

  public ObservableCollection<WeaponCategoryModel> WeaponCategoryList
  {
    get => (ObservableCollection<WeaponCategoryModel>)GetValue(WeaponCategoryModelProperty);
    set => SetValue(WeaponCategoryModelProperty, value);
  }

  public ObservableCollection<WeaponTypes> WeaponTypeList
  {
    get => (ObservableCollection<WeaponTypes>)GetValue(WeaponTypeListProperty);
    set => SetValue(WeaponTypeListProperty, value);
  }

  public ObservableCollection<CaliberModel> CaliberList
  {
    get => (ObservableCollection<CaliberModel>)GetValue(CaliberModelProperty);
    set => SetValue(CaliberModelProperty, value);
  }

  public ObservableCollection<CaliberTypes> CaliberTypeList
  {
    get => (ObservableCollection<CaliberTypes>)GetValue(CaliberTypeListProperty);
    set => SetValue(CaliberTypeListProperty, value);
  }

  /// <summary>
  /// Kept private but still bindable, so XAML bindings follow the chosen weapon. Null means no
  /// weapon is chosen, which is the state after delete or cancel.
  /// </summary>
  private WeaponsModel SelectedWeapon
  {
    get => (WeaponsModel)GetValue(WeaponModelProperty);
    set => SetValue(WeaponModelProperty, value);
  }

  private ImageSource WeaponPhoto
  {
    get => (ImageSource)GetValue(WeaponPhotoProperty);
    set => SetValue(WeaponPhotoProperty, value);
  }

  private int SelectedCaliberIndex
  {
    get => (int)GetValue(SelectedCaliberIndexProperty);
    set => SetValue(SelectedCaliberIndexProperty, value);
  }

  private int WeaponCategoryIndex
  {
    get => (int)GetValue(WeaponCategoryIndexProperty);
    set => SetValue(WeaponCategoryIndexProperty, value);
  }
  #endregion
}
