using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using System.Threading;
using System.Threading.Tasks;
using System.Diagnostics;
using CommunityToolkit.Mvvm.Input;
using PrinoVex.Database.Models;
using PrinoVex.GunCage.ScannerControls;
using PrinoVex.GunCage.MainViews;

namespace PrinoVex.GunCage.Controls
{
    #region Class: WeaponsHandOutControl
    public partial class WeaponsHandoutControl : ContentView
    {
        #region Data elements.-

        public event ShowSytarexCardsHandler ScanNFCCardClicked;
        #endregion Data elements.-

        #region Constructor(s).-
        public WeaponsHandoutControl()
        {
            this.InitializeComponent();
        }
        #endregion Constructor(s).-

        #region Method(s).-
        #region Method: CloseClicked
        private async void HandOutWeaponAndAmmo(List<ShootingRecordAmmoSummaryModel> returnedItems)
        {
            this.GunCageShoppingBasket.RegisteredWeaponCategory = ELicenseWeaponCategory.Registration;
            
            #region Controleer of wapen bij schutter hoort.-
            App.Page.Navigation.PushModalAsync(new ProgreeBar());

            PrinoVex.Models.MemberData? selectedShooter = await PrinoVex.Models.MemberData
                    .GetMemberDataByMemberID(new PersonIdKeyGeneratorModel(PrinoVex.Services.NetworkCommunication.eServerSelection.Live26),
                                             this.GunCageShoppingBasket.MemberID,
                                             returnedItems[0].RegisteredOwnerMemberRowGuid);

            try
            {
                await App.Page.Navigation.PopModalAsync();
            }
            catch (Exception ex)
            {
                App.ErrorMessage($"Error message :{ex.Message}", "1AA2704C6FD9212C");
            }
            finally
            {
            }

            if (selectedShooter is not null)
            {
                this.GunCageShoppingBasket.RegisteredOwnerMemberRowGuid = selectedShooter.RowGuid;
                this.GunCageShoppingBasket.PersonId = selectedShooter.PersonId;

                if (this.GunCageShoppingBasket.MemberID != this.GunCageShoppingBasket.RegisteredMemberID)
                {
                    App.Page.Navigation.PushModalAsync(new ProgreeBar());

                    var issueOtherMemberWeapons = await this.MenuCtrl.HandoutIllegalWeapon.SetIllegalWeaponIssueInfo(DateTime.Now);
                    string errorRetVal;

                    var issueOtherMemberWeaponResult = await issueOtherMemberWeapons.SendIllegalWeaponIssue(Database.Models.eRunFrom.WeaponHandout);

                    try
                    {
                        await App.Page.Navigation.PopModalAsync();
                    }
                    catch (Exception ex)
                    {
#if DEBUG
                        Debug.WriteLine(ex.Message);
#endif
                    }

                    if ((issueOtherMemberWeaponResult is null) ||
                        (issueOtherMemberWeaponResult.RowGuid == Guid.Empty))
                    {
                        errorRetVal = "Selectie kan niet worden uitgegeven.\r\nNeem contact op met systeembeheerder.";
                        #region Log: Saving item failure
#if DEBUG
                        Debug.WriteLine("6830E73CED4001AB");
                        Debug.WriteLine(errorRetVal);
#endif
                        await App.Current.Windows[0].Page.DisplayAlertAsync("Error!", errorRetVal, "Okay");
                        #endregion Log: Saving item failure

                        return;
                    }
                }
                else
                {
                    #region Controleer huidige handout van dit wapen bij deze schutter.-

                    App.Page.Navigation.PushModalAsync(new ProgreeBar());

                    var handoutLogEntries = await PrinoVex.Models.WeaponHandoutLog.GetWeaponHandedOutByMemberRowGuidAndWeaponRowGuid(
                                                                       this.GunCageShoppingBasket.MemberRowGuid,
                                                                       this.SelectedWeapon.RowGuid);

                    try
                    {
                        await App.Page.Navigation.PopModalAsync();
                    }
                    catch (Exception ex)
                    {
                        App.ErrorMessage($"Error message :{ex.Message}", "93C547B7283E9F48");
                    }
                    finally
                    {
                    }

                    if ((handoutLogEntries is not null) &&
                            (handoutLogEntries.Count > 0))
                    {
                        this.WpCurrentWeaponRentalHandout.Children.Clear();


                        bool ammoIssued = false;
                        foreach (var handoutLogEntry in handoutLogEntries)
                        {
                            var currentWeaponRentalHandout = new WeaponHandoutItem(true);

                            currentWeaponRentalHandout.HorizontalOptions = LayoutOptions.Fill;
                            currentWeaponRentalHandout.IssueDate = handoutLogEntry.HandedOutTimestampLocal;
                            currentWeaponRentalHandout.WeaponName = returnedItems[0].WeaponCategory;

                            if (handoutLogEntry.SignOutTimestampHasValue == false)
                            {
                                currentWeaponRentalHandout.Status = $"Is niet ingeboekt";
                            }

                            currentWeaponRentalHandout.Margin = new Thickness(0);

                            this.WpCurrentWeaponRentalHandout.Children.Add(currentWeaponRentalHandout);
                            ammoIssued = ammoIssued || (handoutLogEntry.SignOutTimestampHasValue == false);
                        }

                        if(ammoIssued == true)
                        {
                            return;
                        }
                    }
                    #endregion Controleer huidige handout van dit wapen bij deze schutter.-
                }
            }
            else
            {
                var selectedMemberData = await this.MenuCtrl.InsertNotRegisteredMemberForHandout.GetSelectedMemberData();

                if (selectedMemberData is not null)
                {
                    this.GunCageShoppingBasket.PersonId = selectedMemberData.PersonId;

                    App.Page.Navigation.PushModalAsync(new ProgreeBar());

                    var isCdrPersonIdRetVal = await this.GunCageShoppingBasket.GetIsPersonIDChipCard(selectedMemberData.PersonId);

                    try
                    {
                        await App.Page.Navigation.PopModalAsync();
                    }
                    catch (Exception ex)
                    {
                        App.ErrorMessage($"Error message :{ex.Message}", "F10A4049462DC7DF");
                    }
                    finally
                    {
                    }

                    if (isCdrPersonIdRetVal.Contains(eMagister.ChipCardPersonIdRegisterred))
                    {
                        await this.MenuCtrl.InsertNotRegisteredMemberForHandout.InsertNotRegisteredMemberForHandoutAmmoOnly5(returnedItems);
                    }
                    else
                    {
                        var confirmChipCard = await this.MenuCtrl.ConfirmChipCard.WaitForResponse("\uf52d", "Chipkaart lid bevestigen", $"{selectedMemberData.FullName}");

                        switch (confirmChipCard)
                        {
                            case true:
                                await this.MenuCtrl.InsertNotRegisteredMemberForHandout.InsertNotRegisteredMemberForHandoutAmmoOnly2(isCdrPersonIdRetVal, returnedItems);
                                break;

                            case false:
                                break;
                        }
                    }
                }
            }
        }
        #endregion Controleer wapen is uitgegeven aan lid.-
        #endregion Method: CloseClicked

