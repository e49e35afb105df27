/*
 * Checks a weapon with IsNewerRecord and, on the payment processor, republishes weapons received
 * over NetMQ that are found newer.
 */
#nullable disable
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Input;
using PrinoVex.Database.Models;
using SQLite;

namespace PrinoVex.Database;

public partial class DatabaseEngine
{
	public virtual async Task<SaveWeaponResponse> SaveWeapon(Weapons weapon, bool FromNetMQ)
	{
		IsNewerRecordResponse newerRecord = await IsNewerRecord(weapon, FromNetMQ);
		// The publish sets Retain; whether or not it runs, the response carries the newer flag and
		// the same weapon.
		if (FromNetMQ & newerRecord.IsNewer & App.Engine.IsPaymentProcessor)
		{
			await App.Engine.WeaponListPublisher.Publish(options: new PublishOptions
			{
				Retain = true,
				Topic = Constants.PP_WeaponListTopic
			}, payload: weapon);
		}
		return new SaveWeaponResponse
		{
			NewerRecord = newerRecord.IsNewer,
			ReturnEntity = weapon
		};
	}
}
