/*
 * A finance menu view whose highlight property recolours the logout button and whose report button
 * raises OnMenuClicked for subscribers. The logout button raises no event and pops the current
 * page from the navigation stack.
 */
using PrinoVex.Helpers;

namespace PrinoVex.FinancialManagement.Controls
{
    public partial class MenuControl : ContentView
    {
        public static readonly BindableProperty FinanceManagerProperty =
            BindableProperty.Create(nameof(FinanceManager), typeof(bool), typeof(MenuControl), false);

        /// <summary>
        /// Changing this value runs MenuItemHighlightPropertyChanged, which applies the highlight.
        /// </summary>
        public static readonly BindableProperty MenuItemHighlightProperty =
            BindableProperty.Create(nameof(MenuItemHighlight), typeof(Models.EnumFinanceMenuItems), typeof(MenuControl), Models.EnumFinanceMenuItems.not_set, propertyChanged: MenuItemHighlightPropertyChanged);

        public delegate void OnMenuClickedHandler(MenuControl source, Models.EnumFinanceMenuItems menuItem);
        public event OnMenuClickedHandler? OnMenuClicked;

        public MenuControl()
        {
            InitializeComponent();
        }

        public bool FinanceManager
        {
            get => (bool)GetValue(FinanceManagerProperty);
            set => SetValue(FinanceManagerProperty, value);
        }

        public Models.EnumFinanceMenuItems MenuItemHighlight
        {
            get => (Models.EnumFinanceMenuItems)GetValue(MenuItemHighlightProperty);
            set => SetValue(MenuItemHighlightProperty, value);
        }

        private static void MenuItemHighlightPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // Skips the update if the callback fires for any object other than a MenuControl.
            if (bindable is not MenuControl menuControl)
                return;

            var menuItem = (Models.EnumFinanceMenuItems)newValue;

            // Resetting first clears an earlier logout highlight when another item is chosen.
            menuControl.ButtonLogout.SetDefaultButtonColor();

            if (menuItem == Models.EnumFinanceMenuItems.logout)
                menuControl.ButtonLogout.SetHighlightButtonColor();
        }

        private void Button_YE_Report_Clicked(object? sender, EventArgs? e)
        {
            // With no subscribers, the null-conditional call does nothing.
            OnMenuClicked?.Invoke(this, Models.EnumFinanceMenuItems.year_end_report);
        }

        private async void ButtonLogout_Clicked(object? sender, EventArgs? e)
        {
            await this.Navigation.PopAsync();
        }
    }
}
