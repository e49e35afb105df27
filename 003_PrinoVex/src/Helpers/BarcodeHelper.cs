/*
 * Resolves a scanned barcode to a weapon record: a 36-character text is first matched whole, then
 * any text of 36 or more characters is looked up by the number in its last three characters; no
 * match or an error yields an empty Weapons.
 */
using PrinoVex.Database.Models;
using Microsoft.Extensions.Logging;

namespace PrinoVex.Helpers;

internal static class BarcodeHelper
{
    public static async Task<Weapons> GetWeaponFromBarcode(string barcode)
    {
        try
        {
            if (string.IsNullOrEmpty(barcode))
                return new Weapons();

            var weapon = new Weapons();
            if (barcode.Length == 36)
                weapon = await App.Engine.Database.GetWeaponByBarcode(barcode);

            // An empty RowGuid marks a miss, so an unmatched 36-character code still falls through
            // to the number lookup.
            if (Guid.Empty != weapon.RowGuid)
                return weapon;

            if (barcode.Length < 36)
                return new Weapons();

            // A barcode ending in "042" parses to 42.
            string lastThreeDigits = barcode.Substring(barcode.Length - 3);
            if (string.IsNullOrWhiteSpace(lastThreeDigits))
                return new Weapons();

            int number = 0;
            try
            {
                number = int.Parse(lastThreeDigits);
                var weaponResult = await App.Engine.Database.GetWeaponByNumber(number);
                return weaponResult.FirstOrDefault() ?? new Weapons();
            }
            catch (Exception ex)
            {
                App.Engine.Logger.LogError(ex, "Failed to parse weapon number from barcode text: {text}", lastThreeDigits);
                return new Weapons();
            }
        }
        catch (Exception ex)
        {
            App.Engine.Logger.LogError(ex, "Error processing barcode: {barcode}", barcode);
        }

        return new Weapons();
    }
}
