/*
 * A MAUI grid that switches between two discipline panels, Nitro and Historical, and lets the user
 * mark one discipline button as selected. The panel handlers set the two visibility flags and then
 * call UpdateColors, which colours the active panel's background and makes sure at least one panel
 * stays visible. Init fills the Historical grid with sorted name buttons in three columns. Every
 * discipline click goes through SetButtonHighlight, which clears all borders, toggles the clicked
 * button and raises SelectedDisciplineHandler with its text.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using PrinoVex.CustomControls;
using PrinoVex.Models;
using PrinoVex.Services;
using System.IO;
using PrinoVex.Interfaces;
namespace PrinoVex.TrainingRegister.Controls;
public partial class LargeRifleDisciplineControle : Grid
{
    /// <summary>
    /// With the Historical default of false, exactly one panel starts visible. Both colours start
    /// LightGray and change only when UpdateColors runs.
    /// </summary>
    public static readonly BindableProperty GridDisciplineNitroIsVisibleProperty = BindableProperty.Create(
        nameof(GridDisciplineNitroIsVisible), typeof(bool), typeof(LargeRifleDisciplineControle), true, BindingMode.OneWay);

    public static readonly BindableProperty GridDisciplineNitroBgColorProperty = BindableProperty.Create(
        nameof(GridDisciplineNitroBgColor), typeof(Color), typeof(LargeRifleDisciplineControle), Colors.LightGray, BindingMode.OneWay);

    public static readonly BindableProperty GridDisciplineHistoricalBgColorProperty = BindableProperty.Create(
        nameof(GridDisciplineHistoricalBgColor), typeof(Color), typeof(LargeRifleDisciplineControle), Colors.LightGray, BindingMode.OneWay);

    /// <summary>
    /// This property backs GridDisciplineHistoricalIsVisible and is read and written only through
    /// that wrapper below.
    /// </summary>
    public static readonly BindableProperty GGridDisciplineHistoricalIsVisibleProperty = BindableProperty.Create(
        nameof(GridDisciplineHistoricalIsVisible), typeof(bool), typeof(LargeRifleDisciplineControle), false, BindingMode.OneWay);
        
    public LargeRifleDisciplineControle()
    {
        InitializeComponent();    
    }


    /// <summary>
    /// The wrapper properties read and write the bindable values, so any binding on those
    /// properties sees each change.
    /// </summary>
    private bool GridDisciplineNitroIsVisible
    {
        get
        {
            return (bool)GetValue(GridDisciplineNitroIsVisibleProperty);
        }
        set
        {
            SetValue(GridDisciplineNitroIsVisibleProperty, value);
        }
    }


    private Color GridDisciplineNitroBgColor
    {
        get
        {
            return (Color)GetValue(GridDisciplineNitroBgColorProperty);
        }
        set
        {
            SetValue(GridDisciplineNitroBgColorProperty, value);
        }
    }


    private Color GridDisciplineHistoricalBgColor
    {
        get
        {
            return (Color)GetValue(GridDisciplineHistoricalBgColorProperty);
        }
        set
        {
            SetValue(GridDisciplineHistoricalBgColorProperty, value);
        }
    }


    private bool GridDisciplineHistoricalIsVisible
    {
        get
        {
            return (bool)GetValue(GGridDisciplineHistoricalIsVisibleProperty);
        }
        set
        {
            SetValue(GGridDisciplineHistoricalIsVisibleProperty, value);
        }
    }
    

    /// <summary>
    /// Both flags are inverted, so from the default state one click swaps the panels. If both were
    /// hidden, UpdateColors brings Nitro back.
    /// </summary>
    private void ButtonChangeDiscipline_Clicked(object sender, EventArgs e)
    {
        GridDisciplineNitroIsVisible = !GridDisciplineNitroIsVisible;
        GridDisciplineHistoricalIsVisible = !GridDisciplineHistoricalIsVisible;
        UpdateColors();
    }


    private void ButtonDisciplineNitro_Clicked(object? sender, EventArgs e)
    {
        GridDisciplineNitroIsVisible = true;
        GridDisciplineHistoricalIsVisible = false;
        UpdateColors();

    }


    private void ButtonDisciplineHistorical_Clicked(object? sender, EventArgs e)
    {
        GridDisciplineNitroIsVisible = false;
        GridDisciplineHistoricalIsVisible = true;
        UpdateColors();
    }


    /// <summary>
    /// A sender that is not a Button is replaced by a new Button, so the highlight logic and the
    /// event still run with that button's text.
    /// </summary>
    private void ButtonDiscipline_Clicked(object? sender, EventArgs e)
    {
        SetButtonHighlight(sender as Button ?? new Button());
    }


    /// <summary>
    /// The visible panel gets the application's "Primary" resource, or Yellow when that resource is
    /// not a Color. The other panel gets DarkGray, and Nitro wins when both flags are set.
    /// </summary>
    private void UpdateColors()
    {
        if (GridDisciplineNitroIsVisible || GridDisciplineHistoricalIsVisible)
        {
            if (GridDisciplineNitroIsVisible)
            {
                GridDisciplineNitroBgColor = Application.Current?.Resources["Primary"] as Color ?? Colors.Yellow;
                GridDisciplineHistoricalBgColor = Colors.DarkGray;
            }
            else
            {
                GridDisciplineNitroBgColor = Colors.DarkGray;
                GridDisciplineHistoricalBgColor = Application.Current?.Resources["Primary"] as Color ?? Colors.Yellow;
            }
        }
        else
        {
            // When neither panel is visible, Nitro is shown and the method calls itself once; that
            // second pass takes the Nitro branch, so the recursion ends there.
            GridDisciplineNitroIsVisible = true;
            UpdateColors();
        }
    }

    /// <summary>
    /// The 26 names are returned sorted with the default string comparer, so the button order in
    /// the grid does not depend on the order in which they are written here.
    /// </summary>
    private List<string> CreateBlackPowderDisciplines()
    {
        List<string> disciplines = new()
        {
            "Mariëtte",
            "Colt",
            "Kuchenreuter",
            "Cominazzo",
            "Tanzutsur",
            "Twigg",
            "Webley",
            "Lamarmora",
            "Dreyse",
            "Vetterli",
            "Miquelet",
            "Tanegashima",
            "Hizadai",
            "Pope",
            "Pennsylvania",
            "Minie",
            "Whitworth",
            "Maximilian",
            "Walkyrie",
            "Creedmoor",
            "Beaumont",
            "Bombarde",
            "Kartouw",
            "Francotte",
            "Lorenzoni",
            "Manton",
        };

        return disciplines.Order().ToList();
    }

    private void Init()
    {
        // Children and definitions are cleared first, so a repeated call rebuilds the grid instead
        // of stacking a second set of buttons.
        GridDisciplineHistorical.Clear();
        GridDisciplineHistorical.RowDefinitions.Clear();
        GridDisciplineHistorical.ColumnDefinitions.Clear();

        List<String> sportDisciplines = CreateBlackPowderDisciplines();
        // This is ceiling division: 26 names give (26 + 2) / 3 = 9 rows, and the last row holds
        // two buttons.
        int rows = (sportDisciplines.Count() + 2) / 3;
        for (int i = 0; i < 3; i++)
        {
            GridDisciplineHistorical.AddColumnDefinition(new ColumnDefinition { Width = GridLength.Star });
        }
        for (int i = 0; i < rows; i++)
        {
            GridDisciplineHistorical.AddRowDefinition(new RowDefinition { Height = GridLength.Auto });
        }

        for (int index = 0; index < sportDisciplines.Count(); index++)
        {
            // Buttons fill row by row, so the last name, at index 25, lands in row 8, column 1.
            int row = index / 3;
            int column = index % 3;
            String sportDiscipline = sportDisciplines[index];

            BrivevioButton brivevioBUtton = new() { Text = sportDiscipline, RowGuid = Guid.Empty };
            // Each generated button uses the same highlight logic as the Nitro buttons, through
            // SetSelectedDiscipline.
            brivevioBUtton.Clicked += SetSelectedDiscipline;
            GridDisciplineHistorical.Add(brivevioBUtton, column, row);
        }
    }

    private async void SetSelectedDiscipline(object? sender, EventArgs e)
    {
        SetButtonHighlight(sender as BrivevioButton ?? new BrivevioButton());
    }

    private void SetButtonHighlight(Button selectedButton)
    {
        // This is read before the borders are cleared, so clicking the button that is already
        // highlighted turns its highlight off instead of applying it again.
        bool isSelected = selectedButton.BorderWidth == 4;

        // Nitro buttons are found by the names ButtonNitroDiscipline1 to ButtonNitroDiscipline6; a
        // name that does not resolve to a Button is skipped.
        for (int i = 1; i <= 6; i++)
        {
            if (FindByName("ButtonNitroDiscipline" + i) is Button nitroButton)
            {
                nitroButton.BorderWidth = 0;
                nitroButton.BorderColor = null;
            }
        }

        // Every BrivevioButton under the historical grid is cleared, so at most one button stays
        // highlighted across both grids.
        List<IVisualTreeElement> descendants = GridDisciplineHistorical
                    .GetVisualTreeDescendants()
                    .ToList();
        foreach (var element in descendants)
        {
            if (element is BrivevioButton)
            {
                BrivevioButton elementButton = element as BrivevioButton ?? new BrivevioButton();
                elementButton.BorderWidth = 0;
                elementButton.BorderColor = null;
            }
        }

        if (isSelected)
        {
            selectedButton.BorderWidth = 0;
            selectedButton.BorderColor = null;
        }
        else
        {
            selectedButton.BorderWidth = 4;
            selectedButton.BorderColor = Colors.Green;
        }

        // The event fires on every click, including a deselection, and passes the button text as
        // the caliber argument.
        SelectedDisciplineHandler?.Invoke(this, selectedButton.Text);
    }

    /// <summary>
    /// Subscribers receive the control that raised the event and the text of the clicked button.
    /// </summary>
    public delegate void DisciplineSelectedHandler(LargeRifleDisciplineControle source, string caliber);

    public event DisciplineSelectedHandler? SelectedDisciplineHandler;
}
