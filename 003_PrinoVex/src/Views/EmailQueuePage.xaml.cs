/*
 * MAUI page code whose home button clears pushed pages, returning to the navigation root.
 */
using System;
using Microsoft.Maui.Controls;

namespace PrinoVex.Views;

public partial class EmailQueuePage : ContentPage
{
    public EmailQueuePage()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Event handlers must return void, so the awaited navigation runs async void.
    /// </summary>
    private async void ButtonHome_Clicked(object sender, EventArgs e)
    {
        await Navigation.PopToRootAsync();
    }
}
