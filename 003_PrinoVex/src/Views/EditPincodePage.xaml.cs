/*
 * Code-behind for a page where a pincode is typed twice. Save accepts it only when it is at least
 * four characters long and both entries match. It then raises OnSaveData with the view model and
 * pops the page. Back raises OnCancelDataEntry and pops.
 */
using PrinoVex.ViewModels;

namespace PrinoVex.Views;

public partial class EditPincodePage : ContentPage
{
    /// <summary>
    /// The view model is the source for both events. It stays null when the parameterless
    /// constructor is used.
    /// </summary>
    private EditPincodePageViewModel pageViewModel;
    public event SaveData OnSaveData;
    public event CancelDataEntry OnCancelDataEntry;

    public delegate void SaveData(EditPincodePageViewModel source, EventArgs args);
    public delegate void CancelDataEntry(EditPincodePageViewModel source, EventArgs args);

    public EditPincodePage()
    {
        InitializeComponent();
    }

    public EditPincodePage(EditPincodePageViewModel vm)
    {
        this.pageViewModel = vm;
        this.InitializeComponent();
    }

    private async void ButtonBack_Clicked(object sender, EventArgs e)
    {
        // Invoke runs handlers synchronously, so listeners finish before the page is popped.
        OnCancelDataEntry?.Invoke(this.pageViewModel, EventArgs.Empty);
        await Navigation.PopAsync();
    }

    private async void buttonSave_Clicked(object sender, EventArgs e)
    {
        // Voldoet pincode aan eisen?
        if ((entryPinCode.Text?.Length ?? 0) <= 3)
        {
            // A null Text counts as length 0. For example, "123" gives 3, which is at most 3, so
            // the alert is shown.
            await DisplayAlertAsync("Pincode te kort", "Pincode dient minimaal 4 cijfers te hebben \r\n Probeer opnieuw.", "Okay");
        }
        else
        {
            // Is verificatie geslaagd?
            if (entryPinCode.Text.CompareTo(entryPinCode2.Text) != 0)
            {
                // Pincode verificatie niet geslaagd..
                await DisplayAlertAsync("Error", "Pincode komt niet overeen... \r\n Probeer opnieuw.", "Okay");
                // Both entries are cleared so the user re-enters the pincode from scratch.
                entryPinCode.Text = string.Empty;
                entryPinCode2.Text = string.Empty;
            }
            else
            {
                // Save the pincode
                OnSaveData?.Invoke(this.pageViewModel, EventArgs.Empty);
                await Navigation.PopAsync();
            }
        }
    }

    private void imageBackground_Clicked(object sender, EventArgs e)
    {

    }

    private async void entryPinCode_Focused(object sender, FocusEventArgs e)
    {
        // Scrolls the main view to its end, animated, whenever the pincode entry gains focus.
        await scrollViewMain.ScrollToAsync(scrollViewMain, ScrollToPosition.End, true);
    }
}
