/*
 * Runs the checks that can stop a gun-cage checkout payment, plus the steps that follow a payment.
 * Each validator returns true to let payment go on. On rejection it shows an orange alert, resets
 * the payment buttons to not_set, raises Finished with a null argument, refreshes the weapon
 * hand-in display and returns false. Some validators also add an error code to basket lines. The
 * post-payment steps mail vouchers grouped by Assin, finish shooters' targets, commit SYTAREX
 * results and show the member's new balance. All methods share GunCageShoppingBasket and its
 * SalesData lines, and _range supplies the Amount and Name used in error texts.
 */
using CommunityToolkit.Mvvm.Messaging;
using PrinoVex.Database.Models;
using PrinoVex.Models;
using PrinoVex.Send;
using PrinoVex.Send.Templates;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace PrinoVex.GunCage.Controls;

public partial class CheckoutControl : ContentView
{
    /// <summary>
    /// Rejects a money payment only when the start credit is below zero, so a credit of exactly
    /// 0.00 passes and -0.50 is rejected. The credit is fetched for every payment method, but only
    /// the money case is compared.
    /// </summary>
    private async Task<bool> ValidateCash(Models.EnumPaymentType payment_method)
    {            
        double shooter_credit = await GetStartCredit();
        if (payment_method == Models.EnumPaymentType.money && shooter_credit < 0.00)
        {
            await App.MessageQueue.EnqueueAsync(new Communication.Models.DisplayAlertMessage($"Pinnen", $"Saldo is leeg.", Colors.Orange, 4.0, false));
            // Resetting the buttons and raising Finished lets the payment choice start over; this
            // same rejection sequence recurs in every validator below.
            SetSelectedPaymentButtons(false, Models.EnumPaymentType.not_set);
            FinishedHandler? handler = Finished;
            handler?.Invoke(this, null);

            // The null-conditional call skips the refresh when GetWeaponHandInControl returns
            // null.
            _WeaponHandInControl.GetWeaponHandInControl()?.UpdateDisplay();
            return false;
        }

        return true;
    }

    /// <summary>
    /// For SYTAREX payment every basket line must belong to a known shooter and every target line must
    /// have a stored target; the first failing line stops the check.
    /// </summary>
    private async Task<bool> ValidateSytarex(Models.EnumPaymentType payment_method)
    {
        // Any other payment method passes without the basket being looked at.
        if (payment_method == Models.EnumPaymentType.sytarex_member)
        {
            foreach (Database.Models.SalesData salesData in GunCageShoppingBasket.SalesData)
            {
                // A ShooterId of 0 marks a registration line, which cannot be paid with SYTAREX.
                if (salesData.ShooterId == 0)
                {
                    salesData.ListOfErrors.Add(await App.Engine.Communication.EnqueueErrorCode("MKKW-000-000", $"Sluiten-verkooplijn: inschrijving - niet mogelijk met SYTAREX - {_range.Amount} {_range.Name}"));
                    await App.MessageQueue.EnqueueAsync(new Communication.Models.DisplayAlertMessage($"Pinnen", $"Inschrijving is niet mogelijk met SYTAREX", Colors.Orange, 4.0, false));
                    SetSelectedPaymentButtons(false, Models.EnumPaymentType.not_set);
                    FinishedHandler? handler = Finished;
                    handler?.Invoke(this, null);
                    _WeaponHandInControl.GetWeaponHandInControl()?.UpdateDisplay();
                    return false;
                }

                if (salesData.ItemType == ReceiptItem.eItemType.Target)
                {
                    // The line's RowGuid is the key for the stored target; a returned target whose
                    // RowGuid is Guid.Empty counts as missing.
                    Database.Models.Target target = await App.Engine.Database.GetTargetByGuid(salesData.RowGuid);
                    if (Guid.Empty == target.RowGuid)
                    {
                        salesData.ListOfErrors.Add(await App.Engine.Communication.EnqueueErrorCode("MKKW-000-000", $"Sluiten-verkooplijn: aantekening bij schutter ontbreekt - niet mogelijk met SYTAREX - {_range.Amount} {_range.Name}"));
                        await App.MessageQueue.EnqueueAsync(new Communication.Models.DisplayAlertMessage($"Pinnen", $"Aantekening bij schutter ontbreekt", Colors.Orange, 4.0, false));
                        SetSelectedPaymentButtons(false, Models.EnumPaymentType.not_set);
                        FinishedHandler? handler = Finished;
                        handler?.Invoke(this, null);
                        _WeaponHandInControl.GetWeaponHandInControl()?.UpdateDisplay();
                        return false;
                    }
                }
            }
        }

        return true;
    }

