/*
 * Code-behind page that only builds its XAML-defined layout in the constructor and hands the
 * appearing event straight to the base class.
 */
namespace PrinoVex.TrainingRegister;

using CommunityToolkit.Maui.Extensions;

using PrinoVex.TrainingRegisterViewModels;
using PrinoVex.Models;

using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;



public partial class MainPage : ContentPage
{
	private readonly MainPageViewModel _PageViewModel;


	public MainPage()
	{
		InitializeComponent();
	}

	protected async override void OnAppearing()
	{
		base.OnAppearing();
	}
}
