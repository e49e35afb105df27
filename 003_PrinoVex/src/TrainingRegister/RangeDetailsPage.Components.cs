/*
 * Builds the range-details page in code and sets a RangeDetailsPageViewModel as its binding
 * context. All the step controls and the range-selection grid share the main grid's bottom row,
 * each bound to its own view-model visibility flag. Back and next sit together in one row, pinned
 * to opposite edges. Each range button and the cancel button share one click handler.
 */
using System.Diagnostics.CodeAnalysis;
using CommunityToolkit.Mvvm.Messaging;
using PrinoVex.Controls;
using PrinoVex.Models;
using PrinoVex.TrainingRegister.Controls;
using PrinoVex.TrainingRegisterViewModels;

namespace PrinoVex.TrainingRegister;

public partial class RangeDetailsPage : ContentPage
{
    /// <summary>
    /// These are assigned only inside InitializeComponent, which is why it carries the
    /// MemberNotNull attribute.
    /// </summary>
    private MemberOverviewControl MemberOverviewCtrl;
    private Button ButtonBack;
    private Button ButtonNext;
    private Grid GridRangeSelection;
    private Button ButtonHandGunRange;
    private Button ButtonRifleRange;
    private Button ButtonRifleRangeHandGun;
    private Button ButtonJustForCoffe;
    private Button ButtonCancel;
    private RangeTimeControl RangeTimeCtrl;
    private HandgunRangeUsageControl HandgunRangeUsageCtrl;
    private RifleRangeUsageControl RifleRangeUsageCtrl;
    private HandgunCaliberSelectionControl HandgunCaliberSelectionCtrl;
    private RifleCaliberSelectionControl RifleCaliberSelectionCtrl;
    private SmallRifleDisciplineControle SmallRifleDisciplineCtrl;
    private LargeRifleDisciplineControle LargeRifleDisciplineCtrl;
    private SmallHandgunDisciplineControle SmallHandgunDisciplineCtrl;
    private LargeHandgunDisciplineControle LargeHandgunDisciplineCtrl;
    private AmountOfRoundsControl AmountOfRoundsCtrl;

    public RangeDetailsPage()
    {
        // This must run first because it creates every control and binding that the view model
        // below drives.
        InitializeComponent();
        // Disable Android back button
        Shell.SetBackButtonBehavior(this, new BackButtonBehavior { IsVisible = false, IsEnabled = false });       
        // Replaces the view model that InitializeComponent already created, so this second
        // instance is the one all bindings end up using.
        BindingContext = new RangeDetailsPageViewModel();
    }

