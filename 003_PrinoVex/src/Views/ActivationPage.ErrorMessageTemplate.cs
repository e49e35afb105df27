/*
 * Supplies a factory for a data template whose content is a centered label on white, with its text
 * bound to an ErrorMessage property.
 */
using Camera.MAUI;
using PrinoVex.Helpers;
using PrinoVex.ViewModels;
using Microsoft.Maui.Media;
using System.Security.Cryptography.X509Certificates;

namespace PrinoVex.Views;

public partial class ActivationPage : ContentPage
{
	private static DataTemplate CreateErrorMessageTemplate()
	{
		return new DataTemplate(() =>
		{
			var label = new Label
			{
				BackgroundColor = Colors.White,
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalTextAlignment = TextAlignment.Center
			};
			// The path resolves against the label's binding context, which must expose
			// ErrorMessage.
			label.SetBinding(Label.TextProperty, nameof(ActivationPageViewModel.ErrorMessage));
			return label;
		});
	}
}
