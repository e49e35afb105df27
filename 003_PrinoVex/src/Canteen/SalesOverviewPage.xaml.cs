/*
 * Shows the canteen sales overview: the page loads its XAML layout, binds to a fresh
 * SalesOverviewPageModel, and closes itself through navigation.
 */
using System;
using PrinoVex;
using PrinoVex.Database.Models;
using PrinoVex.GunCage.Controls;
using PrinoVex.GunCage.PageViewModels;
using Syncfusion.Maui.Popup;
using Microsoft.Maui.Controls.Shapes;
using Syncfusion.Maui.PdfViewer;

namespace PrinoVex.Canteen;

public partial class SalesOverviewPage : ContentPage
{
    public SalesOverviewPage()
    {
        InitializeComponent();
        BindingContext = new SalesOverviewPageModel();
    }

    async void ButtonClosePage_Clicked(object sender, EventArgs e)
    {
        // Pops this page off the navigation stack, returning to whichever page pushed it.
        await Navigation.PopAsync();
    }
}
