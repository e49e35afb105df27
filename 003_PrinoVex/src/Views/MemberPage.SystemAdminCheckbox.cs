namespace PrinoVex.Views
{
    public partial class MemberPage : ContentPage
    {
        /// <summary>
        /// Wordt uitgevoerd wanneer het vinkje voor systeembeheerder wordt gewijzigd.
        /// Vergelijkt de nieuwe waarde met de opgeslagen gegevens van het lid en toont zo nodig de wachtwoordinvoer.
        /// </summary>
        /// <param name="sender">De checkbox die het event heeft veroorzaakt.</param>
        /// <param name="e">De nieuwe waarde van de checkbox.</param>
        private async void OnSystemAdminCheckboxChanged(object sender, CheckedChangedEventArgs e)
        {
            var shooter = await App.Engine.Database.GetShooterDataByID(_PageViewModel.MemberData.Lid_nr);
            var me = await Models.MemberData.Create(shooter!);

            if (me!.SystemAdministrator == e.Value && !_PageViewModel.CheckboxSystemAdministrator_PreviousState.HasValue)
            {
                // onthoud de beginwaarde
                _PageViewModel.CheckboxSystemAdministrator_PreviousState = e.Value;
                return;
            }

            if (_PageViewModel.CheckboxSystemAdministrator_PreviousState == me.SystemAdministrator && me.SystemAdministrator && e.Value)
            {
                _PageViewModel.CheckboxSystemAdministrator_PreviousState = e.Value;
                return;
            }

            _PageViewModel.AskForPasswordVisible = e.Value;
            _PageViewModel.EnteredPassword = string.Empty;

            if (e.Value)
            {
                var UserSettings = await App.Engine.Database.GetUserSettingsAsync(_PageViewModel.MemberData.Lid_nr);
                _PageViewModel.EnteredPassword = UserSettings.PinCode;
            }

            _PageViewModel.CheckboxSystemAdministrator_PreviousState = e.Value;
        }
    }
}
