using CommunityToolkit.Mvvm.Messaging;
using PrinoVex.Canteen.Models;
using PrinoVex.Database;
using PrinoVex.Database.Models;
using PrinoVex.Models;
using PrinoVex.Printers;
using PrinoVex.Send;
using Microsoft.Extensions.Logging;
using System.Collections.ObjectModel;

namespace PrinoVex.Canteen.Controls;

public partial class CheckoutControl : ContentView
{
    public CheckoutControl()
    {
        _Log = Log.CreateLogger<CheckoutControl>();

        InitializeComponent();
        CanteenItemList = new ObservableCollection<CanteenItems>();
        ReceiptItemList = new List<ReceiptItem>();
        this.MemberGuid = string.Empty;
        this.MemberName = string.Empty;
        this.Amount = 0;
        this.AmountDue = 0;

#if DUTCHMAN

            this.btnIDeal.IsVisible = true;

#else
        this.btnIDeal.IsVisible = false;
#endif
    }

    public bool IsIDeal = false;
    OnRequestFuelHistoryMessage OnRequestFuelHistory = new OnRequestFuelHistoryMessage();
    void OnFuelHistoryReceived(object recipient, OnFuelHistoryReceivedMessage message)
    {
        foreach (FuelHistory fuelHistory in message.Value)
        {
            CanteenItems concreteFuel = App.Engine.Session.SessionCanteenData.Where( a => a.ItemName == "Diesel" ).FirstOrDefault();
            CanteenItemList.Add( concreteFuel );
        }
    }


    /// <summary>
    /// Manual Payment Methods
    /// </summary>
    private async void Checkout_Clicked(object sender, SelectionChangedEventArgs e)
    {
        bool IsCashAllowed = await GetCashAllowed();

        if (this.btnBalance.IsChecked && IsCashAllowed)
        {
            SetSelectedPaymentButtons(true ,EnumPaymentType.balance);
        }
        else if (this.btnPinApp.IsChecked)
        {
            SetSelectedPaymentButtons(true, EnumPaymentType.pin);
        }
        else
        {
            SetSelectedPaymentButtons(false, EnumPaymentType.not_set);
        }
    }

    /// <summary>
    /// Balance Loading View Model Contextual Method
    /// </summary>
    /// <param name="canteenItem"></param>
    public void SetCanteenData(CanteenItems canteenItem)
    {
        this.HasContent = false;
        Receipt = canteenItem;
        MemberName = Receipt.Name;
        Amount = Receipt.Amount;
        AmountDue = Receipt.AmountDue;
    }

    /// <summary>
    /// Dependency Injection Methods
    /// </summary>
    public void SetCanteenData(CheckoutClass checkoutClass)
    {
        this.HasContent = true;
        CanteenItemList = checkoutClass.CanteenItems;
        ReceiptItemList = checkoutClass.Receipt;
        Receipt = checkoutClass.Selected;
        MemberName = checkoutClass.MemberData.FullName;
        MemberGuid = checkoutClass.MemberData.MemberRowGuid;
        Amount = checkoutClass.MemberData.MemberWallet.CashValue;

        OnRequestFuelHistory.Send();
    }

