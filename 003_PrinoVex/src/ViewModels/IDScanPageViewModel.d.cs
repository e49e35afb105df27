/*
 * Keeps derived display values in step with user input. A changed first name rebuilds the
 * initials, and a changed surname or set of initials recomposes GuestName on the main thread. A
 * changed ID type picks the overlay image for the capture view and the document name in
 * IdTypeString, which the member validation relies on.
 */
using System;
using System.Linq;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using CommunityToolkit.Mvvm.ComponentModel;
using PrinoVex.Enums;

namespace PrinoVex.ViewModels;

public partial class IDScanPageViewModel : ObservableObject
{
    partial void OnFirstNameChanged(string value)
    {
        // value must not be null, since Split is called on it directly. StringSplitOptions.None
        // keeps empty entries for repeated spaces, and the loop skips them: "Jan  Piet" splits
        // into "Jan", "", "Piet" and gives "J.P.".
        string[] names = value.Split(' ', StringSplitOptions.None);
        // Cleared before rebuilding; otherwise initials from the previous first name would pile
        // up.
        Initials = string.Empty;
        foreach (string name in names)
        {
            if (string.IsNullOrWhiteSpace(name))
                continue;
            Initials = string.Concat(Initials, name.First().ToString(), ".");
        }
    }

    partial void OnSurnameChanged(string value)
    {
        // The update is queued rather than run at once, so Initials is read when it runs. For
        // example, Initials "J.P." and Surname " de Vries " give "J.P. de Vries". value must not
        // be null.
        MainThread.BeginInvokeOnMainThread(() =>
        {
            GuestName = string.Concat(Initials?.Trim(), " ", value.Trim());
        });
    }

    partial void OnInitialsChanged(string value)
    {
        // Fires once per letter added while FirstName is rebuilt, so several GuestName updates are
        // queued and the last one wins. A null Surname is treated as empty.
        MainThread.BeginInvokeOnMainThread(() =>
        {
            GuestName = string.Concat(value.Trim(), " ", Surname?.Trim());
        });
    }

    partial void OnIdTypeChanged(GlobalDefaults.eIdTypes value)
    {
        // Front and back of one document share a single IdTypeString. ID cards and driver's
        // licences also share the same front and back overlay images.
        switch (value)
        {
            case GlobalDefaults.eIdTypes.id_card_front:
                IdCardImage = ImageSource.FromFile("brivevio_id_card_overlay_front.png");
                IdTypeString = "Identiteitsdocument";
                break;
            case GlobalDefaults.eIdTypes.id_card_back:
                IdCardImage = ImageSource.FromFile("brivevio_id_card_overlay_back.png");
                IdTypeString = "Identiteitsdocument";
                break;
            case GlobalDefaults.eIdTypes.pasport:
                IdCardImage = ImageSource.FromFile("paspoort_overlay.png");
                IdTypeString = "Paspoort";
                break;
            case GlobalDefaults.eIdTypes.drivers_license_front:
                IdCardImage = ImageSource.FromFile("brivevio_id_card_overlay_front.png");
                IdTypeString = "Rijbewijs";
                break;
            case GlobalDefaults.eIdTypes.drivers_license_back:
                IdCardImage = ImageSource.FromFile("brivevio_id_card_overlay_back.png");
                IdTypeString = "Rijbewijs";
                break;
            case GlobalDefaults.eIdTypes.dod_card_front:
                IdCardImage = ImageSource.FromFile("defensiekaart_front_overlay.png");
                IdTypeString = "Defensiepas";
                break;
            case GlobalDefaults.eIdTypes.dod_card_back:
                IdCardImage = ImageSource.FromFile("defensiekaart_back_overlay.png");
                IdTypeString = "Defensiepas";
                break;
            // Any value not listed above shows the passport overlay but leaves IdTypeString as it
            // was.
            default:
                IdCardImage = ImageSource.FromFile("paspoort_overlay.png");
                break;
        }
    }
}
