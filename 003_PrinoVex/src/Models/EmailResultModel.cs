using CommunityToolkit.Mvvm.ComponentModel;
using PrinoVex.Send;
using Microsoft.Maui.Controls;

namespace PrinoVex.Models
{
    public partial class EmailResultModel : ObservableObject
    {
        #region Database properties

        /// <summary>
        /// Gets or sets a value indicating whether gets or sets the success
        /// </summary>
        [ObservableProperty] private bool success;

        /// <summary>
        /// Gets or sets the email address
        /// </summary>
        [ObservableProperty] private string emailAddress;

        /// <summary>
        /// Gets or sets the full name
        /// </summary>
        [ObservableProperty] private string fullName;

        /// <summary>
        /// Gets or sets the email message
        /// </summary>
        [ObservableProperty] private BrivevioEmailMessage emailMessage;

        /// <summary>
        /// Gets or sets the success image
        /// </summary>
        [ObservableProperty] private ImageSource successImage;

        #endregion

        /// <summary>
        /// Generated hook that runs only when Success actually changes value.
        /// </summary>
        partial void OnSuccessChanged(bool value)
        {
            // Only true sets an image; going back to false leaves any earlier SuccessImage in
            // place.
            if (Success)
            {
                // Without this the result row would show no success icon after a send.
                SuccessImage = Core.Engine.GetOkImage;
            }
        }
    }
}