    private async void Pay_Clicked(object sender, EventArgs e)
    {
        bool ValidatedMemberGuid = await ValidateMemberGuid();

        bool ValidatedCreditRights = Receipt.SelectedPaymentType != EnumPaymentType.balance || await ValidateMemberCreditRights( double.Parse( lbAmount_CanteenItems.Text ) );

        if (ValidateSelectedItems() && ValidatedMemberGuid && ValidatedCreditRights)
        {
            switch (Receipt.SelectedPaymentType)
            {
                case EnumPaymentType.balance:

                    _Log.LogInformation( $"Selected Method is Balance");

                    if(App.Engine.Session.SelectedPrinter == string.Empty )
                    {
                        App.Engine.Session.SelectedPrinter = PrintHelper.GetWinowsDefaultPrinter();
                    }

                    _Log.LogInformation( $"Printer Name is {App.Engine.Session.SelectedPrinter}" );

                    //Looking strange, however createes a new "Waity" Task
                    //because this method here will be closed
                    bool Printed = await Task.Run( async () =>
                    {

                        bool PrintResult = PrintHelper.PrintReceipt( this.ReceiptItemList, App.Engine.Session.SelectedPrinter );

                        if ( PrintResult )
                        {
                            List<SalesData> lSalesData = new List<SalesData>();
                            SalesData dSalesData = new SalesData();
                            EnumPaymentType dPaymentype = EnumPaymentType.balance;
                            double TransactionAmount = 0;
                            int eItemType = ( int )ReceiptItem.eItemType.unknown;

                            TransactionAmount = await App.Engine.Database.GetWalletTransactionAmount( this.MemberGuid );

                            List<WalletTransactionHistory> walletTransactionHistories = new List<WalletTransactionHistory>();
                            var TransactionRowGuid = await App.Engine.Database.GenerateTransactionID();

                            foreach ( ReceiptItem receipt in this.ReceiptItemList )
                            {
                                eItemType = ( int )receipt.ItemType;

                                switch ( eItemType)
                                {
                                    case 0: /// = eItemType.tank:           //unknown

                                        /// load ShooterDataModel or YES 
                                        break;

                                    case 1: /// = eItemType.canteen:        Waren

                                        dSalesData = new SalesData();
                                        dSalesData.MemberRowGuid = this.MemberGuid;
                                        dSalesData.Quantity = receipt.Quantity;
                                        dSalesData.Value = receipt.AmountDue;
                                        dSalesData.OnLocation = "Cantine";

                                        dPaymentype = ( EnumPaymentType )receipt.SelectedPaymentType;

                                        switch ( dPaymentype )
                                        {
                                            case EnumPaymentType.balance:

                                                dSalesData.EnumPaymentType = ( int )dPaymentype;

                                                await App.Engine.Database.UpdateMemberWalletCashValue( this.MemberGuid, ( receipt.AmountDue * -1 ) );

                                                lSalesData.Add( dSalesData );
                                                break;
                                        }

                                        switch ( dPaymentype )
                                        {
                                            case EnumPaymentType.pin:

                                                dSalesData.EnumPaymentType = ( int )dPaymentype;

                                                TransactionRowGuid = await App.Engine.Database.GenerateTransactionID();

                                                WalletTransactionHistory walletTransactionHistory = new WalletTransactionHistory()
                                                {
                                                    MemberRowGuid = this.MemberGuid,
                                                    CreationDate = DateTime.Now,
                                                    MerchandiseText = dSalesData.MerchandiseText,
                                                    TransactionAmount = -receipt.AmountDue,
                                                    ValueMutationType = 2,
                                                    DocumentText = ReportingMonthly.GetPaymentTypeString(),
                                                    Comment = "From Mollie, Conversion Value " + dSalesData.Value,
                                                    TransactionRowGuid = TransactionRowGuid,
                                                    BalanceAfterMutation = TransactionAmount
                                                };

                                                lSalesData.Add( dSalesData );
                                                walletTransactionHistories.Add( walletTransactionHistory );
                                                break;
                                        }
                                        break;

                                    case 2: /// Ammunition

                                        /// load ShooterDataModel
                                        Ammunition ammunitionCheckin = await App.Engine.Database.GetAmmunition( receipt.RowGuid );

                                        ammunitionCheckin.Amount -= receipt.Quantity;

                                        await App.Engine.Database.SaveAmmunition( ammunitionCheckin );

                                        break;

                                    case 3: /// Rang

                                        Target target = await App.Engine.Database.GetTarget( receipt.RowGuid );

                                        if ( Guid.Empty == target.RowGuid )
                                        {
                                            /// Not yet loaded
                                            target.RowGuid = receipt.RowGuid;

                                            target.DistributeWasteMaterial( receipt.Quantity );
                                        }

                                        target.OccupancyStatusTarget = ( int )Target.EnumOccupancyStatusTarget.NotOccupied;

                                        await App.Engine.Database.SaveTarget( target );
                                        break;
                                }
                            }

                            App.Engine.MessageQueue.PP_SaveWalletTransactionHistory( walletTransactionHistories );

                            int SalesCount = lSalesData.Count;

                            if ( SalesCount > 0 )
                            {
                                if ( await App.Engine.Database.SaveSalesData( lSalesData ) )
                                {
                                    _Log.LogInformation( $"Clearing Selected CanteenItems" );

                                    App.Engine.Messages.CanteenQueue.Send( new OnDeleteSelectedCanteenItemMessage( this.CanteenItemList ) );

                                    _Log.LogInformation( $"Sending Paymentconformation E-Mail" );

                                    MailTemplates mailTemplates = new MailTemplates( App.Engine.Messages );

                                    await mailTemplates.SendPaymentConfirmationEMail( dSalesData.MemberRowGuid, this.ReceiptItemList, dPaymentype, TransactionAmount );
                                }
                            }
                        }
                        return PrintResult;
                    });

                    if ( !Printed )
                    {
                        _Log.LogWarning( $"Receipt printing failed on {App.Engine.Session.SelectedPrinter}" );
                        await App.Current.MainPage.DisplayAlert( "Printer", "Receipt could not be printed. Nothing was charged.", "OK" );
                        return;
                    }
                break;

                case EnumPaymentType.pin:

                    _Log.LogInformation( $"Selected Method is Pin" );

                    string DescriptionText = GetDescriptionText();

                    string TransactionRowGuidSave = await App.Engine.Database.GenerateTransactionID();

                    Task<double> WalletAmount = App.Engine.Database.GetWalletTransactionAmount( this.MemberGuid );

                    double Amount = ( ( int )( ( double )UpdateUI_AmountDue.AmountDueDelta * 100 )) / 100.0;

                    App.Engine.Messages.Robot.PP_CreatePaymentURL( Amount, this.MemberGuid, DescriptionText, TransactionRowGuidSave, WalletAmount );

                    break;
                }

                await PreparePayments( sender, e );
        }
    }

