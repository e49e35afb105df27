/*
 * Builds in code a one-column Grid holding a Dutch data-model upgrade notice, an upgrade button
 * and a skip button. It connects the buttons' Clicked events to handlers on root, so the page can
 * react to the user's choice. The Grid is returned as a plain object for use as a template's
 * content.
 */
using Camera.MAUI;
using PrinoVex.Controls;
using PrinoVex.CustomControls;
using PrinoVex.Interfaces;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.LifecycleEvents;
using Microsoft.Maui.Storage;
using NewRelic.MAUI.Plugin;

using Syncfusion.Maui.Buttons;
using System.Net.Http;
using System.Text.Json;
namespace PrinoVex.Views;


public partial class LoginPage : BrivevioContentPage, IContentPageBusyIndicator
{
    private sealed partial class UpgradeTemplateLoader
    {
        /// <summary>
        /// Each call creates new controls and new event subscriptions, so no visual tree is shared
        /// between calls.
        /// </summary>
        internal object LoadDataTemplate()
        {
            var grid = new Grid
            {
                RowSpacing = 10,
                ColumnSpacing = 10
            };
            // One Auto row per child, so each row is as tall as its content and the three controls
            // stack downward.
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            // The single Star column lets the notice text and both buttons span the full width.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var label = new Label
            {
                Text = "Het data model dient een upgrade te ondergaan, welke op enkel 1 systeem uitgevoerd dient te worden. Hierna dient de applicatie te worden gesloten en de database backup van dit station dient op alle installaties te worden geimporteerd (restore). Als u niet weet wat dit inhoud neem dan contact op met de systeembeheerder."
            };
            Grid.SetRow(label, 0);
            Grid.SetColumn(label, 0);
            grid.Children.Add(label);

            var buttonUpgrade = new SfButton
            {
                StyleId = "ButtonUpgrade",
                Text = "Upgrade data model"
            };
            Grid.SetRow(buttonUpgrade, 1);
            Grid.SetColumn(buttonUpgrade, 0);
            // The handler lives on root, not on this loader.
            buttonUpgrade.Clicked += root.ButtonUpgrade_Clicked;
            grid.Children.Add(buttonUpgrade);

            var buttonCancel = new SfButton
            {
                StyleId = "ButtonCancel",
                Text = "Overslaan"
            };
            Grid.SetRow(buttonCancel, 2);
            Grid.SetColumn(buttonCancel, 0);
            buttonCancel.Clicked += root.ButtonCancel_Clicked;
            grid.Children.Add(buttonCancel);

            // The Grid is returned typed as object.
            return grid;
        }
    }
}
