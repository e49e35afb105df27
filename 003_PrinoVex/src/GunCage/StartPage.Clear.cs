/*
 * Resets the start page to its starting state and seeds default weapon categories. Clear empties
 * each child control, resets the view model with the abort flag, returns to the member login menu
 * item, and then hands ResetView to the main thread before InitializeControls runs.
 */
using System.Runtime.InteropServices;
using PrinoVex.Database.Models;
using PrinoVex.SYTAREX;
using PrinoVex.Interfaces;
using PrinoVex.Models;
using PrinoVex.GunCage.Models;
using Microsoft.Maui.ApplicationModel;
using System.Runtime;

namespace PrinoVex.GunCage
{
    public partial class StartPage : ContentPage, IDisposable, IContentPageBusyIndicator
    {
        #region Public/Protected methods

        public async Task Clear(bool isAborted = false)
        {
            // Child controls are cleared one after another, and SytarexCardCtrl.Clear is the only
            // call in the sequence that is not awaited.
            await CheckoutCtrl.Clear();
            await MemberOverviewCtrl.Clear();
            await WeaponHandInCtrl.Clear();
            await TopUpBalanceCtrl.Clear();
            SytarexCardCtrl.Clear();
            // The view model is reset only after every child control has been cleared, and
            // isAborted is passed through unchanged.
            await _PageViewModel.ResetPage(isAborted);

            await MoveToMenuPosition(EnumTrainingMenuItems.member_login);
            MainThread.BeginInvokeOnMainThread(ResetView);
            InitializeControls();
        }
        #endregion

        private async void ShowHandOutTargets()
        {
            // The active item is set first so that MoveToMenuPosition reads the handout targets
            // position from the view model.
            _PageViewModel.ActiveMenuItem = EnumTrainingMenuItems.handout_targets;
            await MoveToMenuPosition(_PageViewModel.ActiveMenuItem);
        }

        private static async void CreateDefaultWeaponCategories()
        {
            // Three categories are saved with experience levels 1 to 3, each with a new RowGuid
            // and false as the second argument.
            await App.Engine.Database.SaveWeaponCategory(new WeaponCategory()
            {
                ExperienceLevel = 1,
                Name = "Categorie 1",
                Description = "Dit is een klein caliber pistool, klein caliber revolver, klein caliber geweer (niet semi-automatisch) of klein caliber karabijn (niet semi-automatisch).",
                RowGuid = Guid.NewGuid()
            }, false);

            await App.Engine.Database.SaveWeaponCategory(new WeaponCategory()
            {
                ExperienceLevel = 2,
                Name = "Categorie 2",
                Description = "Groot caliber pistool of revolver t/m 9mm, groot caliber geweer (niet semi-automatisch).",
                RowGuid = Guid.NewGuid()
            }, false);

            await App.Engine.Database.SaveWeaponCategory(new WeaponCategory()
            {
                ExperienceLevel = 3,
                Name = "Categorie 3",
                Description = "Vuurwapens in de vorm van geweren, revolvers en pistolen semi-automatisch.",
                RowGuid = Guid.NewGuid()
            }, false);
        }
    }
}