    private async Task<double> getTotalSize()
    {
        _Log.LogInformation( $"{nameof( getTotalSize )}: Setting up total receipt item list " );

        double result = 0;

        foreach( ReceiptItem receipt in ReceiptItemList )
        { 
            ShooterDataModel shooterData = await App.Engine.Database.GetMemberDataByMemberGuid( receipt.MemberRowGuid );

            MemberData memberData = await MemberData.Convert( shooterData );

            result = memberData.MemberWallet.CashValue;
        }

        _Log.LogInformation( $"{nameof( getTotalSize )}: Setting done with value {{Value}}", result );

        return result;
    }

    private async void Pay_Clicked_OLD(object sender, EventArgs e)
    {
        _Log.LogInformation( $"{nameof( Pay_Clicked )}: Payment is Clicked" );

        bool ValidatedMemberGuid = await ValidateMemberGuid();

        /// Setting the Credentials of sending to the Server 
        /// Securing the Method, so that no Double Clicked are possible Events
        _Log.LogInformation( $"{nameof( Pay_Clicked )}: Setting the Credentials for Transmission and Security" );

        int fSentRequest = 0;

        double fTotalSize = await getTotalSize();

        if ( ValidateSelectedItems() && ValidatedMemberGuid )
        {
            switch (Receipt.SelectedPaymentType)
            {
                case EnumPaymentType.balance:

                    _Log.LogInformation( $"{nameof( Pay_Clicked )} : Case 1  : Balance is Clicked");

                    ReceiptItem receipt1 = new ReceiptItem();
                    List<SalesData> lSalesData = new List<SalesData>();

                    bool ValidatedCreditRights = await ValidateMemberCreditRights( this.Receipt.AmountDue );

                    _Log.LogInformation( $"{nameof( Pay_Clicked )}: Setting up total receipt item list and amount due " );

                    if ( ValidatedCreditRights )
                    {
                        foreach ( ReceiptItem receiptItem in ReceiptItemList )
                        {
                            switch ( receiptItem.ItemType )
                            {
                                case ReceiptItem.eItemType.tank:

                                    /// load ShooterDataModel or YES 
                                    break;

                                case ReceiptItem.eItemType.canteen:

                                    await App.Engine.Database.UpdateMemberWalletCashValue( MemberGuid, receiptItem.AmountDue * -1 );

                                    lSalesData.Add( new SalesData() { MemberRowGuid = MemberGuid,
                                                                      Quantity = receiptItem.Quantity,
                                                                      Value = receiptItem.AmountDue,
                                                                      OnLocation = "Kantine",
                                                                      EnumPaymentType = (int)EnumPaymentType.balance
                                    } );

                                    break;

                                case ReceiptItem.eItemType.munition:

                                    /// load ShooterDataModel
                                    Ammunition ammunitionCheckin = await App.Engine.Database.GetAmmunition( receiptItem.RowGuid );

                                    ammunitionCheckin.Amount -= receiptItem.Quantity;

                                    await App.Engine.Database.SaveAmmunition( ammunitionCheckin );
                                    break;

                                case ReceiptItem.eItemType.target:

                                    Target target = await App.Engine.Database.GetTarget( receiptItem.RowGuid );

                                    target.OccupancyStatusTarget = ( int )Target.EnumOccupancyStatusTarget.NotOccupied;

                                    await App.Engine.Database.SaveTarget( target );
                                    break;
                            }
                        }
                    }
                    else
                    {
                        /// Generate negative feedback to local Asset
                        _Log.LogInformation($"{nameof(Pay_Clicked)} : Case 1 :Validation for Credit Rights not sucessful");
                    }

                    _Log.LogInformation( $"{nameof( Pay_Clicked )}: Establishing Database connection for transactions" );

                    await App.Engine.Database.SaveSalesData( lSalesData );

                    _Log.LogInformation( $"{nameof( Pay_Clicked )}: Clearing Selected CanteenItems" );

                    App.Engine.Messages.CanteenQueue.Send( new OnDeleteSelectedCanteenItemMessage( this.CanteenItemList ) );

                    _Log.LogInformation( $"{nameof( Pay_Clicked )}: Method done" );

                    _Log.LogInformation( $"{nameof( Pay_Clicked )}: Opening the Queue for Sending Emails" );

                    MailTemplates mailTemplates = new MailTemplates( App.Engine.Messages );

                    /// save and send sales data 
                    await mailTemplates.SendPaymentConfirmationEMail( MemberGuid, this.ReceiptItemList, EnumPaymentType.balance, fTotalSize );
                    break;

                case EnumPaymentType.pin:

                    _Log.LogInformation( $"{nameof( Pay_Clicked )} : Case 2 : Pin Clicked" );

                    string ItemGuids = "";

                    foreach ( ReceiptItem receiptItem in ReceiptItemList )
                    {
                        ItemGuids += ", " + receiptItem.RowGuid;
                    }

                    _Log.LogInformation( $"{nameof( Pay_Clicked )}: Calling for MollieCode Activation" );

                    await App.Current.MainPage.DisplayAlert( "Score", $"{ItemGuids}", "Fix it", "Close" );

                    string DescriptionText = GetDescriptionText();

                    if ( App.Engine.Session.RunOffline )
                    {
                        await App.Current.MainPage.DisplayAlert ( "Hi", $"no", "ok", "notOk" );
                        Microsoft.Maui.ApplicationModel.Communication.EmailMessage emailMessage = new Microsoft.Maui.ApplicationModel.Communication.EmailMessage {

                            Subject = $"{DescriptionText} to ZaldaVex",
                            Body = $"{App.Engine.BaseUrl}?Amount={( ( (int)( UpdateUI_AmountDue.AmountDueDelta * 100 ) ) / ( float )100 )}&MemberGuid={this.MemberGuid}&DescName={DescriptionText}&isPin=true" ,
                            To   = { "treasurer@club.example" }
                        };

                        await Microsoft.Maui.ApplicationModel.Communication.Email.Default.ComposeAsync( emailMessage );
                    }
                    else 
                    { 

                        /// generates Mollie URL and returns Transaction ID, saves it to the system in database
                        await App.Engine.MessageQueue.PP_CreatePaymentURL( UpdateUI_AmountDue.AmountDueDelta,
                                                                           MemberGuid,
                                                                           DescriptionText );
                    }

                    break;
                }

                await PreparePayments( sender, e );
        }
    }

