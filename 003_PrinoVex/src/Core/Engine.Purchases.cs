using PrinoVex.Database.Models;
using PrinoVex.Models;
using Microsoft.Extensions.Logging;

namespace PrinoVex.Core
{
    // AcceptedMollieWalletTransaction is a stand-in for the billing service (a Mollie wallet
    // transaction): it always answers unpaid. The rest stores what Engine_Purchases.cs books.
    internal partial class Engine
    {
        /// <summary>How a variable payment is paid. A wallet payment is booked as credit, as the gun cage books it.</summary>
        public enum PaymentMethodTypes
        {
            Cash,
            Wallet
        }

        /// <summary>
        /// Books a variable payment as a sales line of the member with the member number: the note
        /// names the line, the product id goes into its metadata.
        /// </summary>
        private async void AddVariablePayment(int memberId, uint productId, uint quantity, decimal price, string note, PaymentMethodTypes paymentMethod, bool paymentProcessorOnline)
        {
            try
            {
                ShooterDataModel? member = await Database.GetMemberData(memberId, true);
                await Database.SaveSalesData(new SalesData
                {
                    RowGuid = Guid.NewGuid(),
                    LineItemName = note,
                    Quantity = (int)quantity,
                    PricePerItem = (double)price,
                    TotalPrice = (double)(price * quantity),
                    PaymentType = paymentMethod == PaymentMethodTypes.Wallet ? EnumPaymentType.credit : EnumPaymentType.cash,
                    MemberRowGuid = member?.RowGuid ?? Guid.Empty,
                    LoggedOnUserRowGuid = LoggedOnUser?.RowGuid ?? Guid.Empty,
                    MetaData = productId.ToString(),
                    CreatedDate = DateTime.Now
                }, false);
            }
            catch (Exception ex)
            {
                _Log?.LogError(ex, "AddVariablePayment failed for member {MemberId}.", memberId);
            }
        }

        /// <summary>The billing service's answer to a wallet transaction: unpaid.</summary>
        private (bool IsSuccess, PaymentProcessor.EnumPaymentStatus Status) AcceptedMollieWalletTransaction(int memberId, uint productId, string description, string reference, decimal price, string note)
            => (false, PaymentProcessor.EnumPaymentStatus.not_started);
    }
}