    /// <summary>
    /// The step controls use a manual handler-disconnect policy, so their handlers are not detached
    /// automatically when the page goes away.
    /// </summary>
    [MemberNotNull(nameof(MemberOverviewCtrl), nameof(ButtonBack), nameof(ButtonNext), nameof(GridRangeSelection),
        nameof(ButtonHandGunRange), nameof(ButtonRifleRange), nameof(ButtonRifleRangeHandGun), nameof(ButtonJustForCoffe),
        nameof(ButtonCancel), nameof(RangeTimeCtrl), nameof(HandgunRangeUsageCtrl), nameof(RifleRangeUsageCtrl),
        nameof(HandgunCaliberSelectionCtrl), nameof(RifleCaliberSelectionCtrl), nameof(SmallRifleDisciplineCtrl),
        nameof(LargeRifleDisciplineCtrl), nameof(SmallHandgunDisciplineCtrl), nameof(LargeHandgunDisciplineCtrl),
        nameof(AmountOfRoundsCtrl))]
    private void InitializeComponent()
    {
        Title = "Wat en waar heeft u geschoten?";
        NavigationPage.SetHasBackButton(this, false);
        Shell.SetBackButtonBehavior(this, new BackButtonBehavior { IsVisible = false, IsEnabled = false });
        BindingContext = new RangeDetailsPageViewModel();

        var mainGrid = new Grid
        {
            Padding = new Thickness(10),
            RowSpacing = 30,
            RowDefinitions =
            {
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Star)
            },
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star)
            }
        };

        MemberOverviewCtrl = new MemberOverviewControl
        {
            BusyIndicatorIsBusy = false,
            BusyIndicatorTitle = "Loading..."
        };
        mainGrid.Add(MemberOverviewCtrl, 0, 0);

        ButtonBack = new Button
        {
            Text = "Vorige",
            FontSize = 40,
            HorizontalOptions = LayoutOptions.Start
        };
        ButtonBack.SetBinding(IsVisibleProperty, "ButtonBackIsVisible");
        ButtonBack.Clicked += ButtonBack_Clicked;
        mainGrid.Add(ButtonBack, 0, 1);

        ButtonNext = new Button
        {
            Text = "Volgende",
            FontSize = 40,
            HorizontalOptions = LayoutOptions.End
        };
        ButtonNext.SetBinding(IsVisibleProperty, "ButtonNextIsVisible");
        ButtonNext.Clicked += ButtonNext_Clicked;
        mainGrid.Add(ButtonNext, 0, 1);

        GridRangeSelection = new Grid
        {
            ColumnSpacing = 10,
            RowSpacing = 10,
            RowDefinitions =
            {
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Star)
            },
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star)
            }
        };
        GridRangeSelection.SetBinding(IsVisibleProperty, "GridRangeSelectionIsVisible");

        var questionLabel = new Label
        {
            Text = "Waar heeft u vandaag geschoten?",
            FontSize = 30,
            FontFamily = "bold",
            HorizontalOptions = LayoutOptions.CenterAndExpand
        };
        GridRangeSelection.Add(questionLabel, 0, 0);

        var selectionGrid = new Grid
        {
            RowDefinitions =
            {
                new RowDefinition(GridLength.Star),
                new RowDefinition(GridLength.Auto)
            },
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star)
            }
        };

        var rangeButtonsGrid = new Grid
        {
            ColumnSpacing = 10,
            RowSpacing = 10,
            RowDefinitions =
            {
                new RowDefinition(GridLength.Star),
                new RowDefinition(GridLength.Star)
            },
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Star)
            }
        };

        ButtonHandGunRange = new Button
        {
            Text = "Pistoolbaan",
            FontSize = 70,
            HorizontalOptions = LayoutOptions.Fill
        };
        ButtonHandGunRange.Clicked += ButtonRanges_Clicked;
        rangeButtonsGrid.Add(ButtonHandGunRange, 0, 0);

        ButtonRifleRange = new Button
        {
            Text = "Geweerbaan",
            FontSize = 70,
            HorizontalOptions = LayoutOptions.Fill
        };
        ButtonRifleRange.Clicked += ButtonRanges_Clicked;
        rangeButtonsGrid.Add(ButtonRifleRange, 1, 0);

        ButtonRifleRangeHandGun = new Button
        {
            Text = "Geweerbaan 25mtr",
            FontSize = 70,
            HorizontalOptions = LayoutOptions.Fill
        };
        ButtonRifleRangeHandGun.Clicked += ButtonRanges_Clicked;
        rangeButtonsGrid.Add(ButtonRifleRangeHandGun, 0, 1);

        ButtonJustForCoffe = new Button
        {
            Text = "Niet geschoten",
            FontSize = 70,
            HorizontalOptions = LayoutOptions.Fill
        };
        ButtonJustForCoffe.Clicked += ButtonRanges_Clicked;
        rangeButtonsGrid.Add(ButtonJustForCoffe, 1, 1);

        selectionGrid.Add(rangeButtonsGrid, 0, 0);

        ButtonCancel = new Button
        {
            Text = "Terug",
            FontSize = 40,
            HorizontalOptions = LayoutOptions.Fill
        };
        ButtonCancel.Clicked += ButtonRanges_Clicked;
        selectionGrid.Add(ButtonCancel, 0, 1);

        GridRangeSelection.Add(selectionGrid, 0, 1);
        mainGrid.Add(GridRangeSelection, 0, 2);

        RangeTimeCtrl = new RangeTimeControl();
        RangeTimeCtrl.SetBinding(RangeTimeControl.RangeBookingProperty, "RangeBooking");
        HandlerProperties.SetDisconnectPolicy(RangeTimeCtrl, HandlerDisconnectPolicy.Manual);
        RangeTimeCtrl.SetBinding(IsVisibleProperty, "RangeTimeControlIsVisible");
        mainGrid.Add(RangeTimeCtrl, 0, 2);

        HandgunRangeUsageCtrl = new HandgunRangeUsageControl();
        HandlerProperties.SetDisconnectPolicy(HandgunRangeUsageCtrl, HandlerDisconnectPolicy.Manual);
        HandgunRangeUsageCtrl.SetBinding(IsVisibleProperty, "HandgunRangeUsageControlIsVisible");
        mainGrid.Add(HandgunRangeUsageCtrl, 0, 2);

        RifleRangeUsageCtrl = new RifleRangeUsageControl();
        HandlerProperties.SetDisconnectPolicy(RifleRangeUsageCtrl, HandlerDisconnectPolicy.Manual);
        RifleRangeUsageCtrl.SetBinding(IsVisibleProperty, "RifleRangeUsageControlIsVisible");
        mainGrid.Add(RifleRangeUsageCtrl, 0, 2);

        HandgunCaliberSelectionCtrl = new HandgunCaliberSelectionControl();
        HandlerProperties.SetDisconnectPolicy(HandgunCaliberSelectionCtrl, HandlerDisconnectPolicy.Manual);
        HandgunCaliberSelectionCtrl.SetBinding(IsVisibleProperty, "HandgunCaliberSelectionControlIsVisible");
        mainGrid.Add(HandgunCaliberSelectionCtrl, 0, 2);

        RifleCaliberSelectionCtrl = new RifleCaliberSelectionControl();
        HandlerProperties.SetDisconnectPolicy(RifleCaliberSelectionCtrl, HandlerDisconnectPolicy.Manual);
        RifleCaliberSelectionCtrl.SetBinding(IsVisibleProperty, "RifleCaliberSelectionControlIsVisible");
        mainGrid.Add(RifleCaliberSelectionCtrl, 0, 2);

        SmallRifleDisciplineCtrl = new SmallRifleDisciplineControle();
        HandlerProperties.SetDisconnectPolicy(SmallRifleDisciplineCtrl, HandlerDisconnectPolicy.Manual);
        SmallRifleDisciplineCtrl.SetBinding(IsVisibleProperty, "SmallRifleDisciplineControleIsVisible");
        mainGrid.Add(SmallRifleDisciplineCtrl, 0, 2);

        LargeRifleDisciplineCtrl = new LargeRifleDisciplineControle();
        HandlerProperties.SetDisconnectPolicy(LargeRifleDisciplineCtrl, HandlerDisconnectPolicy.Manual);
        LargeRifleDisciplineCtrl.SetBinding(IsVisibleProperty, "LargeRifleDisciplineControleIsVisible");
        mainGrid.Add(LargeRifleDisciplineCtrl, 0, 2);

        SmallHandgunDisciplineCtrl = new SmallHandgunDisciplineControle();
        HandlerProperties.SetDisconnectPolicy(SmallHandgunDisciplineCtrl, HandlerDisconnectPolicy.Manual);
        SmallHandgunDisciplineCtrl.SetBinding(IsVisibleProperty, "SmallHandgunDisciplineControleIsVisible");
        mainGrid.Add(SmallHandgunDisciplineCtrl, 0, 2);

        LargeHandgunDisciplineCtrl = new LargeHandgunDisciplineControle();
        HandlerProperties.SetDisconnectPolicy(LargeHandgunDisciplineCtrl, HandlerDisconnectPolicy.Manual);
        LargeHandgunDisciplineCtrl.SetBinding(IsVisibleProperty, "LargeHandgunDisciplineControleIsVisible");
        mainGrid.Add(LargeHandgunDisciplineCtrl, 0, 2);

        AmountOfRoundsCtrl = new AmountOfRoundsControl();
        HandlerProperties.SetDisconnectPolicy(AmountOfRoundsCtrl, HandlerDisconnectPolicy.Manual);
        AmountOfRoundsCtrl.SetBinding(IsVisibleProperty, "AmountOfRoundsControlIsVisible");
        mainGrid.Add(AmountOfRoundsCtrl, 0, 2);

        Content = new ScrollView
        {
            Content = mainGrid
        };
    }
}