        #region Method: CloseClicked
        public async void ReadNFCCardClicked()
        {
            this.ScanNFCCardClicked?.Invoke(this, EventArgs.Empty);
        }
        #endregion Method: CloseClicked

        #region Method: (Re)Load Weapon
        /// <summary>
        /// https://learn.microsoft.com/en-us/answers/questions/2279821/maui-csharp-how-to-programmatically-reset-a-page-a
        /// https://stackoverflow.com/questions/53443632/reload-page-every-time-i-re-enter-on-it-with-xamarin-forms-and-c-sharp
        /// </summary>
        public async Task Refreshview()
        {
            this.Clear();
            this.GunCageShoppingBasket.CaliberRowGuid = Guid.Empty;
            this.GunCageShoppingBasket.IsCaliberTypeVisbile = false;
            this.GunCageShoppingBasket.IsWeaponSelectionVisbile = false;
            
            var cancellationTokenSourceSetWeaponAvailable = new CancellationTokenSource();
            cancellationTokenSourceSetWeaponAvailable.CancelAfter(TimeSpan.FromSeconds(10));

            var showInfoResult = await this.MenuCtrl.AlertMessageCtrl.WaitForResponse("Wapen uitgecheckt\r\n\r\nDit wapen is nu als uitgecheckt gemarkeerd voor een wedstrijd. ",
                                                                                       Microsoft.Maui.Graphics.Colors.Green,
                                                                                       cancellationTokenSourceSetWeaponAvailable.Token,
                                                                                       false);
            await this.Load();
        }
        #endregion Method: (Re)Load Weapon

