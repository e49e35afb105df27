/*
 * Loads the Mollie payment settings into engine fields and records cash and wallet payments
 * through AddVariablePayment. IdealNoch saves the processor flag as "1" and then copies the API
 * key, success value and activation flag from the stored settings. InitializeMolLie reads the same
 * three settings but applies each one only when its row exists. A wallet payment made with the
 * processor online is recorded only after AcceptedMollieWalletTransaction succeeds. WaitForDbLock
 * polls a shared semaphore until it can take it.
 */
using PrinoVex.Database.Models;
using Newtonsoft.Json;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf.Interactive;
using Syncfusion.Pdf.Parsing;
using System;
using System.Collections.Concurrent;
using System.Drawing.Text;
using System.Net.Mail;
using System.Net.NetworkInformation;
using System.Threading.Tasks;

namespace PrinoVex.Core
{
    partial class Engine
    {

        private async Task              IdealNoch       ()
        {
            Setting _PmtSetting = await     App.Engine.Database.LoadSetting("IsPaymentProcessor");
            // An empty RowGuid marks a setting that has not been stored yet, so it gets new
            // identifiers before SaveSetting.
            if     (_PmtSetting.RowGuid == Guid.Empty)
            {
                _PmtSetting.RowGuid = Guid.NewGuid();
                _PmtSetting.SettingGUID = _PmtSetting.RowGuid.ToString();
            }
            _PmtSetting.Value = "1";
            await App.Engine.Database.SaveSetting(_PmtSetting);
            // The expression is always true, so iDEAL is enabled whatever the stored activation
            // value is.
            _IsIdealEnabled =  1 == 1;

            Setting _ApiKeySetting = await App.Engine.Database.LoadSetting("MollieApiKeyProduction");
            _MollieKey = _ApiKeySetting.Value;

            Setting _SuccessSetting = await App.Engine.Database.LoadSetting("MollieWebSuccess");
            _MollieWebSuccess = _SuccessSetting.Value;

            Setting _ActivatedSetting = await App.Engine.Database.LoadSetting("MollieActivated");
            // Only the exact string "1" counts as activated, so any other value leaves Mollie
            // disabled.
            _MollieEnabled = _ActivatedSetting.Value == "1";

        }


        private async Task              InitializeMolLie()
        {
            Setting Key_Setting = await App.Engine.Database.LoadSetting("MollieApiKeyProduction");
            if    (Key_Setting.RowGuid != Guid.Empty)
            {      _MollieKey = Key_Setting.Value; }

            Setting _SuccessSetting = await     App.Engine.Database.LoadSetting("MollieWebSuccess");
            if (_SuccessSetting.RowGuid != Guid.Empty)
            {
                _MollieWebSuccess = _SuccessSetting.Value;
            }

            Setting Activated_Setting = await App.Engine.Database.LoadSetting("MollieActivated");
            // This activation flag sets _IsIdealEnabled. When the row is missing, the field keeps
            // its earlier value.
            if       (Activated_Setting.RowGuid != Guid.Empty)
            { _IsIdealEnabled = Activated_Setting.Value == "1"; }

        }

        #region Database Manager
        public void AddCashPayment(int memberId, uint productId, uint quantity, decimal price, string note, bool paymentProcessorOnline)
        {
            this.AddVariablePayment(memberId, productId, quantity, price, note, PaymentMethodTypes.Cash, paymentProcessorOnline);
        }

        public void AddWalletPayment(int memberId, uint productId, uint quantity, decimal price, string note, bool paymentProcessorOnline)
        {
            if (paymentProcessorOnline)
            {
                var result = this.AcceptedMollieWalletTransaction(memberId, productId, "", "", price, note);
                // On failure nothing is recorded, and the exception goes up to the caller.
                if (result.IsSuccess)
                {
                    this.AddVariablePayment(memberId, productId, quantity, price, note, PaymentMethodTypes.Wallet, paymentProcessorOnline);
                }
                else
                {
                    throw new Exception("Unable to accept Mollie wallet transaction. Please try again.");
                }
            }
            else
            {
                this.AddVariablePayment(memberId, productId, quantity, price, note, PaymentMethodTypes.Wallet, paymentProcessorOnline);
            }
        }
        #endregion

        private async Task              WaitForDbLock()
        {
            // Each attempt waits at most 1 ms and then yields for 100 ms instead of blocking a
            // thread. On return the caller holds one count and must release it.
            while (!_SemaphoreSlim_DbLock.Wait(1))
            {
                await Task.Delay(100);
            }
        }
    }
}
