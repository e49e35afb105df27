using PrinoVex.ViewModels;

namespace PrinoVex.Views;

/// <summary>
/// Represents the About page of the PrinoVex application, displaying version information and developer
/// details.
/// </summary>
/// <remarks>The AboutPage class provides a user interface for viewing application version and developer
/// information. It initializes relevant controls and manages user interactions, such as navigating back to the
/// previous page.</remarks>
public partial class AboutPage : ContentPage
{
    /// <summary>
    /// Never assigned here. The page's view model is the instance created by BindingContext in the
    /// XAML, so this field stays null.
    /// </summary>
    private readonly AboutPageViewModel _PageViewModel;

    /// <summary>
    /// Initializes a new instance of the AboutPage class and sets up required UI components.
    /// </summary>
    /// <remarks>The constructor prepares the AboutPage for user interaction. Call this constructor when
    /// creating a new AboutPage instance to ensure all necessary UI elements are available.</remarks>
    public AboutPage()
    {
        // Builds the XAML tree, which also creates the AboutPageViewModel used as the binding
        // context.
        InitializeComponent();
    }

    /// <summary>
    /// Handles navigation back to the previous page when the close button is clicked.
    /// </summary>
    /// <remarks>This method asynchronously navigates to the previous page in the navigation stack. It is
    /// typically used to allow users to exit the current page and return to the previous context in the
    /// application.</remarks>
    /// <param name="sender">The source of the event, typically the button that was clicked.</param>
    private async void ButtonClose_Clicked(object sender, EventArgs e)
    {
        // The XAML hides and disables the Shell back button, so this button is the page's own way
        // back. It pops only the top page of the navigation stack.
        await Navigation.PopAsync();
    }
}
