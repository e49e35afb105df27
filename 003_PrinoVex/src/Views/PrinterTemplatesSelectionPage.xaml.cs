/*
 * Sets up a printer-template selection page whose view model is its binding context. It also holds
 * a numeric-check helper and two property-index constants, and its back button pops the page off
 * the navigation stack.
 */
using PrinoVex.ViewModels;
using Syncfusion.Maui.Inputs;
using System.Xml.Serialization;
using System;
using System.Runtime.CompilerServices;
using Syncfusion.Maui.Picker;
using PrinoVex.Models;
using PrinoVex.Services;

namespace PrinoVex.Views
{
    // All the code in this file is included in all platforms.
    public partial class PrinterTemplatesSelectionPage : ContentPage
    {

        private readonly PrinterTemplatesSelectionPageViewModel pageViewModel;

        public PrinterTemplatesSelectionPage()
        {
            pageViewModel = new PrinterTemplatesSelectionPageViewModel();

            this.BindingContext = pageViewModel;

            InitializeComponent();
        }
        private async void OnButtonBackClicked(object? sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }
        private bool IsNumeric(string value)
        {
            // Returns true only when the whole string parses as an int with the format provider
            // from useful.ParseNumber(), and the parsed value is thrown away.
            return int.TryParse(value, useful.ParseNumber(), out _);
        }

        const int BackgroundPropertyIndex = 3;
        const int ShapePropertyIndex = 4;

        private async void OnPanelItemInvoked(object? sender, PanelButtonInvokedEventArgs e)
        {
           
        }
    }
}
