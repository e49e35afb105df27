/*
 * Content view holding error messages: ShowError replaces them with one message, and
 * ClearValidation empties them.
 */
namespace PrinoVex.Controls;

public partial class ValidationLabel : ContentView
{

    public ValidationLabel()
    {
        ErrorMessages = [];
        InitializeComponent();

    }

    public void ShowError(string message)
    {
        ErrorMessages =
        [
            message
        ];
    }

    public void ClearValidation()
    {
        ErrorMessages = [];
    }
}
