using PrinoVex.Models;
using PrinoVex.Services;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace PrinoVex.Helpers
{
    /// <summary>
    /// Static helpers that wrap MediaPicker; both paths return an empty string on cancel, so
    /// callers must treat empty as "no photo" rather than as image data.
    /// </summary>
    public class FotoHelper
    {
        public enum eOrientation
        {
            /// <summary>
            /// not_set is the default value of the enum.
            /// </summary>
            not_set = 0,
            portrait = 1,
            landscape = 2
        }

        /// <summary>
        /// Neemt een nieuwe foto met de camera en optimaliseert deze
        /// </summary>
        /// <returns>Base64 string van de geoptimaliseerde foto, of een lege string als geannuleerd</returns>
        public static async Task<string> TakeAndOptimizePhoto(eOrientation orientation)
        {
            var photo = await Microsoft.Maui.Media.MediaPicker.Default.CapturePhotoAsync();

            if (photo == null)
                return string.Empty; // Gebruiker heeft geannuleerd

            return await ImageProcessing.OptimizePhoto(photo, orientation);
        }

        /// <summary>
        /// Selecteert een foto uit de gallery en optimaliseert deze
        /// </summary>
        /// <returns>Base64 string van de geoptimaliseerde foto, of een lege string als geannuleerd</returns>
        public static async Task<string> SelectAndOptimizePhoto(eOrientation orientation)
        {
            // PickPhotosAsync can return several photos; only the first is optimised and the rest
            // are ignored.
            var photo = await Microsoft.Maui.Media.MediaPicker.Default.PickPhotosAsync();

            // Both a null result and an empty list mean the user cancelled.
            if (photo == null || photo.Count == 0)
                return string.Empty; // Gebruiker heeft geannuleerd

            return await ImageProcessing.OptimizePhoto(photo.First(), orientation);
        }
    }
}
