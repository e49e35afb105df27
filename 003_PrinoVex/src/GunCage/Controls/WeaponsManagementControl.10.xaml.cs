/*
 * Backs a weapon entry form. Text and visibility properties wrap named entries and status labels.
 * The entries are bound two-way by property name to whatever object is the BindingContext.
 * Assigning SelectedUsersList refreshes the check-frame label with the chosen users' names. The
 * ADD button builds a WeaponsModel from the entries and the selected users, installs it as the
 * BindingContext, then resets the user selection and the four status labels to their not-ok texts.
 */
using PrinoVex.Helpers;
using PrinoVex.Models;
using PrinoVex.Pages;
using PrinoVex.Services;
using PrinoVex.Translations;
using Newtonsoft.Json;

namespace PrinoVex.GunCage.Controls;

public partial class WeaponsManagementControl : ContentView
{
    public string WeaponVendor
    {
        get => EntryWeaponVendor.Text;
        set => EntryWeaponVendor.Text = value;
    }

    public string WeaponModel
    {
        get => EntryWeaponModel.Text;
        set => EntryWeaponModel.Text = value;
    }

    public string WeaponRegistration
    {
        get => EntryWeaponRegistration.Text;
        set => EntryWeaponRegistration.Text = value;
    }

    public int WeaponClubNumber
    {
        // Non-numeric or empty text reads as 0, for example "12a" gives 0, so callers cannot tell
        // a blank entry from a real club number of 0.
        get => int.TryParse(EntryWeaponClubNumber.Text, out var result) ? result : 0;
        set => EntryWeaponClubNumber.Text = value.ToString();
    }

    public string CaliberName
    {
        get => EntryCaliberName.Text;
        set => EntryCaliberName.Text = value;
    }

    public string WeaponCategoryName
    {
        get => EntryWeaponCategoryName.Text;
        set => EntryWeaponCategoryName.Text = value;
    }

    public string WeaponType
    {
        get => LabelWeaponType.Text;
        set => LabelWeaponType.Text = value;
    }

    public bool IsUnloadedLabelVisible
    {
        get => UnloadedLabel.IsVisible;
        set => UnloadedLabel.IsVisible = value;
    }

    public bool IsClipRemovedLabelVisible
    {
        get => ClipRemovedLabel.IsVisible;
        set => ClipRemovedLabel.IsVisible = value;
    }

    public bool IsMunitionClearedLabelVisible
    {
        get => MunitionClearedLabel.IsVisible;
        set => MunitionClearedLabel.IsVisible = value;
    }

    public bool IsUnlinkedLabelVisible
    {
        get => UnlinkedLabel.IsVisible;
        set => UnlinkedLabel.IsVisible = value;
    }

    public string UnloadedLabelText
    {
        get => UnloadedLabel.Text;
        set => UnloadedLabel.Text = value;
    }

    public string ClipRemovedLabelText
    {
        get => ClipRemovedLabel.Text;
        set => ClipRemovedLabel.Text = value;
    }

    public string MunitionClearedLabelText
    {
        get => MunitionClearedLabel.Text;
        set => MunitionClearedLabel.Text = value;
    }

    public string UnlinkedLabelText
    {
        get => UnlinkedLabel.Text;
        set => UnlinkedLabel.Text = value;
    }

    public string CheckFrameOpenDetailsContactGunSafeModeText
    {
        get => ContactGunSafeModeCheckFrame.ContentLabel.Text;
        set => ContactGunSafeModeCheckFrame.ContentLabel.Text = value;
    }

    public string CheckFrameLabelText
    {
        get => CheckFrameLabel.Text;
        set => CheckFrameLabel.Text = value;
    }

    public bool IsCheckFrameLabelVisible
    {
        get => CheckFrameLabel.IsVisible;
        set => CheckFrameLabel.IsVisible = value;
    }

    /// <summary>
    /// Stored in a bindable property so that replacing the list runs OnSelectedUsersListChanged.
    /// Adding or removing users inside the same list instance does not run it.
    /// </summary>
    public List<iPhoneUser>? SelectedUsersList
    {
        get => (List<iPhoneUser>)GetValue(SelectedUsersListProperty);
        set => SetValue(SelectedUsersListProperty, value);
    }

    public event EventHandler? UsersSelected;

    /// <summary>
    /// The getter casts BindingContext, so it expects a WeaponsModel to have been assigned first,
    /// as the ADD handler does.
    /// </summary>
    public WeaponsModel CurrentWeaponsModel
    {
        get => (WeaponsModel)BindingContext;
        set => BindingContext = value;
    }

    public static readonly BindableProperty SelectedUsersListProperty =
        BindableProperty.Create(
            nameof(SelectedUsersList),
            typeof(List<iPhoneUser>),
            typeof(WeaponsManagementControl),
            null,
            propertyChanged: OnSelectedUsersListChanged);

    public WeaponsManagementControl()
	{
		this.InitializeComponent();
        SetWeaponBindings();
        // Bindings resolve their paths by name against the current BindingContext. The
        // WeaponsModel property names set up above are therefore looked up on this model until a
        // WeaponsModel replaces it.
        this.BindingContext = new SendTakenInRegisterModel();

        // Replacing the null default with a new list runs the change callback, so the check-frame
        // label gets its initial text here.
        SelectedUsersList = new List<iPhoneUser>();
    }