    async void LBtnReject_Clicked( object sender, EventArgs e )
    {
        _Log.LogInformation( $"{nameof( LBtnReject_Clicked )}: The Reject Button is clicked" );

        App.Engine.Messages.CanteenQueue.Send( new OnDeleteSelectedCanteenItemMessage( this.CanteenItemList ) );
    }

    async void SendAndLogEmail()
    {
        _Log.LogInformation( $"{nameof( LBtnReject_Clicked )}: Sending Pay Confirmation MailTemplete" );
    }


    async Task PreparePayments(object sender, EventArgs e)
    {
        _Log.LogInformation( $"{nameof( PreparePayments )}: Preparing Payments" );

        App.Engine.Messages.CanteenQueue.Send( new OnDeleteSelectedCanteenItemMessage( this.CanteenItemList ) );

        this.IsVisible = false;
    }

    private bool ValidateSelectedItems()
    {
        _Log.LogInformation( $"{nameof( ValidateSelectedItems )}: Validating ReceiptItem Content" );

        if (ReceiptItemList.Count == 0)
        {
            _Log.LogError($"{nameof( ValidateSelectedItems )}: Validation of Content is unsucessful");
            return false; 
        }

        _Log.LogInformation( $"{nameof( ValidateSelectedItems )}: Uspeccessful Validated" );

        return true;
    }


