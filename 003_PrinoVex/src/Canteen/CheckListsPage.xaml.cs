/*
 * Gathers nine checkbox states when Next is tapped, passes them to any OnNext subscriber, then
 * closes the page by popping it from navigation.
 */
using PrinoVex.Canteen.PageViewModels;

namespace PrinoVex.Canteen;

public partial class CheckListsPage : ContentPage
{
    public CheckListsPage()
    {
        InitializeComponent();
    }

    public delegate void OnNextHandler(CheckListsPage source, List<bool> checkedItems);
    public event OnNextHandler OnNext;

    private async void ButtonNext_Clicked(object sender, EventArgs e)
    {
        if (OnNext != null)
        {
            // Position 0 is CheckListOption1 and position 8 is CheckListOption9, so subscribers
            // read each answer by index.
            List<bool> checklistItemsChecked = [CheckListOption1.IsChecked, CheckListOption2.IsChecked, CheckListOption3.IsChecked, CheckListOption4.IsChecked,
                CheckListOption5.IsChecked, CheckListOption6.IsChecked, CheckListOption7.IsChecked, CheckListOption8.IsChecked, CheckListOption9.IsChecked];
            OnNext(this, checklistItemsChecked);
        }

        // Runs even without a subscriber.
        await Navigation.PopAsync();
    }
}
