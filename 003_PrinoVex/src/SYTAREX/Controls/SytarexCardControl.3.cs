/*
 * A card-issuing flow for one shooter, built on a MAUI content view. GetAllData loads the chosen
 * type and caliber, asks the operator to confirm, and then creates a new card record. If the
 * operator agrees, it also writes a first result to the RFID tag, optionally mails it, saves it
 * and prints it. SignalDevice briefly flashes the control's border green or red. The callers fill
 * the row properties and RFID before calling GetAllData. The working fields are filled during the
 * flow and cleared at its end.
 */
using System;
using System.Linq;
using Microsoft.Maui.Controls;
using System.Threading.Tasks;
using System.Security.Cryptography;
using PrinoVex.Database.Models;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui.Controls.Shapes;


namespace PrinoVex.SYTAREX.Controls;
 
[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class SytarexCardControl : ContentView
{
    

    /// <summary>
    /// Must be set before GetAllData, which dereferences it with the null-forgiving operator.
    /// </summary>
    public SytarexTypeRow? SytarexTypeRowGuid { get; set; }
    /// <summary>
    /// Read only when the type does not allow multiple calibers; otherwise the operator picks a
    /// caliber interactively.
    /// </summary>
    public CaliberRow? CaliberRowGuid { get; set; }
    public string RFID { get; set; } = string.Empty;
    public SytarexCardRow? CardRowGuid { get; set; }

    /// <summary>
    /// Becomes true when GetAllData runs to its end, including when the operator answers "Nee". It
    /// stays false on the early returns (no caliber, tag read or write failure).
    /// </summary>
    public bool _CardCompleted { get; set; } = false;

    public bool? _NextCard { get;  set; }

    /// <summary>
    /// These three hold the state of one issuing run and are reset to null at its end.
    /// </summary>
    public SytarexTypes? _SytarexType { get; set; } = null;
    public Caliber? _Caliber { get; set; } = null;
    public SytarexCards? _SytarexCard { get; set; } = null;

    public async Task GetAllData()
    {
        _SytarexType = await SytarexTypes.GetSingleAsync(App.ActiveDatabase.Database, SytarexTypeRowGuid!, true);

        if (_SytarexType.MultipleCalibersAllowed == false)
        {
            _Caliber = await Caliber.GetSingleAsync(App.ActiveDatabase.Database, CaliberRowGuid!);
        }
        else
        {
            _Caliber = await Caliber.SelectItem();
        }

        // Without a caliber the method leaves at once, so _CardCompleted stays false and nothing
        // is reset.
        if (_Caliber == null)
        {
            return;
        }
               

        if (await App.Page.DisplayAlertAsync("SYTAREX kaart details...", "U heeft: " + _SytarexType.Name + " gekozen.Klopt dit?", "Ja", "Nee"))
        {
            // The {1} placeholder is a literal, so the dialog always reports one card to issue.
            string question = $"U heeft voor het kaliber:{_Caliber.CaliberName}\n een limiet van: {_Caliber.MaxAllowed} Aantal geselecteerd: {_Caliber.Used}\nU kunt maximaal nog:{_Caliber.RemainingCards} SYTAREX kaarten uitgeven.\nU wilt nu de volgende uitgeven: {1}\nKlopt alles?";

            if (await App.Page.DisplayAlertAsync("Bevestiging aantal kaarten uitgeven...",question,"Ja","Nee"))
            {
                // laat eventueel de pincode zien
                if (_SytarexType.ShowPinCode == true)
                { 
                const string alphabet = "0123456789";

                // Four digits, each drawn independently with the cryptographic RNG, so leading
                // zeros are possible (for example "0472").
                string pin = new string(
                    Enumerable.Range(0, 4)
                              .Select(_ => alphabet[RandomNumberGenerator.GetInt32(alphabet.Length)])
                              .ToArray());
                    // The shown PIN is the result of SytarexCards.Encryption(pin); the raw pin is not
                    // kept beyond this block.
                    await App.Page.DisplayAlertAsync("SYTAREX kaart uitgeven...", "Pincode voor de kaart: " + SytarexCards.Encryption(pin),"OK");
                }

                // creeërt nieuwe sytarex kaart
                _SytarexCard = await SytarexCards.New(_SytarexType.SytarexTypeRowGuid, _Caliber.CaliberGuid, RFID);

                // vraag of we direct een eerste kaart mee moeten geven 
                if (await App.Page.DisplayAlertAsync("SYTAREX kaart uitgeven...", "Geeft u ook meteeen de eerste kaart mee aan de schutter?","Ja","Nee"))
                {
                    // The usage message is sent before the tag is read, so it has already gone out
                    // if the read or write below fails.
                    IncreaseUsage();

                    SytarexResults? result = await SytarexResults.NewResult(_SytarexCard.CardRowGuid, null, 0 );

                    result.ResultPrinted = false;
                    // At this point the result's row guid is Guid.Empty, and that value is what
                    // gets written to the tag.
                    result.ResultRowGuid = Guid.Empty;

                    await App.Page.DisplayAlertAsync("SYTAREX kaart uitgeven...", "Houd de SYTAREX kaart tegen het krakje van de Qualitool om de kaart op te waarderen", "OK");

                    // ReadTag must succeed before WriteData. On failure the method returns without
                    // saving the result or clearing state.
                    if (App.Engine.ReadTag() == false)
                    {
                        await App.Page.DisplayAlertAsync("RFID", "Helaas, het is niet gelukt om de kaart te uitlezen. Controleer uw vorige kaart op de juiste waarde en probeer het opnieuw.", "OK");
                        return;
                    }
                                      
                    DateTime writeDate = DateTime.Now;

                    if (await App.Engine.WriteData(_SytarexCard,0, writeDate,"Schutter",writeDate,0,result.ResultRowGuid!.Value,0,false) == false)
                    {
                        await App.Page.DisplayAlertAsync("RFID", "Helaas, het is niet gelukt om de kaart op te waarderen. Controleer de kaart en probeer het opnieuw.", "OK");
                        return;
                    }

                    // The flag is only persisted by the Save call below, after the optional mail
                    // step.
                    result.ResultPrinted = true;

                    // vraag om automatische gegevens te verzenden!
                    if (await App.Page.DisplayAlertAsync("SYTAREX kaart uitgeven...", "Automatisch naar de schutter mailen?", "Ja", "Nee"))
                    {
                        // The mail outcome is only reported to the operator and does not stop the
                        // save and print that follow.
                        if (await StatusApi.SendSytarexInfo(_SytarexCard, _Caliber, result))
                        {
                            // verzenden gelukt.
                            await App.Page.DisplayAlertAsync("SYTAREX kaart uitgeven...", "Verzenden is geslaagd.", "OK");
                        }
                        else
                        {
                            await App.Page.DisplayAlertAsync("SYTAREX kaart uitgeven...", "Verzenden is niet gelukt.", "OK");
                        }
                    }

                    // alles gelukt!, update resultrow en print.
                    await result.Save();

                    // Printing happens after Save, so the printed result matches the stored row.
                    await App.Engine.Print(result);
                }
                else
                {
                    await App.Page.DisplayAlertAsync("SYTAREX kaart uitgeven...", "De schutter moet jet een upgrade krijgen", "OK");
                }
            }
        }
     
        // This point is reached on every path except the early returns above.
        _CardCompleted = true;
        _SytarexType = null;
        _Caliber = null;
        _SytarexCard = null;
    }

    void IncreaseUsage()
    {
        // Broadcasts a change of one for this caliber name to any recipients registered with the
        // default messenger. It requires _Caliber to be non-null.
        WeakReferenceMessenger.Default.Send(new Communication.SYTAREX.WindowChange(_Caliber!.CaliberName, 1));
    }


    /// <summary>
    /// Declared async void, so callers cannot await the 500 ms flash, and exceptions are not
    /// returned to them.
    /// </summary>
    async void SignalDevice(bool available)
    {

        if (available)
        {
            FrameBorder.BackgroundColor = Microsoft.Maui.Graphics.Colors.Green;
            await Task.Delay(500);
            FrameBorder.BackgroundColor = Colors.Transparent;

        }
        else
        {
            FrameBorder.BackgroundColor = Microsoft.Maui.Graphics.Colors.Red;
            await Task.Delay(500);
            FrameBorder.BackgroundColor = Colors.Transparent;
        }

    }

    
}
