/*
 * Extension methods that switch a Button between a highlighted look (4-unit border, light gray
 * background, black text) and the default look (no border, dark gray background, white text).
 */
using System.Diagnostics.CodeAnalysis;
using PrinoVex.Controls;
namespace PrinoVex.Helpers;
public static class ColorHelper
{
    public static void SetHighlightButtonColor(this Button button)
    {
        button.BorderWidth = 4;
        button.BackgroundColor = Color.FromArgb("#a9a9a9");
        button.TextColor = Colors.Black;
    }

    public static void SetDefaultButtonColor(this Button button)
    {
        button.BorderWidth = 0;
        button.BackgroundColor = Color.FromArgb("#404040");
        button.TextColor = Colors.White;
    }
}
