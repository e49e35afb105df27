using Microsoft.Maui.ApplicationModel;

namespace PrinoVex.Core
{
    internal partial class Engine
    {
        /// <summary>Tells the weapons manager on duty that signing out failed (SignOutWeaponsManager).</summary>
        private Task ShowSignOutWeaponsManagerFailed() =>
            App.Page.DisplayAlertAsync("Bestuurslid van dienst niet afgemeld.", "Neem contact op met het bestuur of de beheerder; er is iets fout gegaan bij het afmelden", "Okay");
    }
}
