/*
 * Loads a member's record and this year's card types, fills the labels and card list, then
 * refreshes the button. All of it runs between LockLoad and UnlockLoad, the latter in finally so a
 * failing database call still releases the lock; UI writes are posted to the main thread.
 */
using PrinoVex.Database.Models;
using PrinoVex.Models;

namespace PrinoVex.SYTAREX.Controls;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class SytarexCardControl : ContentView
{
    public async Task LoadMemberSytarex()
    {
        await LockLoad();

        try
        {
            MemberData = await App.Engine.Database.GetMemberDataByMemberGuid(MemberDataRowGuid);

            MainThread.BeginInvokeOnMainThread(() =>
            {
                MemberDataRowGuid = MemberData.MemberDataRowGuid;
                AgeTextLabel.Text = $"Geboren op: {MemberData.BirthDay:d}, Leeftijd: {MemberData.Age} jaar";

                ShooterCategoryLabel.Text = MemberData.ShooterCategory;

                // A classification of zero or less shows "--".
                if (MemberData.SportClassification > 0)
                    SportClassificationLabel.Text = $"GECL {MemberData.SportClassification}";
                else SportClassificationLabel.Text = "--";

                SportLicenseLabel.Text = $"Schietlicentie: {MemberData.LicenseNumber}";
                ShootingBondNumberLabel.Text = $"Schietbond Nr:{MemberData.NumberShootingBond}";
            });

            List<SytarexTypes> sytarexTypes = null;

            // In sale mode no card types are fetched, so the list stays empty.
            if (SaleMode == false)
                sytarexTypes = await App.Engine.Database.GetSytarexTypesForMemberData(MemberDataRowGuid, DateTime.Now.Year);
            else
                sytarexTypes = new();

            // Loops over a ToList copy because the list itself is shrunk inside the loop; any type
            // with no matching CardType in the user's card definitions is removed.
            foreach (SytarexTypes sytarexType in sytarexTypes.ToList())
            {
                if (App.CurrentUserFile.MySytarexCardDefinition.Any(x => x.CardType == sytarexType.SytarexTypeInt))
                    continue;
                else
                    sytarexTypes.Remove(sytarexTypes.Where(x => x.SytarexTypeInt == sytarexType.SytarexTypeInt).First());

            }

            MainThread.BeginInvokeOnMainThread(() =>
            {
                SytarexCards = sytarexTypes;
            });

            await UpdateSytarexButton();
        }
        finally
        {
            UnlockLoad();
        }
    }
}
