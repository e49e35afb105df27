using CommunityToolkit.Mvvm.Messaging;
using PrinoVex.Database.Models;
using PrinoVex.Models;
using Microsoft.Extensions.Logging;
using Mollie.Api.Client;
using System;
namespace PrinoVex.Canteen.Controls;

public partial class CheckoutControl : ContentView
{
	/// <summary>
	/// On Cancel the payment verification process. 
	/// </summary>
	/// <param name="sender"></param>
	/// <param name="e"></param>
	private async void CancelButton_Clicked(object sender, EventArgs e)
    {
		await this._mollieIDeal.Cancel();
    }
	
	/// <summary>
	/// Get the start credit when the userprofile has loaded the members. 
	/// </summary>
	/// <returns></returns>
	private async Task<double> GetStartingCredit()
	{
		double credit = 0;
		// A null or empty receipt list returns -1 before any lookup, so nothing is loaded or
		// logged for an empty receipt.
		var user = ReceiptItemList?.FirstOrDefault();
		if (user == null)
			return -1;

		try
		{
			// Get the start credit of the shooter. 
			credit = (await MemberData.Convert(await ShooterDataModel.GetAsync())).Credit;
		}
		catch (Exception ex)
		{
			this._Log.LogError(ex, "Error getting start credit for payment processing.");
			// -1 also marks a failed load, so callers cannot tell a failure apart from an empty
			// receipt.
			return -1;
		}

		this._Log.LogInformation("Retrieved the credit: (credit)", credit);
		return credit;
	}
}