    /// <summary>
    /// Each path uses nameof on WeaponsModel, so renaming a model property keeps these bindings in
    /// step. TwoWay pushes typed text back into the bound object.
    /// </summary>
    private void SetWeaponBindings()
    {
        EntryWeaponVendor.SetBinding(Entry.TextProperty, new Binding(nameof(WeaponsModel.WeaponVendor), BindingMode.TwoWay));
        EntryWeaponModel.SetBinding(Entry.TextProperty, new Binding(nameof(WeaponsModel.WeaponModel), BindingMode.TwoWay));
        EntryWeaponRegistration.SetBinding(Entry.TextProperty, new Binding(nameof(WeaponsModel.WeaponRegistration), BindingMode.TwoWay));
        EntryWeaponClubNumber.SetBinding(Entry.TextProperty, new Binding(nameof(WeaponsModel.WeaponClubNumber), BindingMode.TwoWay));
        EntryWeaponCategoryName.SetBinding(Entry.TextProperty, new Binding(nameof(WeaponsModel.WeaponCategoryName), BindingMode.TwoWay));
        EntryCaliberName.SetBinding(Entry.TextProperty, new Binding(nameof(WeaponsModel.CaliberName), BindingMode.TwoWay));
    }

    private static void OnSelectedUsersListChanged(BindableObject bindable, object oldValue, object newValue)
    {
        var userListControl = (WeaponsManagementControl)bindable;
        userListControl.UpdateCheckFrameText();
    }

    /// <summary>
    /// Shows the fallback translation unless a list exists and the munition label reads exactly
    /// "ok". Otherwise it lists the users by name.
    /// </summary>
    private void UpdateCheckFrameText()
    {
        if (SelectedUsersList == null || MunitionClearedLabelText != "ok")
        {
            CheckFrameLabel.Text = LanguageHelper.GetTranslation("Unloaded_NoUsersSelected");
        }
        else
        {
            // Names are sorted and then joined, so the separator only goes between names. For
            // example, users Zoe and Ann give "Ann\n• Zoe", with no bullet before the first name.
            string userNames = String.Join("\n• ", SelectedUsersList.Select(user => user.Name).OrderBy(name => name));
            CheckFrameLabel.Text = userNames;
        }
    }

    private async void LabelButton_OnClicked(object? sender, EventArgs e)
    {
        var actionSender = (LabelButton)sender;
        // Dispatches on the button's visible text, and only "ADD" is handled. Any other text does
        // nothing.
        switch (actionSender.Text)
        {
            case "ADD":
                {
                    // Compares against the translated ok text, so this only passes when the label
                    // was set from the same translation key in the current language.
                    if(UnloadedLabelText == LanguageHelper.GetTranslation("PeopleCategoryDetailsGUNCAGE_UnloadedLabelOk"))
                    {
                        if (SelectedUsersList != null && SelectedUsersList.Count > 0)
                        {
                            // BelongsTo receives the same list object as SelectedUsersList, not a
                            // copy. Assigning the new model as BindingContext re-targets the
                            // two-way entry bindings to it.
                            CurrentWeaponsModel = new WeaponsModel
                            {
                                WeaponVendor = EntryWeaponVendor.Text,
                                WeaponModel = EntryWeaponModel.Text,
                                WeaponRegistration = EntryWeaponRegistration.Text,
                                WeaponClubNumber = this.WeaponClubNumber,
                                CaliberName = EntryCaliberName.Text,
                                WeaponCategoryName = EntryWeaponCategoryName.Text,
                                BelongsTo = SelectedUsersList,
                            };

                            // Clears the selection in the owner-list control and sets the four
                            // status labels back to their not-ok texts, so the next weapon must
                            // pass the checks again.
                            GuncageOwnerListSelectedUsersControl.SelectedUsersList = new List<iPhoneUser>();
                            UnloadedLabel.Text = LanguageHelper.GetTranslation("PeopleCategoryDetailsGUNCAGE_UnloadedLabelNotOk");
                            ClipRemovedLabel.Text = LanguageHelper.GetTranslation("PeopleCategoryDetailsGUNCAGE_ClipRemovedLabelNotOk");
                            MunitionClearedLabel.Text = LanguageHelper.GetTranslation("PeopleCategoryDetailsGUNCAGE_MunitionClearedLabelNotOk");
                            UnlinkedLabel.Text = LanguageHelper.GetTranslation("PeopleCategoryDetailsGUNCAGE_UnlinkedLabelNotOk");
                        }
                        else
                            await Snackbar.Make(LanguageHelper.GetTranslation("GunCageOwnerListSelectedUsers_NonSelectedUsers")).Show();
                    }
                    else
                        await Snackbar.Make(LanguageHelper.GetTranslation("GenericInfoErrorHasNotBeenAdded")).Show();

                    // Both failure branches await a snackbar message instead of throwing, and the
                    // method then returns normally.
                    break;
                }
        }
    }
}
