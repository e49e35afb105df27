using CommunityToolkit.Mvvm.ComponentModel;

using PrinoVex.Models;
using PrinoVex.Views;

using Microsoft.Maui.Controls;
using System.Runtime.CompilerServices;



namespace PrinoVex.GunCage.Controls {
	public partial class AmmunitionManagementControl : ContentView {
		
	}
}