        #region Method: CloseClicked
        [RelayCommand]
        private async Task HandOutWeaponClicked()
        {
            Database.Models.eRunFrom runFrom = Database.Models.eRunFrom.WeaponHandout;

            if ((this.GunCageShoppingBasket.RegisteredWeaponCategory == Database.Models.ELicenseWeaponCategory.None) &
                (this.GunCageShoppingBasket.RegisteredLicenseCategory == Database.Models.eLicenseType.None))
            {
                #region Informatie.-
                await App.Page.DisplayAlertAsync("Informatie",
                                                  "Dit lid is niet gemachtigd om dit wapen uit te geven.\r\nGebruik een andere schutter.\r\n\r\nHoe kan dit?\r\nLid, Kaartje of Vergunning is gephotoshoped.\r\nHeeft het lid een andere wapensectie dan de GunCage.\r\n\r\nNeem contact op met systeembeheerder.",
                                                  "OK");
                #endregion Informatie.-
                
                return;
            }

            #region Controleer wapen toegelaten.-
            SelectablePerson selectedPerson;
            if (this.GunCageShoppingBasket.RegisteredOwnerMemberRowGuid == this.SelectedWeapon.MemberRowGuid)
            {
                selectedPerson = this.GunCageShoppingBasket.SelectedMemberData;
#if DEBUG
                this.GunCageShoppingBasket.RegisteredOwnerMemberRowGuid = Guid.Parse("1C6BE8F2-42AA-4FDD-949D-80FFAB494733");
#endif
            }
            else
            {
                selectedPerson = new SelectablePerson();
                App.Page.Navigation.PushModalAsync(new ProgreeBar());

                var weaponAdminssionWithSession = await this.SelectedWeapon.GetWeaponAdminssionWithSessionByRowGuid(this.SelectedWeapon.RowGuid);
                
                if (weaponAdminssionWithSession is not null)
                {
                    selectedPerson.ConvertFrom(weaponAdminssionWithSession);
                }

                try
                {
                    await App.Page.Navigation.PopModalAsync();
                }
                catch (Exception ex)
                {
                    App.ErrorMessage($"Error message :{ex.Message}", "720F3943A884FE20");
                }
                finally
                {
                }
            }
            #endregion Controleer wapen toegelaten.-

            #region Controleer wapen heeft toestemming van de eigenaar om te gebruiken.-

            #region Legale wapens
            if (string.IsNullOrEmpty(selectedPerson.PersonId.ToString()) == false)
            {
                switch (selectedPerson.WeaponLaw)
                {
                    case eWeaponLaw.WPN:
                    case eWeaponLaw.WPG:
                        #region Check White List
                        App.Page.Navigation.PushModalAsync(new ProgreeBar());

                        var resultCheckShootingWhiteList = await this.SelectedWeapon.CheckShootingWhiteListByMemberIdMagIdBrivevioId(this.GunCageShoppingBasket.MemberID);

                        try
                        {
                            await App.Page.Navigation.PopModalAsync();
                        }
                        catch (Exception ex)
                        {
                            App.ErrorMessage($"Error message :{ex.Message}", "6B27C38C0B2A9F10");
                        }
                        finally
                        {
                        }

                        switch (resultCheckShootingWhiteList)
                        {
                            #region Result OK
                            case eWeaponAdmittanceType.OK:
                                ;
                                break;
                            #endregion Result OK

                            #region Result MatchWeaponAllowed
                            case eWeaponAdmittanceType.MatchWeaponAllowed:
                                runFrom = Database.Models.eRunFrom.WeaponHandOutForMatch;
                                
                                #region Cancelation Token to hide button "Verwijderden uit de database"
                                var cancellationTokenSourceHandoutWeaponAndAmmo = new CancellationTokenSource();
                                cancellationTokenSourceHandoutWeaponAndAmmo.CancelAfter(TimeSpan.FromSeconds(20));
                                #endregion Cancelation Token to hide button "Verwijderden uit de database"

                                var confirmSpecialWeaponAdmittance = await this.MenuCtrl.ConfirmChipCard.WaitForResponse("Pas op dit is uitzonderlijk circuus!",
                                                                                                                         "Wapens die maar enkele malen worden toegestaan mogen\r\nalleen voor leden bij wedstrijden ter beschikking worden gesteld.\r\n\r\nKlopt deze gedragsregel?",
                                                                                                                         cancellationTokenSourceHandoutWeaponAndAmmo.Token);
                                    
                                if (confirmSpecialWeaponAdmittance == false)
                                {
                                    return;
                                }

                                break;
                            #endregion Result MatchWeaponAllowed

                            #region Result MemberWithoutSso
                            case eWeaponAdmittanceType.MemberWithoutSso:
                                var confirmWeaponWithoutSso = await this.MenuCtrl.ConfirmChipCard.WaitForResponse(Database.Models.MagisterResources.StatusGeslotenPermanent,
                                                                                                                  "Wapens van leden die geen SSO hebben, mogen nog verkocht worden, tot: 2026-01-01",
                                                                                                                  "Oké");
                                break;
                            #endregion Result MemberWithoutSso

                            #region Result Error
                            case eWeaponAdmittanceType.Error:
                                #region Cancelation Token to hide button "Verwijderden uit de database"
                                var cancellationTokenSourceWeaponTypeError = new CancellationTokenSource();
                                cancellationTokenSourceWeaponTypeError.CancelAfter(TimeSpan.FromSeconds(20));
                                #endregion Cancelation Token to hide button "Verwijderden uit de database"

                                var confirmWeaponTypeError = await this.MenuCtrl.ConfirmChipCard.WaitForResponse(Database.Models.MagisterResources.StatusGeslotenPermanent,
                                                                                                                  "Wap.002 is onbekend bij het BRIVEVIO.",
                                                                                                                  "Toch doorgaan.");

                                if (confirmWeaponTypeError == false)
                                {
                                    return;
                                }
                                
                                break;
                            #endregion Result Error

                            #region Result CountDownMinuteNotReached
                            case eWeaponAdmittanceType.CountDownMinuteNotReached:
                                
                                if (this.SelectedWeapon.ShootingRecordSortByStartTime is not null)
                                {
                                    if (this.SelectedWeapon.ShootingRecordSortByStartTime.Status >= eWeaponStatus.Present)
                                    {
                                        await App.Current.Windows[0].Page.DisplayAlertAsync("Error!",
                                                                                            $"Wapen {this.SelectedWeapon.FamilyName}-{this.SelectedWeapon.FirstName} loopt al op baan.\r\nChipkaart ID: {this.SelectedWeapon.WeaponID}\r\n\r\n- -",
                                                                                            "Okay");

                                        return;
                                    }
                                }
                                break;
                            #endregion Result CountDownMinuteNotReached

                            #region Default
                            default:
                                #region Application error message.-
                                var errorRetVal = $"Nog niet geïmplementeerd {DateTime.Now.ToString("dd mm mmmm yyyy")}";

                               #region Log: Saving item failure
    #if DEBUG
                                System.Diagnostics.Debug.WriteLine("F53CCEF48642EA10");
                                System.Diagnostics.Debug.WriteLine(errorRetVal);
    #endif
                                await App.Current.Windows[0].Page.DisplayAlertAsync("Error!", errorRetVal, "Okay");
                               #endregion Log: Saving item failure
                                #endregion Application error message.-

                                return;
                                #endregion Default
                        }
                        break;
                        #endregion Check White whiteList
                    default:
                        var confirmShootingrange = await this.MenuCtrl.ConfirmChipCard.WaitForResponse("Het BRIVEVIO verkoopt dit wapen niet!!!",
                                                                                                          "Verkopen alleen toegestaan van  \r\nWPN, WPG, WBH, MPI.",
                                                                                                          "Oké");
                        return;
                }
                #endregion Legale wapens

                if (this.SelectedWeapon.MemberRowGuid == Guid.Empty)
                {
                    var issueWeapons = await this.MenuCtrl.HandoutIllegalWeapon.SetIllegalWeaponIssueInfo(DateTime.Now);

                    if (issueWeapons is not null)
                    {
                        App.Page.Navigation.PushModalAsync(new ProgreeBar());
                        
                        var issueWeaponResult = await issueWeapons.SendIllegalWeaponIssue(runFrom);

                        try
                        {
                            await App.Page.Navigation.PopModalAsync();
                        }
                        catch (Exception ex)
                        {
                            App.ErrorMessage($"Error message :{ex.Message}", "5B9A8F50E48A799E");
                        }
                        finally
                        {
                        }

                        if ((issueWeaponResult is null) ||
                            (issueWeaponResult.RowGuid == Guid.Empty))
                        {
                            return;
                        }
                    }
                    else
                    {
                        return;
                    }
                }
            }
            else
            {
                #region Illlegal Weapon => register member. ADHOC
                await App.Page.DisplayAlertAsync("Informatie!",
                                                 "De gebruikershandleiding is nog niet beschikbaar.\r\nAlleen de gasvrij wapens zijn momenteel beschikbaar om te verhuren / lenen.",
                                                 "Okay");
                return;
                #endregion Illlegal Weapon => register member. ADHOC
            }
            #endregion Controleer wapen heeft toestemming van de eigenaar om te gebruiken.-

            #region Controle hoeveelheid te koop.-
            if ((this.SelectedCaliber.CalculatedStockValue.HasValue == false) ||
                (this.SelectedCaliber.CalculatedStockValue.Value < this.GunCageShoppingBasket.RequestedAmmoQuantity))
            {
                string errorRetVal;

                #region Benodigde ammo hoeveelheid groter dan magazijn
                if (this.SelectedCaliber.CalculatedStockValue is null)
                {
                    errorRetVal = $"Het is niet mogelijk de gewenste hoeveelheid munitie te ontvangen.\r\nInformatie tekort schietende munitie wordt automatisch doorgegeven.\r\nNeem contact op met systeembeheerder.";
                    #region Log: Saving item failure

                    await App.Current.Windows[0].Page.DisplayAlertAsync("Mededeling", errorRetVal, "Okay");

                    #endregion Log: Saving item failure

                    return;
                }
                else if (this.SelectedCaliber.CalculatedStockValue.Value < this.GunCageShoppingBasket.RequestedAmmoQuantity)
                {
                    #region Remaining time default string.-
                    var formattedString = new FormattedString();

                    formattedString.Spans.Add(new Span
                    {
                        Text = this.SelectedCaliber.CaliberCategory,
                        ForegroundColor = Microsoft.Maui.Graphics.Colors.Blue,
                        FontSize = App.FontSize
                    });

                    formattedString.Spans.Add(new Span
                    {
                        Text = "   ",
                        FontSize = App.FontSize
                    });

                    formattedString.Spans.Add(new Span
                    {
                        Text = $"{this.GunCageShoppingBasket.RequestedAmmoQuantity}",
                        ForegroundColor = Microsoft.Maui.Graphics.Colors.Red,
                        FontSize = App.FontSize
                    });

                    formattedString.Spans.Add(new Span
                    {
                        Text = $"   aantal curcuizen",
                        FontSize = App.FontSize
                    });
                    #endregion Remaining time default string.-

                    var confirmHandoutNewSwapTeamMember = await this.MenuCtrl.ConfirmSwapTeamMember.WaitForResponse(Resources.Fontawesome.eFontAwesome.Store,
                                                                                                                      "Wilt u hetgeen is gevraagd niet wijzigen, om alles alsnog te accepteren",
                                                                                                                      formattedString,
                                                                                                                      Microsoft.Maui.TextAlignment.Center);
                    if (confirmHandoutNewSwapTeamMember == false)
                    {
                        return;
                    }
                }
                #endregion Benodigde ammo hoeveelheid groter dan magazijn

                this.SelectedCaliber.NewQuantity = this.SelectedCaliber.CalculatedStockValue.Value;

                if (this.SelectedCaliber.MemberRowGuid != Guid.Empty)
                {
                    errorRetVal = await this.SelectedCaliber.SetMemberAmmoOwnerMutation(this.SelectedCaliber.NewQuantity);
                   
                    if (string.IsNullOrEmpty(errorRetVal) == false)
                    {
                        #region CurrentComplaint: Saving item failure
#if DEBUG
                        Debug.WriteLine("10C13ADAF5585D43");
                        Debug.WriteLine($"{(int)DateTime.UtcNow.Subtract(ApplicationNeverShowBackup2EpocheUtc).Days}.{(int)DateTime.UtcNow.Subtract(ApplicationNeverShowBackup2EpocheUtc).Hours}.{(int)DateTime.UtcNow.Subtract(ApplicationNeverShowBackup2EpocheUtc).Minutes}.{(int)DateTime.UtcNow.Subtract(ApplicationNeverShowBackup2EpocheUtc).Seconds}");
                        Debug.WriteLine(errorRetVal);
#endif
                        App.ErrorMessage($"Munitie niet bijgeschreven op schutter account.\r\n\r\n{errorRetVal}", "10C13ADAF5585D43");
                        #endregion CurrentComplaint: Saving item failure

                        return;
                    }
                    else
                    {
                        #region Feedback betreft administratiemutatie munitie. APP: grn-1104,1105
#if DEBUG
                        Debug.WriteLine($"E3FE2390DF268137 {errorRetVal}");
#endif
                        #endregion Feedback betreft administratiemutatie munitie.
                    }
                }
                #endregion Controle hoeveelheid te koop.-
            }

            #region Munitie aantal legaal
            int ammoAmount = 0;
            string caliberCategory = "Kaliber";
            List<ShootingRecordAmmoSummaryModel> returnedItems = [.. await this.GunCageShoppingBasket.GetSelectedItemOfRecordAmmoSummary(this.SelectedWeapon.RegisteredProperty.WeaponCategory)];
            try
            {
                bool registerUsedAmmo = false;

                foreach (var returnedItem in returnedItems)
                {
                    if (returnedItem is not null)
                    {
                        if (returnedItem.AmmoAmount > 0)
                        {
                            ammoAmount = returnedItem.AmmoAmount;
                            caliberCategory = returnedItem.CaliberCategory;
                            registerUsedAmmo = false;
                            break;
                        }
                        else if (returnedItem.UsedAmmoAmount > 0)
                        {
                            ammoAmount = returnedItem.UsedAmmoAmount;
                            caliberCategory = returnedItem.CaliberCategory;
                            registerUsedAmmo = true;
                            break;
                        }
                        else
                        {
                            caliberCategory = returnedItem.CaliberCategory;
                        }
                    }
                }
                
                if (ammoAmount == 0)
                {
                    if (registerUsedAmmo == true)
                    {
                        if (returnedItems.Count > 0)
                        {
                            returnedItems[0].UsedAmmoAmount = registerUsedAmmo == true ? 1 : 0;
                            returnedItems[0].UsedAmmoName = ammoAmount == 0 ? caliberCategory : "";
                            returnedItems[0].UsedAmmoRowGuid = Guid.Empty;
                            returnedItems[0].UsedAmmoDescription = ammoAmount == 0 ? caliberCategory : "";

                            #region Remaining time default string.-
                            var formattedString = new FormattedString();

                            formattedString.Spans.Add(new Span
                            {
                                Text = $" Munitie hulsjes gebruikt?",
                                ForegroundColor = Microsoft.Maui.Graphics.Colors.Red,
                                FontSize = App.FontSize
                            });
                            #endregion Remaining time default string.-
                            var showInfoResult = await this.MenuCtrl.ConfirmChipCard.WaitForResponse(Resources.Fontawesome.eFontAwesome.Book,
                                                                                                       "Koper gebruikt alleen munitie hulzen\r\nRecord het leen op de koper.",
                                                                                                       formattedString,
                                                                                                       Microsoft.Maui.TextAlignment.Center);
                        }
                        else
                        {
                            #region Critical Stop indien een wapen, kaliber en / of magazijn ontbreekt
                            await App.Page.DisplayAlertAsync("Informatie",
                                                              "Het is niet toegestaan zonder munitie het wapen uit te geven.\r\nEr moet wel minimaal 1 patroon zijn uitgegeven.",
                                                              "OK");
                            #endregion Critical Stop indien een wapen, kaliber en / of magazijn ontbreekt
                            
                            return;
                        }
                    }
                    else
                    {
                        #region Critical Stop indien een wapen, kaliber en / of magazijn ontbreekt
                        await App.Page.DisplayAlertAsync("Informatie",
                                                          "Het is niet toegestaan zonder munitie het wapen uit te geven.\r\nEr moet wel minimaal 1 patroon zijn uitgegeven.",
                                                          "OK");
                        #endregion Critical Stop indien een wapen, kaliber en / of magazijn ontbreekt

                        return;
                    }
                }
                else
                {
                    #region Remaining time default string.-
                    var formattedString = new FormattedString();

                    formattedString.Spans.Add(new Span
                    {
                        Text = caliberCategory,
                        ForegroundColor = Microsoft.Maui.Graphics.Colors.Blue,
                        FontSize = App.FontSize
                    });

                    formattedString.Spans.Add(new Span
                    {
                        Text = "   ",
                        FontSize = App.FontSize
                    });

                    formattedString.Spans.Add(new Span
                    {
                        Text = $"{ammoAmount}",
                        ForegroundColor = Microsoft.Maui.Graphics.Colors.Red,
                        FontSize = App.FontSize
                    });

                    formattedString.Spans.Add(new Span
                    {
                        Text = $"   aantal curcuizen",
                        FontSize = App.FontSize
                    });
                    #endregion Remaining time default string.-

                    var confirmHandoutNewSwapTeamMember = await this.MenuCtrl.ConfirmSwapTeamMember.WaitForResponse(Resources.Fontawesome.eFontAwesome.Store,
                                                                                                                      "Gegevens akkoord voor het uitleveren van het wapen met kalibers bekend: ",
                                                                                                                      formattedString,
                                                                                                                      Microsoft.Maui.TextAlignment.Center);
                    if (confirmHandoutNewSwapTeamMember == false)
                    {
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                #region Delegate error.
                if (ex.InnerException is not null)
                {
                    #region Critical Error
                    #region CurrentComplaint: Saving item failure
#if DEBUG

                    Debug.WriteLine("55971EDA18B3FD8A");
                    Debug.WriteLine("");
                    Debug.WriteLine($"Message                 : {ex.InnerException.Message}");
                    Debug.WriteLine($"Message                 : {ex.InnerException.Message}");
                    Debug.WriteLine($"ToString                :\r\n{ex.InnerException.ToString()}");
#endif
                    App.ErrorMessage($"Op dit moment kan er niet worden gesteld dat dit wapen aan het legaliteit voldoet.\r\n\r\nMessage                 : {ex.InnerException.Message}\r\n\r\nMessage                 : {ex.InnerException.Message}\r\n\r\nToString                :\r\n{ex.InnerException.ToString()}", "55971EDA18B3FD8A");
                    #endregion CurrentComplaint: Saving item failure
                    #endregion Critical Error

                    return;
                }
                else
                {
                    #region CurrentComplaint: Saving item failure
#if DEBUG
                    Debug.WriteLine("3F92249A6489EE59");
                    Debug.WriteLine("");
                    Debug.WriteLine($"Message                 : {ex.Message}");
                    Debug.WriteLine($"ToString                :\r\n{ex.ToString()}");
#endif
                    App.ErrorMessage($"Op dit moment kan er niet worden gesteld dat dit wapen aan het legaliteit voldoet.\r\n\r\nMessage                 : {ex.Message}\r\n\r\nToString                :\r\n{ex.ToString()}", "3F92249A6489EE59");
                    #endregion CurrentComplaint: Saving item failure

                    return;
                }
                #endregion Delegate error.
            }
            #endregion Munitie aantal legaal
            #region Save Weapon admittance 
            SaveWeaponResponse weaponPreSaved;

            if(runFrom == Database.Models.eRunFrom.WeaponHandOutForMatch)
            {
                weaponPreSaved = await Send.MailTemplates.SendIllegalHandoutWeaponForMatch(this.SelectedWeapon.RowGuid, this.GunCageShoppingBasket.MemberRowGuid);
            }
            else
            {
                if (this.GunCageShoppingBasket.RegisteredOwnerMemberRowGuid == this.SelectedWeapon.MemberRowGuid)
                {
                    weaponPreSaved = new PrinoVex.Database.Models.SaveWeaponResponse();
                    weaponPreSaved.Messsages.Add($"Wapen {this.SelectedWeapon.FamilyName}/{this.SelectedWeapon.FirstName} al toegevoegd.-");
    #if DEBUG
                    this.GunCageShoppingBasket.RegisteredOwnerMemberRowGuid = Guid.Parse("1C6BE8F2-42AA-4FDD-949D-80FFAB494733");
    #endif
                    weaponPreSaved.MemberRowGuid = this.GunCageShoppingBasket.RegisteredOwnerMemberRowGuid;
                }
                else
                {
                    weaponPreSaved = await this.SelectedWeapon.SaveWeaponAdmittanceByMemberId(this.GunCageShoppingBasket.SelectedMemberData.PersonId,
                                                                                               this.GunCageShoppingBasket.SelectedMemberData.RowGuid);
                }
            }
            #endregion Save Weapon admittance 

            if (weaponPreSaved.Status == SaveWeaponResponse.eSaveStatus.failed)
            {
                await App.Page.DisplayAlertAsync("Error!", "Neem contact op met uw systeembeheerder.", "Okay");
                return;
            }

            this.GunCageShoppingBasket.RegisteredOwnerMemberRowGuid = weaponPreSaved.MemberRowGuid;

            #region Save WeaponAdmittance.-
            #region ShooterDataModel
            var shooter = this.GunCageShoppingBasket.SelectedMemberData?? new Database.Models.ShooterDataModel();

            var receiver = returnedItems[0].Receiver;

            string pdfFileName;
            var printPdf = new Models.PdfHandoutWeapon(autoLoadTemplate: false);
            #endregion ShooterDataModel

            #region Retrace Handout Weapons
            var handoutWeapon = new Models.HandoutWeaponModel();
            handoutWeapon.HandoutWeapon.Instantiate();

            handoutWeapon.HandoutWeapon.HandoutTimestampLocal = DateTime.Now;

            handoutWeapon.HandoutWeapon.IssuedMemberGunCage = this.Td.ControlMenuCtrl.MagisterMemberData;
            handoutWeapon.HandoutWeapon.IssuedMemberSelectedShooter = shooter;
            handoutWeapon.HandoutWeapon.IssueWeapons = this.SelectedWeapon;
            handoutWeapon.HandoutWeapon.IssueAmmos.Clear();

            var timeSpan = this.SelectedWeapon.ShootingRecordSortByStartTime is null
                ? TimeSpan.Zero
                : this.SelectedWeapon.ShootingRecordSortByStartTime.EndDate.Subtract(this.SelectedWeapon.ShootingRecordSortByStartTime.StartDate);
            handoutWeapon.HandoutWeapon.ShootingDurationMin = (int)timeSpan.TotalMinutes;
            #endregion Retrace Handout Weapons

            #region Database WeaponAdmittance.-
            if (this.SelectedWeapon.MemberRowGuid == Guid.Empty)
            {
                this.SelectedWeapon.MemberRowGuid = this.SelectedWeapon.RowGuid;
            }

            if (this.SelectedWeapon.RowGuid == Guid.Empty)
            {
                App.ErrorMessage("Schiet informatie onbekend. Probeer opnieuw.", "18B3FD8D89C3460F");
                return;
            }

            var weaponHandoutLogSaved = new PrinoVex.Models.WeaponHandoutLog();
            weaponHandoutLogSaved.HandedOutTimestampLocal = DateTime.Now;
            weaponHandoutLogSaved.HandedOutGunCageMemberRowGuid = shooter.RegisteredMemberRowGuid;
            weaponHandoutLogSaved.ShooterRowGuid = this.SelectedWeapon.MemberRowGuid;
            weaponHandoutLogSaved.WeaponRowGuid = this.SelectedWeapon.RowGuid;
            weaponHandoutLogSaved.Category = receiver;

            if (shooter.PersonId != weaponPreSaved.PersonId)
            {
                weaponHandoutLogSaved.ShooterRowGuid = shooter.RowGuid;
            }
            else
            {
                weaponHandoutLogSaved.ShooterRowGuid = this.SelectedWeapon.MemberRowGuid;
            }

            weaponHandoutLogSaved = await weaponHandoutLogSaved.Set();

            App.Page.Navigation.PushModalAsync(new ProgreeBar());

            var weaponAdmittanceLogSaved = await PrinoVex.Models.WeaponHandoutLog.GetWeaponHandedOutByMemberRowGuidAndWeaponRowGuid(
                                                                                 weaponPreSaved.MemberRowGuid,
                                                                                 this.SelectedWeapon.RowGuid);

            try
            {
                await App.Page.Navigation.PopModalAsync();
            }
            catch (Exception ex)
            {
                App.ErrorMessage($"Error message :{ex.Message}", "DB38CCF0C6CFD9DB");
            }
            finally
            {
            }

            if ((weaponAdmittanceLogSaved is null) ||
                (weaponAdmittanceLogSaved.Count == 0))
            {
                await App.Page.DisplayAlertAsync("Error!", "Neem contact op met uw systeembeheerder.", "Okay");
                return;
            }

            weaponAdmittanceLogSaved.Sort((x, y) => -1 * x.HandedOutTimestampLocal.CompareTo(y.HandedOutTimestampLocal));
            
            #region Munitie uitgifte
            foreach (var item in returnedItems)
            {
                var issueAmmo = new PrinoVex.Models.GunCageItemModel();

                var ammoSum = item.AmmoAmount + item.UsedAmmoAmount;
                issueAmmo.CaliberRowGuid = item.CaliberRowGuid;
                issueAmmo.Caliber = item.CaliberCategory;
                issueAmmo.AmmoRowGuid = item.AmmoRowGuid;
                issueAmmo.AmmoCategory = item.AmmoName;
                issueAmmo.AmmoMagazineRowGuid = item.AmmoMagazineRowGuid;
                issueAmmo.AmmoMagazineQuantity = item.AmmoMagazineQuantity;
                issueAmmo.AmmoCurrentStockQuantity = item.AmmoCurrentStockQuantity;
                issueAmmo.NewStockQuantity = item.AmmoCurrentStockQuantity;
                issueAmmo.CaliberRequiredQuantity = ammoSum;
                issueAmmo.RegistrationCenter = item.Receiver;
                issueAmmo.UsedAmmoname = item.UsedAmmoName;
                issueAmmo.UsedAmmoRowGuid = item.UsedAmmoRowGuid;
                issueAmmo.UsedAmmoDescription = item.UsedAmmoDescription;
                issueAmmo.UsedAmmoAmount = item.UsedAmmoAmount;
                issueAmmo.MultiplicationFactor = 1;
                issueAmmo.ReceiverRowGuid = item.ReceiverRowGuid;
                issueAmmo.IsSelected = item.IsSelected;

                if (issueAmmo is not null)
                {
                    printPdf.HandedOutModel.HandoutUsedAmmo.Add(issueAmmo);
                    handoutWeapon.HandoutWeapon.IssueAmmos.Add(issueAmmo);
#if DEBUG
                    if (handoutWeapon.HandoutWeapon.IssueAmmos[0].Exists == false)
                    {
                        handoutWeapon.HandoutWeapon.IssueAmmos[0].Exists = true;
                    }
#endif
                    if (handoutWeapon.HandoutWeapon.IssueAmmos[0].Exists == true)
                    {
                        if (issueAmmo.NewStockQuantity >= issueAmmo.CaliberRequiredQuantity)
                        {
                            issueAmmo.NewStockQuantity -= issueAmmo.CaliberRequiredQuantity;
                        }
                        else
                        {
                            issueAmmo.NewStockQuantity = 0;
                        }
                        
                        #region Project1 XDoc Report.-
                        IssueAmmoSave(ref issueAmmo);
                        #endregion Project1 XDoc Report.-
                    }
                }
            }
            #endregion Munitie uitgifte

            handoutWeapon.HandoutWeapon.WeaponHandoutLogRowGuid = weaponAdmittanceLogSaved[0].RowGuid;

            #region Write content layout items to file on sql.-
            try
            {
                await handoutWeapon.HandoutWeapon.SetHandoutWeapon();
            }
            catch (Exception ex)
            {
#if DEBUG
                Debug.WriteLine(ex.Message);
#endif
                await App.Page.DisplayAlertAsync("Error!", "Neem contact op met uw systeembeheerder.", "Okay");
                return;
            }
            #endregion Write content layout items to file on sql.-
            #endregion Database WeaponAdmittance.-
            #endregion Save WeaponAdmittance.-

            printPdf.WideMarginText = this.GunCageShoppingBasket.TagRemark;
            await printPdf.Load();
            var printResult = await printPdf.PrintPdfWaitForResult(handoutWeapon.HandoutWeapon.RowGuid);

            FormattedString printInfo = null;

            switch (printResult.PrintStatus)
            {
                case PrinoVex.Models.PdfResult.eStatus.Default:
                case PrinoVex.Models.PdfResult.eStatus.Canceled:
                    #region Remaining time default string.-
                    System.Reflection.MethodInfo getShowPageInfo = this.GetType().GetMethod("ShowPageInfo", System.Reflection.BindingFlags.NonPublic |
                                                                                                            System.Reflection.BindingFlags.Instance |
                                                                                                            System.Reflection.BindingFlags.Public |
                                                                                                            System.Reflection.BindingFlags.IgnoreCase);

                    Task<string> showPageInfo = getShowPageInfo.Invoke(this, [printResult.Path]) as Task<string>;

                    pdfFileName = await showPageInfo;

                    printInfo = new FormattedString();

                    printInfo.Spans.Add(new Span
                    {
                        Text = $"{pdfFileName}\r\n",
                        ForegroundColor = Microsoft.Maui.Graphics.Colors.Blue,
                        FontSize = App.FontSize
                    });

                    if (Microsoft.Maui.Devices.DeviceInfo.Platform != Microsoft.Maui.Devices.DevicePlatform.Android)
                    {
                        printInfo.Spans.Add(new Span
                        {
                            Text = $"{printResult.Path} .",
                            ForegroundColor = Microsoft.Maui.Graphics.Colors.Black,
                            FontSize = App.FontSize - 5
                        });
                    }
                    #endregion Remaining time default string.-
                    break;

                case PrinoVex.Models.PdfResult.eStatus.Complete:
                    #region Remaining time default string.-
                    pdfFileName = "Print naar printer";

                    printInfo = new FormattedString();

                    printInfo.Spans.Add(new Span
                    {
                        Text = $"{pdfFileName}",
                        FontSize = App.FontSize
                    });
                    #endregion Remaining time default string.-
                    break;
            }

            #region Remaining time default string.-
            this.AlertMessageCtrl.AlertMessage.FormattedText = printInfo;
            this.AlertMessageCtrl.AlertMessage.HorizontalAlignment = Microsoft.Maui.TextAlignment.Center;

            var cancellationTokenSourceResetInternetProvider = new CancellationTokenSource();
            cancellationTokenSourceResetInternetProvider.CancelAfter(TimeSpan.FromSeconds(10));

            var showPrintInfoResult = await this.MenuCtrl.AlertMessageCtrl.WaitForResponse($"{timeSpan.TotalMinutes:F0} min",
                                                                               Colors.Blue,
                                                                               cancellationTokenSourceResetInternetProvider.Token);
            #endregion Remaining time default string.-

            if (this.SelectedWeapon.ShootingRecordSortByStartTime?.ShootingDisciplineCategory == eShootingCategory.RifleWeb)
            {
                #region Kant-en-klaar wapen toegelaten.-
                this.SelectedWeapon.ValidFromLocal = DateTime.Now;
                try
                {
                    await Send.MailTemplates.WeaponCheckIn(this.SelectedWeapon.RowGuid,
                                                         this.GunCageShoppingBasket.MemberRowGuid,
                                                         Database.Models.eWeaponStatus.Swap);
                }
                catch (Exception ex)
                {
#if DEBUG
                    System.Diagnostics.Debug.WriteLine(ex.Message);
#endif
                }
                #endregion Kant-en-klaar wapen toegelaten.-
            }

            this.WpSummaryShopping.IsVisible = false;
        }
        #endregion Method: CloseClicked

        #region Method: HandOutWeaponButtonClicked
        private async void HandOutWeaponButtonClicked(object sender, EventArgs e)
        {
            await this.HandOutWeaponClicked();
        }
        #endregion Method: HandOutWeaponButtonClicked
        #endregion Method(s).-
    }
    #endregion Class: AmmoHandoutControl
}