    /// <summary>
    /// The same line checks as ValidateSytarex run for the member card, followed by a wallet balance
    /// check.
    /// </summary>
    private async Task<bool> ValidateMember(Models.EnumPaymentType payment_method)
    {
        // Line checks run only for member payment; the first failing line ends the method, so
        // later lines get no error entry.
        if (payment_method == Models.EnumPaymentType.member)
        {
            foreach (Database.Models.SalesData salesData in GunCageShoppingBasket.SalesData)
            {
                if (salesData.ShooterId == 0)
                {
                    salesData.ListOfErrors.Add(await App.Engine.Communication.EnqueueErrorCode("MKKW-000-000", $"Sluiten-verkooplijn: inschrijving - niet mogelijk met ledenpas - {_range.Amount} {_range.Name}"));
                    await App.MessageQueue.EnqueueAsync(new Communication.Models.DisplayAlertMessage($"Pinnen", $"Inschrijving is niet mogelijk met de ledenpas", Colors.Orange, 4.0, false));
                    SetSelectedPaymentButtons(false, Models.EnumPaymentType.not_set);
                    FinishedHandler? handler = Finished;
                    handler?.Invoke(this, null);

                    _WeaponHandInControl.GetWeaponHandInControl()?.UpdateDisplay();
                    return false;
                }

                if (salesData.ItemType == ReceiptItem.eItemType.Target)
                {
                    Database.Models.Target target = await App.Engine.Database.GetTargetByGuid(salesData.RowGuid);
                    if (Guid.Empty == target.RowGuid)
                    {
                        salesData.ListOfErrors.Add(await App.Engine.Communication.EnqueueErrorCode("MKKW-000-000", $"Sluiten-verkooplijn: aantekening bij schutter ontbreekt - niet mogelijk met ledenpas - {_range.Amount} {_range.Name}"));
                        await App.MessageQueue.EnqueueAsync(new Communication.Models.DisplayAlertMessage($"Pinnen", $"Aantekening bij schutter ontbreekt", Colors.Orange, 4.0, false));
                        SetSelectedPaymentButtons(false, Models.EnumPaymentType.not_set);
                        FinishedHandler? handler = Finished;
                        handler?.Invoke(this, null);

                        _WeaponHandInControl.GetWeaponHandInControl()?.UpdateDisplay();
                        return false;
                    }
                }
            }
        }

        // Member data is loaded for every payment method, but the wallet is compared only for
        // member payment. The test is strict less-than against the total of the basket reached
        // through _WeaponHandInControl: a wallet of 12.50 against a total of 12.50 passes, 12.49
        // is rejected.
        Models.MemberData member_data = await Models.MemberData.Convert(await App.Engine.Database.GetMemberData(GunCageShoppingBasket.MemberNumber, false));
        if(payment_method == Models.EnumPaymentType.member &&
            member_data.MemberWallet.CashValue < _WeaponHandInControl.GunCageShoppingBasket.TotalPrice)
        {
            await App.MessageQueue.EnqueueAsync(new Communication.Models.DisplayAlertMessage($"Pinnen", $"Saldo is te laag", Colors.Orange, 4.0, false));
            SetSelectedPaymentButtons(false, Models.EnumPaymentType.not_set);
            FinishedHandler? handler = Finished;
            handler?.Invoke(this, null);

            _WeaponHandInControl.GetWeaponHandInControl()?.UpdateDisplay();
            return false;
        }

        return true;
    }

