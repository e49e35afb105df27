/*
 * Builds the two DataTemplates the page uses for its ammunition list: a header row of fixed
 * captions and a per-item row. The header nests a six-column content grid inside a padded
 * single-cell grid, with 200-wide blank spacers at both ends and 100-wide caption columns around a
 * star-sized description column. The row template creates one SOD_AmmunitionCheckRowControl per
 * item, binds it to that item and routes its two events to handlers on this page.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using PrinoVex.GunCage.Controls;
using PrinoVex.Models;
using PrinoVex.Services;

namespace PrinoVex.GunCage
{
    using System;
    using Microsoft.Maui;
    using Microsoft.Maui.Controls;
    using Microsoft.Maui.Controls.Xaml;
    using Microsoft.Maui.Graphics;
    using Microsoft.Maui.Devices;
    using Microsoft.Maui.Media;
    using Syncfusion.Maui.PdfViewer;
    using Syncfusion.Maui.RadialMenu;
    using Syncfusion.Maui.Buttons;
    using Syncfusion.Maui.Core;

    [XamlFilePath("GunCage\\StartOfDayAmmunitionPage.xaml")]
    public partial class StartOfDayAmmunitionPage : ContentPage
    {

        private DataTemplate CreateAmmunitionHeaderTemplate()
        {
            // The factory lambda runs each time the template is instantiated, so every header gets
            // its own grid and labels rather than sharing one instance.
            return new DataTemplate(() =>
            {
                // The outer grid has a single star cell and exists only to add a 10-unit padding
                // around the content grid.
                var gridMaster = new Grid
                {
                    StyleId = "GridMaster",
                    Padding = new Thickness(10),
                    RowDefinitions = { new RowDefinition(GridLength.Star) },
                    ColumnDefinitions = { new ColumnDefinition(GridLength.Star) }
                };

                // Column 1 is the only star column, so it takes whatever width is left after the
                // five auto columns are sized from their labels' width requests.
                var gridContent = new Grid
                {
                    StyleId = "GridContent",
                    RowDefinitions = { new RowDefinition(GridLength.Star) },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition(GridLength.Auto),
                        new ColumnDefinition(GridLength.Star),
                        new ColumnDefinition(GridLength.Auto),
                        new ColumnDefinition(GridLength.Auto),
                        new ColumnDefinition(GridLength.Auto),
                        new ColumnDefinition(GridLength.Auto)
                    }
                };

                // The blank text gives the 200-wide spacer in column 0, which pushes the
                // description caption to the right.
                var labelSpacerLeft = new Label
                {
                    WidthRequest = 200,
                    Text = " "
                };
                gridContent.Add(labelSpacerLeft, 0, 0);

                var labelDescription = new Label
                {
                    Text = "Omschrijving",
                    TextColor = Colors.Black,
                    VerticalTextAlignment = TextAlignment.Center,
                    Margin = new Thickness(10, 5)
                };
                // The font size is set after the initializer from the Medium named size for Label,
                // and the same is done for each caption that follows.
                labelDescription.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
                // Column 1 is star-sized, so the description caption stretches over the remaining
                // width.
                gridContent.Add(labelDescription, 1, 0);

                // In an auto column sized by this label's own 100-unit width request, End
                // alignment has little room to act.
                var labelBoxes = new Label
                {
                    Text = "Doosjes",
                    WidthRequest = 100,
                    HorizontalOptions = LayoutOptions.End,
                    TextColor = Colors.Black,
                    VerticalTextAlignment = TextAlignment.Center,
                    Margin = new Thickness(10, 5)
                };
                labelBoxes.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
                gridContent.Add(labelBoxes, 2, 0);

                // Right-aligned text places this caption at the right edge of its 100-unit column.
                var labelCartridges = new Label
                {
                    Text = "Patronen",
                    TextColor = Colors.Black,
                    WidthRequest = 100,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.End,
                    Margin = new Thickness(10, 5)
                };
                labelCartridges.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
                gridContent.Add(labelCartridges, 3, 0);

                var labelCorrection = new Label
                {
                    Text = "Correctie",
                    TextColor = Colors.Black,
                    VerticalTextAlignment = TextAlignment.Center,
                    WidthRequest = 100,
                    Margin = new Thickness(10, 5)
                };
                labelCorrection.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
                gridContent.Add(labelCorrection, 4, 0);

                // This spacer mirrors the left one at 200 units and fills column 5, the last
                // column.
                var labelSpacerRight = new Label
                {
                    Text = " ",
                    TextColor = Colors.Black,
                    VerticalTextAlignment = TextAlignment.Center,
                    WidthRequest = 200,
                    Margin = new Thickness(10, 5)
                };
                labelSpacerRight.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
                gridContent.Add(labelSpacerRight, 5, 0);

                // The content grid fills the outer grid's only cell, and the padded outer grid is
                // returned as the template root.
                gridMaster.Add(gridContent, 0, 0);
                return gridMaster;
            });
        }

        private DataTemplate CreateAmmunitionRowTemplate()
        {
            // A new row control is created for every item the list instantiates.
            return new DataTemplate(() =>
            {
                var rowControl = new SOD_AmmunitionCheckRowControl();
                // The "." path binds SelectedAmmunition to the whole BindingContext, which is the
                // list item itself rather than one of its properties.
                rowControl.SetBinding(SOD_AmmunitionCheckRowControl.SelectedAmmunitionProperty, new Binding("."));
                // Every created row subscribes to the same page handlers, so a change or
                // correction in any row reaches this page.
                rowControl.OnAmmunitionChaged += SOD_AmmunitionCheckRowControl_OnAmmunitionChanged;
                rowControl.OnAmmunitionCorrect += SOD_AmmunitionCheckRowControl_OnAmmunitionCorrect;
                return rowControl;
            });
        }
    }
}
