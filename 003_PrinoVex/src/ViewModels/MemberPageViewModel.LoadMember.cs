using CommunityToolkit.Mvvm.ComponentModel;
using PrinoVex.Database.Models;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace PrinoVex.ViewModels
{
	public partial class MemberPageViewModel : ObservableObject
	{
		/// <summary>
		/// Loads the member with the given id and shows it, then swaps the member number picker for
		/// an entry field. The id must have a value; id.Value throws on null.
		/// </summary>
		public virtual async Task UpdateMember(int? id)
		{
			ShooterDataModel dataItem = await App.Engine.Database.GetMemberData(id.Value, !ShowDeletedItems);

			// An ID of 0 means no member was loaded, so the view and visibility flags stay
			// unchanged.
			if (dataItem.ID == 0)
				return;

			// The loading state wraps only the view update, so an empty result never toggles it.
			DataLoading(true);

			await MemberDataUpdate(dataItem);

			DataLoading(false);
			ComboMemberIDVisible = false;
			EntryMemberIDVisible = true;
		}

		/// <summary>
		/// Loads the picker data for member categories from the category table. It doesn't take a lot of time, so the view should be sufficiently responsive.
		/// The selected item is subsequently set by mvvm binding.
		/// </summary>
		/// <returns></returns>
		public virtual async Task LoadPickerData()
		{
			// Get the categories for the member.
			await App.Engine.Database.GetMemberCategories();

			// The first member fills the page when none was chosen; an ID of 0 leaves the page as
			// it is.
			if (MemberData.Lid_nr != 0)
				return;

			ShooterDataModel dataItem = await App.Engine.Database.LoadFirstMember(ShowDeletedItems);
			if (dataItem.ID == 0)
				return;

			DataLoading(true);

			await MemberDataUpdate(dataItem);

			DataLoading(false);
			_ = App.Engine;
			ComboMemberIDVisible = false;
			EntryMemberIDVisible = true;
		}
	}
}