    private async Task<bool> ValidateMemberCreditRights(double AmountDue)
    {
        MemberDataListFilterInformationMessage memberDataList = new MemberDataListFilterInformationMessage();

        _Log.LogInformation( $"{nameof( ValidateMemberCreditRights )}: trying to credit {AmountDue} to Member GUID {this.MemberGuid}" );

        if (this.MemberGuid == string.Empty)
        {
            /// Negative Feedback 
            _Log.LogError( $"{nameof( ValidateMemberCreditRights )}: Member GUID is empty");
            return false;
        }
        else
        {
            /// Acccess T_ShooterDataModel
            ShooterDataModel shooterData = await App.Engine.Database.GetMemberDataByMemberGuid( this.MemberGuid );

            // Acccess T_MemberData
            MemberData memberData = await MemberData.Convert(shooterData);

            /// Get Amount Left in Wallet minus Amount to be charged from Member Wallet
            double CashValue = memberData.MemberWallet.CashValue - AmountDue;

            _Log.LogInformation( $"{nameof( ValidateMemberCreditRights )}: The balance before {memberData.MemberWallet.CashValue} and after {CashValue} amount due" );


            /// check if enough amount validated
            if (memberData.IsFoodBlocked)
            {
                /// Negative Feedback 
                _Log.LogInformation($"{nameof(ValidateMemberCreditRights)}: Member GUID is food blocked, restricted and not allowed");
                return false;
            }

            if (App.Engine.Session.GuestProfile == Guid.Parse( memberData.MemberRowGuid ))
            {
                /// Negative Feedback 
                _Log.LogInformation($"{nameof(ValidateMemberCreditRights)}: is the Caterer itself, and does not require to pay who the f* he/she is to him/herself her... ?");
                return false;
            }

            if (CashValue >= 0)
            {
                /// Positive Feedback
                _Log.LogInformation( $"{nameof( ValidateMemberCreditRights )}: Validation sucessful !" );
                return true;
            }
            else
            {
                /// Negative Feedback 
                _Log.LogWarning( $"{nameof( ValidateMemberCreditRights )}: Validation NOT sucessful !" );
                return false;
            }
        }
    }


    private async Task<bool> ValidateMemberGuid()
    {
        _Log.LogInformation( $"{nameof( ValidateMemberGuid )}: Validating Member GUID" );

        if (MemberGuid == string.Empty)
        {
            /// Negative Feedback 
            _Log.LogError( $"{nameof( ValidateMemberGuid )}: Validation Not sucessful !, showing Error Dialog" );

            MessageDialog ErrorDialog = new MessageDialog($"{nameof(ValidateMemberGuid)}: Admin, Are you an admin ... you stupid fool ???\nMember GUID is empty ! ... Hopefull, it's not you.", "Exit", "WHAT !!!");
            ErrorDialog.ShowAsync();
            ErrorDialog.EventHandler += ExitButtonMessageDialog_Exit;
            return await Task.Run( () => { return false; } );
        }
        else
        {
            /// Positive Feedback
            _Log.LogInformation( $"{nameof( ValidateMemberGuid )}: Validation sucessful !" );
            return await Task.Run( () => { return true; } );
        }
    }

    private async Task<bool> GetCashAllowed()
    {
        _Log.LogInformation( $"{nameof( GetCashAllowed )}: We do trust in CHASH to safe our economics, trust me arrogant scientist !, showing Positive Dialog" );

        var IsCashAllowed = Preferences.Get( "PaymentMethod", "all" ) != "pin";

        _Log.LogInformation( $"{nameof( GetCashAllowed )}: Payment method is [{Preferences.Get( "PaymentMethod", "all" )}]" );

        return await Task.Run(() => IsCashAllowed); 
    }

    /// <summary>
    /// Tooggles between Paymenttypes and the FrontGrid for it
    /// and Set UpdateUI_AmountDueDelta always to 0
    /// <returns></returns>
    async Task SetSelectedPaymentButtons(bool IsVisible, EnumPaymentType EnumPaymentType)
    {
        _Log.LogInformation( $"{nameof( SetSelectedPaymentButtons )}: Setting payment visibility to [{IsVisible}], for payment Type [{EnumPaymentType}]" );

        UpdateUI_AmountDueDelta.AmountDueDelta = 0;

        FrontGrid.IsVisible = IsVisible;
        FrontGrid.IsEnabled = IsVisible;

        Receipt.SelectedPaymentType = EnumPaymentType;
    }

    /// <summary>
    /// Compose the Text the amount due wth Name, Transaction Text
    /// </summary>
    /// <returns></returns>
    string GetDescriptionText()
    {
        _Log.LogInformation( $"{nameof( GetDescriptionText )}: Getting the description text of Article" );

        string DescriptionText = $"{App.Engine.Session.EventDateMonth} {MemberName}:";

        foreach ( ReceiptItem receiptItem in ReceiptItemList )
        {
            if ( MaxDescriptionLength >= SumReceiptDescriptionLength )
            {
                DescriptionText += $" {receiptItem.ItemString}";
            }
            else
            {
                break;
            }
        }

        _Log.LogInformation( $"{nameof( GetDescriptionText )}: Done with description Text({DescriptionText})" );

        return DescriptionText;
    }
}
