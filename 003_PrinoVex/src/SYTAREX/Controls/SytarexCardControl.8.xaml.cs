/*
 * Shows a list of Sytarex types for the member identified by MemberDataRowGuid, with a loading
 * indicator while data is fetched. A binding-context change or a click loads every type from the
 * app database into clbSytarexTypes and then calls UpdateSytarexButton. UpdateSytarexButton takes
 * one of 15 load slots and reads the shooter. When the shooter's Pid is zero, it gives every type
 * the member's current-year list as Items. Otherwise it shows that current-year list itself,
 * releasing the slot on each path that returns.
 */
using PrinoVex.Database.Models;
using PrinoVex.Models;
using PrinoVex.ViewModels;

namespace PrinoVex.SYTAREX.Controls;

public partial class SytarexCardControl : ContentView
{
#pragma warning disable CS0067
    public class CustomEventArgs
    {
        public required List<SytarexTypes> sytarexTypes { get; set; }
    }

    public SytarexCardControl()
	{
		InitializeComponent();
	}

	private async Task setCreateGlobalDb()
	{
		// The request fails with an exception unless App.Engine.Database has been assigned first.
		if (App.Engine.Database == null)
			throw new Exception("The database property has not been set.");
		await SetCreateGlobalDbRequest.RequestSetCreateGlobalDb("", App.Engine.Database, true);
	}

    public async Task<ShooterDataModel?> GetShooter(Guid memberDataRowGuid)
    {
	    return await App.Engine.Database.GetShooter(memberDataRowGuid);
    }

    /// <summary>
    /// Falls back to "Title" when the resource is absent or is not a string.
    /// </summary>
    public string Title => Resources["btnSytarexCard"] as string ?? "Title";

    private PrinoVex.Models.MemberData? _memberData;
    public PrinoVex.Models.MemberData? memberData
    {
	    get
	    {
			return _memberData;
	    }
	    set
	    {
		    _memberData = value;
	    }
    }
	
    private bool _saleMode = false;
    public bool SaleMode
    {
	    get
	    {
		    return _saleMode;
	    }
	    set
	    {
		    _saleMode = value;
	    }
    }
    
	/// <summary>
	/// Requires MemberDataRowGuid to be set. The spinner and list updates are posted to the main
	/// thread without awaiting, so they run in posting order around the awaited database calls.
	/// </summary>
	private async void OnSytarexClicked(object sender, EventArgs e)
	{
		try
        {
			if (Guid.Empty == this.MemberDataRowGuid)
                throw new Exception("MemberDataGuid not set in init");

			Microsoft.Maui.ApplicationModel.MainThread.InvokeOnMainThreadAsync(() =>
            {
                MainLoading.IsRunning = true;
                MainLoading.IsVisible = true;
            });

            var args = new CustomEventArgs
            { 
                sytarexTypes = await App.Engine.Database.GetSytarexTypes()
            };
            
            Microsoft.Maui.ApplicationModel.MainThread.InvokeOnMainThreadAsync(() =>
            {
                clbSytarexTypes.DataSource = args.sytarexTypes;
                clbSytarexTypes.IsVisible = true;
            });
            
            await UpdateSytarexButton();
        }
        catch (System.Exception ex)
        {
	        throw ex;
        }
        finally
        {
            // Runs whether the load succeeded or threw, so the spinner is always queued to stop.
            Microsoft.Maui.ApplicationModel.MainThread.InvokeOnMainThreadAsync(() =>
            {
                MainLoading.IsRunning = false;
                MainLoading.IsVisible = false;
            });
        }
    }
    
    /// <summary>
    /// Returns Guid.Empty for null input. Otherwise it creates a record from the member data, saves
    /// it and returns the new record's RowGuid.
    /// </summary>
    public async Task<Guid> SetMemberDataGuid(MemberData? memData)
    {
        var guid = Guid.Empty;
        
        if (null == memData)
            return guid;

        var gpd = await memData.Create();
        await gpd.Save();

        return gpd.RowGuid;
    }

