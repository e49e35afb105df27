/*
 * Builds a data template whose content is an AttributesSelectionControl bound to the view model's
 * selected XLS attributes.
 */
using Microsoft.Maui.Storage;
using PrinoVex.Services;
using PrinoVex.ViewModels;
using PrinoVex.XlsReports.Models;
using PrinoVex.XlsReports.Controls;
namespace PrinoVex.Views;

public partial class MemberPage : ContentPage
{
    private static DataTemplate CreateSelectedAttributesTemplate()
    {
        // The factory runs on every instantiation, so each use gets its own control.
        return new DataTemplate(() =>
        {
            AttributesSelectionControl attributesSelection = new AttributesSelectionControl();
            // The path resolves against the inherited BindingContext.
            attributesSelection.SetBinding(AttributesSelectionControl.SelectedAttributesProperty, new Binding(nameof(MemberPageViewModel.XlsSelectedAttributes)));
            return attributesSelection;
        });
    }
}