    /// <summary>
    /// Stops payment on the first ammunition line whose ammunition record has no member and whose
    /// target has empty shooter remarks. It then alerts, opens the Ammunition page for that shooter
    /// and returns false. Other line types are skipped.
    /// </summary>
    private async Task<bool> AlertBeforePayment()
    {
        foreach (Database.Models.SalesData item in GunCageShoppingBasket.SalesData)
        {
            if (item.ItemType != ReceiptItem.eItemType.Ammunition)
                continue;

            // The ammunition record is fetched by the RowGuid of _range; only when its MemberGuid
            // is Guid.Empty is the target's remark checked.
            Database.Models.Ammunition ammun = await App.Engine.Database.GetAmmunitionByGuid(_range.RowGuid);
            if (Guid.Empty == ammun.MemberGuid)
            {
                Database.Models.Target target;
                target = await App.Engine.Database.GetTargetByGuid(item.RowGuid);
                if (target.ShooterRemarks == string.Empty)
                {
                    await App.MessageQueue.EnqueueAsync(new Communication.Models.DisplayAlertMessage($"Munitie | schutterId: '{target.ShooterId}'", $"Specificeer de gebruikte munitie", Colors.Crimson, 4.0, true));
                    Dictionary<string, object> parameters = new Dictionary<string, object>();
                    // The shooter id travels to the Ammunition route as a navigation parameter
                    // under the key AmmunitionPage.ShooterspassCode.
                    parameters.Add(AmmunitionPage.ShooterspassCode, target.ShooterId);
                    await App.Engine.GoToPage("///Ammunition", parameters);
                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Sends one voucher mail per distinct Assin in the basket and archives that voucher. A failed
    /// send or archive only raises an alert, so the method returns true in every case.
    /// </summary>
    private async Task<bool> SendPaymentMail()
    {
        Dictionary<string, MultiAssinMailModel> emailAdressCollection = new();
        string result = string.Empty;
        // Groups lines by Assin: lines with Assin A, B, A give two groups, A holding two lines and
        // B one, so two mails are sent.
        foreach (Database.Models.SalesData item in GunCageShoppingBasket.SalesData)
        {
            if (emailAdressCollection.ContainsKey(item.Assin))
            {
                MultiAssinMailModel _model = emailAdressCollection[item.Assin];
                _model.Sales.Add(item);
                emailAdressCollection[item.Assin] = _model;
            }
            else
            {
                MultiAssinMailModel _assinModel = new MultiAssinMailModel();
                _assinModel.Sales.Add(item);
                emailAdressCollection[item.Assin] = _assinModel;
            }
        }

        foreach (string key in emailAdressCollection.Keys)
        {
            MultiAssinMailModel model = emailAdressCollection[key];
            // A fresh template is built for each group, and the recipient address is looked up
            // from the Assin key and the current time.
            MailTemplates mail = new MailTemplates(new Smtp(), "Schietcentrum Voorbeeld");
            result = await App.Engine.Database.GetEmailOfMail(key, DateTime.Now);
            model.Model.EmailAdress = result;
            mail.Model = model.Model;
            mail.CounterIncremental = 1;
            bool ret = mail.Commit();
            bool retsend = await mail.SendMail();
            if (retsend == false)
            {
                await App.MessageQueue.EnqueueAsync(new Communication.Models.DisplayAlertMessage($"VOUCHER | Asnr: '{model.Model.Assinnr}'", $"Email niet verzonden", Colors.Orange, 4.0, true));
            }

            // Archiving runs even when the mail was not sent, with its own alert on failure.
            retsend = await App.Engine.Database.UpdateVoucherArchive(key);
            if (retsend == false)
            {
                await App.MessageQueue.EnqueueAsync(new Communication.Models.DisplayAlertMessage($"VOUCHER | Asnr: '{model.Model.Assinnr}'", $"Archiveren voucher mislukt", Colors.Orange, 4.0, true));
            }

        }

        return true;
    }

    /// <summary>
    /// Closes the basket's shooter when the basket holds a target line with a nonzero ShooterId.
    /// The work runs once per such line, always for the basket's ShooterId rather than the line's.
    /// The method returns true in every case.
    /// </summary>
    private async Task<bool> SetTargetFinished()
    {
        IEnumerator<Database.Models.SalesData> targetEnumerator = GunCageShoppingBasket.SalesData.GetEnumerator();
        while (targetEnumerator.MoveNext() == true)
        {
            Database.Models.SalesData current = targetEnumerator.Current;
            if (ReceiptItem.eItemType.Target != current.ItemType)
                continue;
            if (current.ShooterId == 0)
                continue;
            if (this.GunCageShoppingBasket.SalesData.Count <= 0)
                continue;


            Database.Models.SalesData sales_data = this.GunCageShoppingBasket.SalesData.FirstOrDefault();
            if (_Log.IsEnabled(LogLevel.Information))
                _Log.LogInformation("ModeBehaviorProcessor # Payment required - set target to finish");

            App.MessageQueue.EnqueueAsync(new Communication.Models.DisplayAlertMessage("Aantekening bij schutter wissen", "Sluiten schutnummer.", Colors.DodgerBlue, 4.0));
            // The two tests together mean ShooterId > 0; zero or negative ids fall to the
            // skipped-sale alert.
            if (GunCageShoppingBasket.ShooterId != 0 && 0 < GunCageShoppingBasket.ShooterId)
            {
                Models.ShooterData targetShooterData = await App.Engine.Database.GetShooterData(GunCageShoppingBasket.ShooterId);
                if (targetShooterData != null)
                {
                    // The shooter is marked finished in memory before the update is stored; it is
                    // then removed from the engine's shooters list, and a data list sync follows.
                    targetShooterData.Finish();
                    await App.MessageQueue.EnqueueAsync(new Communication.Models.DisplayAlertMessage("Schutter-score", $"Wis aantekening bij schutter op schutter-code: {targetShooterData.ShooterId}.", Colors.DodgerBlue, 4.0));
                    ushort result = await App.Engine.Database.UpdateShooterDataFinishAsync(targetShooterData);
                    App.Engine.RemoveFromShootersList(GunCageShoppingBasket.ShooterId);
                    App.Engine.DatalistSyncronizationCall();
                }
            }
            else
            {
                await App.MessageQueue.EnqueueAsync(new Communication.Models.DisplayAlertMessage("Schutter-score", $"ModeBehaviorProcessor # Verkoop schutter overgeslagen, niet gevonden ShooterId: '{GunCageShoppingBasket.ShooterId}'", Colors.Crimson, 4.0));
            }
        }

        return true;
    }

    /// <summary>
    /// The SYTAREX results are committed before the basket is cleared, since clearing first would leave
    /// nothing to commit.
    /// </summary>
    private async Task SendGunCageSytarexPayment()
    {
        await GunCageShoppingBasket.CommitSytarexResults();
        await GunCageShoppingBasket.Clear(false);
    }

    private async Task ShowMemberPaymentResult(Models.EnumPaymentType payment_method)
    {
        // Member data is reloaded from the database and set on the basket, so the basket holds the
        // wallet as now stored.
        Database.Models.ShooterDataModel model = await App.Engine.Database.GetMemberData(GunCageShoppingBasket.MemberNumber);
        Models.MemberData member_data = await Models.MemberData.Convert(model);
        GunCageShoppingBasket.SetMemberData(member_data);

        Core.MessageQueue message_queue = App.MessageQueue;
        Communication.Models.DisplayAlertMessage display_alert_message = new Communication.Models.DisplayAlertMessage($"Pinnen",
            $"Het saldo van schutter-code: '{member_data.MemberNumber}' naam: '{member_data.FirstName} {member_data.LastName}' is verlaagd", Colors.Green, 5.0, true);
        // EndCredit carries the reloaded wallet value alongside the alert text.
        display_alert_message.EndCredit = member_data.MemberWallet.CashValue;
        Communication.Models.DisplayAlertMessage success_message = new Communication.Models.DisplayAlertMessage($"NIL", $"NIL", Colors.Green, 5.0, false);
        // The success message carries the basket total and the payment method for the gun-cage
        // display.
        success_message.TotalPrice = GunCageShoppingBasket.TotalPrice;
        success_message.PaymentType = payment_method;
        success_message.Color = Colors.Green;

        // Enqueue the payment success display queue message
        message_queue.GunCageDisplayAlertMesssage(success_message);
        message_queue = null;
        display_alert_message = null;
        success_message = null;

        // SYTAREX results are committed only after the success message is queued.
        await GunCageShoppingBasket.CommitSytarexResults();
    }

    /// <summary>
    /// Checks a member payment against the stored member record, then registers the member. Payment
    /// methods other than member, and a member number of "0", pass without any lookup.
    /// </summary>
    private async Task<bool> ValidateMemberMoney(Models.EnumPaymentType payment_method)
    {
        if (payment_method == Models.EnumPaymentType.member && GunCageShoppingBasket.MemberNumber != "0")
        {
            Database.Models.ShooterDataModel model = await App.Engine.Database.GetMemberData(GunCageShoppingBasket.MemberNumber);
            // A missing or finished member record rejects the payment; unlike the earlier
            // validators, an error code is added to every basket line, not only the first failing
            // one.
            if (!model.IsMemberDataFound || model.IsFinished)
            {
                foreach (Database.Models.SalesData salesData in GunCageShoppingBasket.SalesData)
                {
                    salesData.ListOfErrors.Add(await App.Engine.Communication.EnqueueErrorCode("MKKW-000-000", $"Sluiten-verkooplijn: lid-nummer niet gevonden ID: {GunCageShoppingBasket.MemberNumber}, betaling niet gelukt - {_range.Amount} {_range.Name}"));
                }

                App.MessageQueue.EnqueueAsync(new Communication.Models.DisplayAlertMessage($"Pinnen", $"Lid-nummer niet gevonden ID: {GunCageShoppingBasket.MemberNumber}", Colors.Orange, 4.0, false));
                SetSelectedPaymentButtons(false, Models.EnumPaymentType.not_set);
                FinishedHandler? handler = Finished;
                handler?.Invoke(this, null);

                _Instance.GetWeaponHandInControl()?.UpdateDisplay();

                return false;
            }

            Models.MemberData member_data = await Models.MemberData.Convert(model);
            // A record that is found but not existing is treated as an unverified member and
            // rejected the same way.
            if (member_data.IsMemberDataFound && ! member_data.IsExisting)
            {
                foreach (Database.Models.SalesData salesData in GunCageShoppingBasket.SalesData)
                {
                    salesData.ListOfErrors.Add(await App.Engine.Communication.EnqueueErrorCode("MKKW-000-000", $"Sluiten-verkooplijn: lid-nummer niet verificeerd ID: {GunCageShoppingBasket.MemberNumber}, betaling niet gelukt - {_range.Amount} {_range.Name}"));
                }

                App.MessageQueue.EnqueueAsync(new Communication.Models.DisplayAlertMessage($"Pinnen", $"Lid-nummer niet geverifieerd: '{GunCageShoppingBasket.MemberNumber}'", Colors.Orange, 4.0, false));
                SetSelectedPaymentButtons(false, Models.EnumPaymentType.not_set);
                FinishedHandler? handler = Finished;
                handler?.Invoke(this, null);

                _Instance.GetWeaponHandInControl()?.UpdateDisplay();

                return false;
            }

            // The member data keeps a reference back to this control before the registration is
            // stored.
            member_data.GunCageShoppingBasketReference = this;
            await App.Engine.Database.PutMemberRegistration(member_data);
        }

        return true;
    }
}