	/// <summary>
	/// Allows at most 15 refreshes to hold a load slot at the same time; every return path of
	/// UpdateSytarexButton that finishes must Release once.
	/// </summary>
	readonly SemaphoreSlim _SempaphoreSlim_Load = new SemaphoreSlim(15, 15);

    public lSytarexControl? lSytarexControl { get; set; }

    /// <summary>
    /// Polls with a 1 ms wait and then a 100 ms delay, so the thread is not held while all 15 slots
    /// are taken.
    /// </summary>
    private async Task WaitForLoadSlot()
    {
	    while (!_SempaphoreSlim_Load.Wait(1))
		    await Task.Delay(100);
    }
    
    private async Task UpdateSytarexButton()
    {
	    await WaitForLoadSlot();
	    
	    var memData = await PrinoVex.Models.MemberData.Convert(await GetShooter(MemberDataRowGuid));
	    
	    if (memData == null)
	    {
		    _SempaphoreSlim_Load.Release();
		    return;
	    }

	    // A Pid of zero attaches the same current-year list as Items to every type. This branch
	    // writes the UI directly, so it assumes it is already running on the main thread.
	    if (memData.Pid == 0)
	    {
		    MainLoading.IsRunning = true;
		    MainLoading.IsVisible = true;
		    
		    List<SytarexTypes> lst = await App.Engine.Database.GetSytarexTypesForMemberData(MemberDataRowGuid, DateTime.Now.Year);

			var sytarexTypes = await App.Engine.Database.GetSytarexTypes();
			
			foreach (var sytarexType in sytarexTypes)
			{
				sytarexType.Items = lst;
			}
			
			clbSytarexTypes.DataSource = sytarexTypes;
			
			MainLoading.IsRunning = false;
			MainLoading.IsVisible = false;
			
		    _SempaphoreSlim_Load.Release();
		    return;
	    }
	    
	    // Hides the list until the member's own types are loaded.
	    MainLoading.IsRunning = true;
	    MainLoading.IsVisible = true;
	    clbSytarexTypes.IsVisible = false;
	    
	    if (App.Engine.Database == null)
		    throw new Exception("Database disappeared");

	    List<SytarexTypes> sytarexTypesList = await App.Engine.Database.GetSytarexTypesForMemberData(MemberDataRowGuid, DateTime.Now.Year);
	    
	    // Both posts run in order, so the data source is set before the list becomes visible and
	    // the spinner stops.
	    Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(() => { clbSytarexTypes.DataSource = sytarexTypesList; });
	    
	    Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(() =>
	    {
		    clbSytarexTypes.IsVisible = true;
		    MainLoading.IsRunning = false;
		    MainLoading.IsVisible = false;
	    });
	    
	    _SempaphoreSlim_Load.Release();
    }
    
    /// <summary>
    /// Acts as the gate for the binding-context handler and is set just before IsNotStartedExecuted
    /// runs.
    /// </summary>
    bool _IsNotStartedExecuted = false;
    private void IsNotStartedExecuted()
    {
	    // With no member GUID, nothing is loaded.
	    if (Guid.Empty == this.MemberDataRowGuid) return;
		var args = new CustomEventArgs
		{
			sytarexTypes = new List<SytarexTypes>()
		};

		// The whole load runs on the main thread, so the direct UI writes inside
		// UpdateSytarexButton happen there too.
		Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(async () =>
		{
			var databaseEngine = App.Engine.Database;
			if (databaseEngine == null) throw new Exception("Database disappeared");
			args.sytarexTypes = await databaseEngine.GetSytarexTypes();
			clbSytarexTypes.DataSource = args.sytarexTypes;
			
			await UpdateSytarexButton();
		});
    }

    private static async void MAUIBINDINGSONBindingContextChanged(BindableObject bindable)
    {
	    var control = (SytarexCardControl)bindable;
	    
	    // Waits in 100 ms steps while the flag is set, then claims it before starting the load.
	    while (control._IsNotStartedExecuted) 
		    await Task.Delay(100);
	    
	    control._IsNotStartedExecuted = true;
	    control.IsNotStartedExecuted();
    }
}
