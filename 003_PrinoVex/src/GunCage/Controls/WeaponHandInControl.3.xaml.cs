/*
 * Builds a printable hand-in form for a loaned weapon and shows it in the control's PDF viewer.
 * The weapon and feature flags are stored first, then the member is loaded from the shopping
 * basket's member row GUID. A weapon whose title contains "breek" or "break" takes a
 * three-signature path: the member, club representative and administrator become the form's
 * persons, and the break-weapon form is generated. Any other weapon gets a two-signature layout
 * with only the member. The resulting PDF bytes replace the viewer's document, and any exception
 * is logged and reported to the user in an alert.
 */
using System.ComponentModel;
using PrinoVex.Models;
using Microsoft.Extensions.Logging;
using PrinoVex.PdfReports;
using System.Linq;
using PrinoVex.Database.Models;
using Syncfusion.XlsIO;
using Syncfusion.XlsIO.Implementation;
using static Microsoft.Maui.ApplicationModel.Permissions;
using Syncfusion.Pdf.Parsing;
using PrinoVex.Enums;
using PrinoVex.GunCage.Database;

namespace PrinoVex.GunCage.Controls;

public partial class WeaponHandInControl : ContentView
{
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Callers cannot await this method, so the viewer's document changes only after the
    /// asynchronous loads and PDF generation finish.
    /// </summary>
    public async void SetWeaponHandInControl(Weapons weapon, FeatureFlags featureFlags)
    {
        try
        {
            // These fields are set before the guard, so they are updated even when no form is
            // produced.
            this.featureFlags = featureFlags;
            this.weapon = weapon;
            // Returning here keeps whatever document the viewer already shows, because its pages
            // have not been cleared yet.
            if (weapon == null || weapon.LoanRowGuid == "")
            {
                return;
            }

            Weapon.Document.Pages.Clear();
            // The member comes from the shared basket, not from the weapon.
            var memberData = await App.Engine.Database.GetShooterDataByRowGuid(GunCageShoppingBasket.MemberRowGuid);
            var member = await MemberData.Convert(memberData);

            var loanWeaponHandIn = new LoanWeaponHandIn();
            var weaponModel = await WeaponsModel.Convert(weapon);
            // The title is lower-cased before matching, so "Break Action" or "BREEK" both take the
            // break path.
            bool isBreakweapon = weaponModel.Title.ToLower().Contains("breek") || weaponModel.Title.ToLower().Contains("break");

            var persons = new List<MemberData>();

            if (isBreakweapon)
            {
                // The toggles run only while SignatureLine1 is hidden, so once a layout has made
                // it visible, later calls leave the labels as they are.
                if (SignatureLine1.IsVisible == false)
                {
                    SignatureLine1.IsVisible = true;
                    SignatureLine2.IsVisible = true;
                    SignatureLine3.IsVisible = true;
                    AdministratorNameLabel.IsVisible = true;
                    ClubRepresentativeNameLabel.IsVisible = true;
                    MemberNameLabel.IsVisible = true;
                    SignatureBoxControl.IsVisible = true;
                    SignAdministratorNameLabel.IsVisible = true;
                    ClubRepresentativeControl.IsVisible = true;
                    MemberControl.IsVisible = true;
                    NameLabel1.IsVisible = false;
                    WeaponNameLabel1.IsVisible = false;
                    DateLabel1.IsVisible = false;
                    NameLabel2.IsVisible = false;
                    WeaponNameLabel2.IsVisible = false;
                    DateLabel2.IsVisible = false;
                    NameLabel2.IsVisible = false;
                    MemberControl.IsVisible = false;
                    SignatureBoxControl.IsVisible = false;
                    LineChar2.IsVisible = true;
                }
                // Order matters to the form: member first, then club representative, then
                // administrator; the last two carry only a name.
                persons.Add(member);
                persons.Add(new MemberData
                {
                    Name = ClubRepresentativeName,
                });
                persons.Add(new MemberData
                {
                    Name = SignAdministratorName,
                });
                loanWeaponHandIn.Persons = persons;
                // The converted model is kept in the weapons field as well as passed to the form.
                weapons = await WeaponsModel.Convert(weapon);
                loanWeaponHandIn.Weapon = weapons;
                pdfResult = await loanWeaponHandIn.GetBreakWeaponHandIn();
                if (pdfResult != null)
                {
                    // The stream is rewound so PdfLoadedDocument reads the generated bytes from
                    // the start.
                    var stream = new MemoryStream(pdfResult.Data);
                    stream.Position = 0;
                    var pdfDocument = new PdfLoadedDocument(stream);
                    Weapon.Document = pdfDocument;
                }
                // Returning keeps the standard layout and form from overwriting the break-weapon
                // form.
                return;
            }
            if (SignatureLine1.IsVisible == false)
            {
                SignatureLine1.IsVisible = true;
                SignatureLine2.IsVisible = true;
                NameLabel1.IsVisible = true;
                WeaponNameLabel1.IsVisible = true;
                DateLabel1.IsVisible = true;
                NameLabel2.IsVisible = true;
                WeaponNameLabel2.IsVisible = true;
                DateLabel2.IsVisible = true;
                MemberNameLabel.IsVisible = false;
                AdministratorNameLabel.IsVisible = false;
                ClubRepresentativeNameLabel.IsVisible = false;
                MemberControl.IsVisible = false;
                SignatureBoxControl.IsVisible = false;
            }

            // Only the member signs the standard hand-in form.
            persons.Add(member);
            loanWeaponHandIn.Persons = persons;

            // Only these seven properties are copied into a fresh model for the standard form.
            var weaponModels = new WeaponsModel
            {
                Title = weaponModel.Title,
                Brand = weaponModel.Brand,
                BrandType = weaponModel.BrandType,
                Code = weaponModel.Code,
                Quantity = weaponModel.Quantity,
                SerialNumber = weaponModel.SerialNumber,
                Officer = weaponModel.Officer,
            };
            loanWeaponHandIn.Weapon = weaponModels;
            pdfResult = await loanWeaponHandIn.GetWeaponHandIn();
            // A null result leaves the viewer with the pages cleared earlier.
            if (pdfResult != null)
            {
                var stream = new MemoryStream(pdfResult.Data);
                stream.Position = 0;
                var pdfDocument = new PdfLoadedDocument(stream);
                Weapon.Document = pdfDocument;
            }
        }
        catch (Exception ex)
        {
            // The error is logged and shown, and the method ends without rethrowing.
            _Log.LogError(ex, "Error while generating weapon loan hand-in form.");
            await App.Page.DisplayAlertAsync("Storing...", $"Software storing. Wapen retour formulier kan niet worden geprint. Neem contact opmet uw systeembeheerder. (Error: {ex.Message})", "Okay");
            return;
        }
    }
}
