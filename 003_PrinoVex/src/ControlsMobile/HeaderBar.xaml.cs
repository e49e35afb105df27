/*
 * Header bar whose bindable title is copied into the view model serving as its binding context,
 * and whose app icon opens an about page on the navigation stack.
 */
using PrinoVex.ControlsModels;
using PrinoVex.Views;

namespace PrinoVex.ControlsMobile;

public partial class HeaderBar : Grid
{
	private readonly HeaderBarViewModel PageViewModel;

	public static readonly BindableProperty HeaderTitleProperty = BindableProperty.Create(
		nameof(HeaderTitle),
		typeof(string),
		typeof(HeaderBar),
		string.Empty,
		propertyChanged: HeaderTitleChanged);

	/// <summary>
	/// The third argument is the new value: a null or non-string value becomes an empty string, and
	/// nothing is copied unless the binding context is a HeaderBarViewModel.
	/// </summary>
	private static void HeaderTitleChanged(BindableObject b, object o, object arg3)
	{
		if(b.BindingContext is HeaderBarViewModel pageviewmodel)
			pageviewmodel.HeaderText = arg3 as string ?? string.Empty;
	}
	public HeaderBar()
	{
		InitializeComponent();
	}

	private async void imageButtonAppIcon_Clicked(object? sender, EventArgs e)
	{
		// Relies on the bar's Navigation stack supporting pushes.
		await Navigation.PushAsync(new AboutPage() );
	}

	private string HeaderTitle
	{
		get => (string)GetValue(HeaderTitleProperty);
		set => SetValue(HeaderTitleProperty, value);
	}

	private void ImageButtonFeedback_Clicked(object? sender, EventArgs e)
	{
	}
}
