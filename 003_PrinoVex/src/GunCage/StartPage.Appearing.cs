/*
 * Refreshes the start page each time it is shown.
 */
using PrinoVex.Interfaces;
using PrinoVex.Models;
using PrinoVex.Services;
using Microsoft.Maui.Controls;
using System;
using System.Dynamic;

namespace PrinoVex.GunCage
{
    public partial class StartPage : ContentPage, IDisposable, IContentPageBusyIndicator
    {

		#region OnAppearing event
		protected async override void OnAppearing()
		{
			base.OnAppearing();

			// Runs after base.OnAppearing, so the base page logic goes first.
			await Update();
		}
        #endregion
    }
}
