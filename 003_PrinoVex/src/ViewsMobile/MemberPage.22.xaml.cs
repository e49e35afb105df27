/*
 * Builds each data template item as a new attributes selection control whose selected attributes
 * are bound to the view model's XlsSelectedAttributes.
 */
using PrinoVex.ViewModels;
using PrinoVex.XlsReports.Controls;
using Microsoft.Maui.Controls;

namespace PrinoVex.ViewsMobile;

public partial class MemberPage : ContentPage
{
    private sealed partial class nx
    {
        internal object LoadDataTemplate()
        {
            AttributesSelectionControl attributesSelectionControl = new();
            // The typed lambda binding resolves only when the control's binding context is a
            // MemberPageViewModel.
            attributesSelectionControl.SetBinding(
                AttributesSelectionControl.SelectedAttributesProperty,
                static (MemberPageViewModel viewModel) => viewModel.XlsSelectedAttributes);
            return attributesSelectionControl;
        }
    }
}
