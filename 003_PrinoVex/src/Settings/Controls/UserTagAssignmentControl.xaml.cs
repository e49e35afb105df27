using PrinoVex.Settings.Controls.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;

namespace PrinoVex.Settings.Controls;

public partial class UserTagAssignmentControl : ContentView
{
    /// <summary>
    /// The default collection instance is shared by every control instance, so the constructor
    /// assigns a fresh list before anything is added.
    /// </summary>
    public static readonly BindableProperty UserTagListProperty = BindableProperty.Create(nameof(UserTagList), typeof(ObservableCollection<UserTagModel>), typeof(UserTagAssignmentControl), new ObservableCollection<UserTagModel>(), BindingMode.TwoWay, null, null, null, null);
    public static readonly BindableProperty ShowDeletedItemsProperty = BindableProperty.Create(nameof(ShowDeletedItems), typeof(bool), typeof(UserTagAssignmentControl), false, BindingMode.TwoWay, null, null, null, null);

    //Create a lock object
    private readonly SemaphoreSlim _SempaphoreSlim_Load = new(1);

    /// <summary>
    /// Constructor of the class.
    /// </summary>
    public UserTagAssignmentControl()
    {
        InitializeComponent();

        UserTagList = [];
        // The members are listed as the control opens, without waiting.
        _ = RefreshControl();
    }

    /// <summary>
    /// Gets / sets the property on the API property
    /// </summary>
    public ObservableCollection<UserTagModel> UserTagList
    {
        get => (ObservableCollection<UserTagModel>)GetValue(UserTagListProperty);
        set
        {
            SetValue(UserTagListProperty, value);
        }
    }

    /// <summary>
    /// Gets / sets the property on the API property
    /// </summary>
    public bool ShowDeletedItems
    {
        get => (bool)GetValue(ShowDeletedItemsProperty);
        set => SetValue(ShowDeletedItemsProperty, value);
    }

    /// <summary>
    /// Waits until the load lock is taken.
    /// </summary>
    public async Task LockLoad()
    {
        // Polls with a zero-blocking-ish 1 ms wait and yields 100 ms between tries, so the
        // caller's thread is not held while another refresh runs.
        while (!_SempaphoreSlim_Load.Wait(1))
        {
            await Task.Delay(100);
        }
    }

    /// <summary>
    /// Releases the lock that was taken in the LockLoad method.
    /// </summary>
    public void UnlockLoad()
    {
        _SempaphoreSlim_Load.Release();
    }

    /// <summary>
    /// Refresh control
    /// </summary>
    public async Task RefreshControl()
    {
        // Only one refresh runs at a time; a second call waits here until the first releases the
        // lock.
        await LockLoad();

        UserTagList.Clear();

        List<Guid> memberGuids = await App.Engine.Database.GetAllMemberRowGuids();

        foreach (var guid in memberGuids)
        {
            var assignment = await UserTagModel.Create(guid);
            // Adds are queued to the main thread, so the list may still be filling after this
            // method returns and the lock is released.
            MainThread.BeginInvokeOnMainThread(() => { UserTagList.Add(assignment); });
        }

        // Not reached if loading throws, which leaves the lock taken and blocks every later
        // refresh.
        UnlockLoad();
    }

    /// <summary>
    /// Saves all user tag assignments.
    /// </summary>
    public async Task Save()
    {
        // Members are saved one after another in list order; a failure stops the remaining saves.
        foreach (UserTagModel userTag in UserTagList)
        {
            await userTag.Save();
        }
    }

    /// <summary>
    /// Method gets called whenever the "Opslaan" button is clicked.
    /// </summary>
    private async void ButtonSave_Clicked(object sender, EventArgs e)
    {
        // Disable the button after the button is clicked.
        ButtonSave.IsEnabled = false;

        await Save();

        // Enable the button again.
        ButtonSave.IsEnabled = true;

        // Leaves the screen only after every save has finished.
        await Navigation.PopAsync();
    }

    /// <summary>
    /// Method gets called whenever the cancel button is clicked.
    /// </summary>
    private async void ButtonCancel_Clicked(object sender, EventArgs e)
    {
        await Navigation.PopAsync();
    }
}
