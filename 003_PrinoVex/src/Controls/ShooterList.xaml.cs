using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using PrinoVex.Database.Models;
using PrinoVex.Helpers;
using PrinoVex.Pages;

namespace PrinoVex.Controls;

public partial class ShooterList : Grid
{
    /// <summary>
    ///     Constructor
    /// </summary>
    public ShooterList()
    {
        // The markup has to be loaded before ListControl exists, so the view model is reached only
        // after this call.
        InitializeComponent();
        ((ListControl as ShooterListViewModel)!).ParentPage = Main.MainPage!;
        // Subscribed here so that every instance reacts to its own partial loads without the host
        // having to wire it up.
        PartialLoad += OnPartialLoad;
    }

    /// <summary>
    ///     Bindable property to boolean flag that determines whether all functions can be selected.
    /// </summary>
    public static readonly BindableProperty AllFunctionsSelectionMultipleProperty =
        BindableProperty.Create(nameof(AllFunctionsSelectionMultiple), typeof(bool), typeof(ShooterList),
            default(bool));

    /// <summary>
    ///     Bindable property to boolean flag that determines whether status can be changed.
    /// </summary>
    public static readonly BindableProperty AllowMemberStatusChangeProperty =
        BindableProperty.Create(nameof(AllowMemberStatusChange), typeof(bool), typeof(ShooterList),
            default(bool));

    /// <summary>
    ///     Bindable property to boolean flag that determines the render method of ShooterInfo items.
    /// </summary>
    public static readonly BindableProperty ShooterInfoDetailedProperty =
        BindableProperty.Create(nameof(ShooterInfoDetailed), typeof(bool), typeof(ShooterList),
            default(bool));

    /// <summary>
    ///     Bindable property to boolean flag that sets whether all actions should be enabled.
    /// </summary>
    public static readonly BindableProperty EnableAllActionsProperty =
        BindableProperty.Create(nameof(EnableAllActions), typeof(bool), typeof(ShooterList),
            default(bool));

    /// <summary>
    ///     Action to be performed when attendance of a shooter is saved.
    /// </summary>
    public static readonly BindableProperty AfterOnSaveShooterAttendanceProperty =
        BindableProperty.Create(nameof(AfterOnSaveShooterAttendance), typeof(Action), typeof(ShooterList), null);

    /// <summary>
    ///     Action to be performed when member's handout is saved.
    /// </summary>
    public static readonly BindableProperty AfterOnSaveShooterHandoutProperty =
        BindableProperty.Create(nameof(AfterOnSaveShooterHandout), typeof(Action), typeof(ShooterList), null);

    /// <summary>
    ///     Action to be performed when member's personal wallet is saved.
    /// </summary>
    public static readonly BindableProperty AfterOnSaveShooterPayCashProperty =
        BindableProperty.Create(nameof(AfterOnSaveShooterPayCash), typeof(Action), typeof(ShooterList), null);

    /// <summary>
    ///     Action to be performed when member's weapons are saved.
    /// </summary>
    public static readonly BindableProperty AfterOnSaveShooterWeaponsProperty =
        BindableProperty.Create(nameof(AfterOnSaveShooterWeapons), typeof(Action), typeof(ShooterList), null);

    /// <summary>
    ///     Action to be performed when a Club has been declared.
    /// </summary>
    public static readonly BindableProperty AfterSelectShooterClubProperty =
        BindableProperty.Create(nameof(AfterSelectShooterClub), typeof(Action), typeof(ShooterList), null);

    /// <summary>
    ///     Function to which a documentation button is connected.
    /// </summary>
    public static readonly BindableProperty DocumentationClickedFunctionProperty =
        BindableProperty.Create(nameof(DocumentationClickedFunction), typeof(Func<ShooterDataModel, Task>),
            typeof(ShooterList), null);


    /// <summary>
    /// Bindable property to command to go to shooter information.
    /// </summary>
    public static readonly BindableProperty GoToShooterCommandProperty =
        BindableProperty.Create(nameof(GoToShooterCommand), typeof(IAsyncRelayCommand), typeof(ShooterList), null);
    
    /// <summary>
    ///     Event handler for long click on shooter. Long click opens context menu on shooter.
    /// </summary>
    /// <param name="sender">Callee of the event</param>
    /// <param name="e">Event arguments</param>
    private async void ShooterList_OnLongClicked(object? sender, LongClickedEventArgs e)
    {
        // If ListControl is not a ShooterListViewModel the conditional call yields null, and
        // awaiting that null throws instead of silently doing nothing.
        await ((ListControl as ShooterListViewModel)?.OnShooterListLongClick(e))!;
    }
}
