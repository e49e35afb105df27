/*
 * Holds the bindable state for an ammunition stock page: the selected member row, the member data,
 * a status message with its colour, and visibility flags for the registration, overview,
 * ammo-management and grid-status parts. Every setter goes through SetProperty, which raises a
 * change notification only when the value differs, so bound views refresh. Update returns the page
 * to its starting state, with only the registration part visible.
 */
using System;
using PrinoVex.Models;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Maui.Graphics;

namespace PrinoVex.GunCage.PageViewModels
{
	internal class AmmunitionStockManagementPageViewModel : ObservableObject
	{
		private Guid _memberRowGuid;
		public Guid MemberRowGuid
		{
			get => _memberRowGuid;
			set => SetProperty(ref _memberRowGuid, value);
		}

		private string _statusMessage;
		public string StatusMessage
		{
			get => _statusMessage;
			set => SetProperty(ref _statusMessage, value);
		}

		private bool _registerMemberCtrlIsVisible;
		public bool RegisterMemberCtrlIsVisible
		{
			get => _registerMemberCtrlIsVisible;
			set => SetProperty(ref _registerMemberCtrlIsVisible, value);
		}

		private bool _memberOverviewCtrlIsVisible;
		public bool MemberOverviewCtrlIsVisible
		{
			get => _memberOverviewCtrlIsVisible;
			set => SetProperty(ref _memberOverviewCtrlIsVisible, value);
		}

		/// <summary>
		/// MemberData must be assigned first, since its Clear is awaited before anything else; the
		/// flags and the row Guid change only after that completes.
		/// </summary>
		public async Task Update()
		{
			await MemberData.Clear();

			RegisterMemberCtrlIsVisible = true;
			MemberOverviewCtrlIsVisible = false;
			AmmoStockManagementIsVisible = false;
			MemberRowGuid = Guid.Empty;
		}

		private PrinoVex.Models.MemberData _memberData;
		public PrinoVex.Models.MemberData MemberData
		{
			get => _memberData;
			set => SetProperty(ref _memberData, value);
		}

		private bool _gridStatusMessageIsVisible;
		public bool GridStatusMessageIsVisible
		{
			get => _gridStatusMessageIsVisible; set => SetProperty(ref _gridStatusMessageIsVisible, value);
		}

		private Color _statusMessageColor;
		public Color StatusMessageColor
		{
			get => _statusMessageColor;
			set => SetProperty(ref _statusMessageColor, value);
		}

		private bool _ammoStockManagementIsVisible;
		public bool AmmoStockManagementIsVisible
		{
			get => _ammoStockManagementIsVisible;
			set => SetProperty(ref _ammoStockManagementIsVisible, value);
		}
	}
}
