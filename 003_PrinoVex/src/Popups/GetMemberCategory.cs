/*
 * Shows a popup whose content is a combo box filled with member categories read from the app
 * database; the template is only built inside InitializePopup, so that call has to finish first.
 * Picking an entry stores its RowGuid, sets ItemSelected and raises OnMemberCategorySelected.
 */
using PrinoVex.Database.Models;
using Syncfusion.Maui.Inputs;
using Syncfusion.Maui.Popup;
using System;
using System.Collections.Generic;

namespace PrinoVex.Popups
{
    public class GetMemberCategory : SfPopup
    {
        public delegate void OnMemberCategorySelectedHandler(GetMemberCategory source, MemberCategories memberCategory);
        public event OnMemberCategorySelectedHandler OnMemberCategorySelected;

        public bool ItemSelected { get; set; }

        public Guid MemberCategoriesRowGuid { get; set; }

        public async Task InitializePopup() {
            List<MemberCategories> itemSource = await App.Engine.Database.GetMemberCategories();
            ContentTemplate = new Microsoft.Maui.Controls.DataTemplate(() =>
            {
                SfComboBox popupContent = new SfComboBox();
                popupContent.ItemsSource = itemSource;
                // Starts with nothing chosen, so the first pick always fires SelectionChanged.
                popupContent.SelectedIndex = -1;
                popupContent.TextMemberPath = nameof(MemberCategories.Name);
                popupContent.SelectionChanged += ((sender, args) =>
                {
                    // A cleared choice empties the stored Guid but leaves ItemSelected as it was,
                    // so it stays true once anything was picked.
                    if (popupContent.SelectedIndex < 0 || popupContent.SelectedItem == null)
                    {
                        MemberCategoriesRowGuid = Guid.Empty;
                        return;
                    }

                    ItemSelected = true;
                    MemberCategoriesRowGuid = (popupContent.SelectedItem as MemberCategories)?.RowGuid ?? Guid.Empty;
                    // An item that isn't a MemberCategories is passed on as a new, empty
                    // MemberCategories rather than null.
                    OnMemberCategorySelected?.Invoke(this, popupContent.SelectedItem as MemberCategories ?? new MemberCategories());
                });

                popupContent.HorizontalTextAlignment = Microsoft.Maui.TextAlignment.Center;
                return popupContent;
            });
        }
    }
}
