// Stand-in for Syncfusion.Maui.Core (not served here): theme interfaces. A control's theme
// dictionary is merged into the application's resources, where its DynamicResource keys find it.
namespace Syncfusion.Maui.Themes
{
    public interface IThemeElement
    {
        void OnControlThemeChanged(string oldTheme, string newTheme);

        void OnCommonThemeChanged(string oldTheme, string newTheme);
    }

    public interface IParentThemeElement : IThemeElement
    {
        ResourceDictionary GetThemeDictionary();
    }

    public static class ThemeElement
    {
        /// <summary>Merges the control's theme dictionary into the application's resources, once per dictionary type.</summary>
        public static void InitializeThemeResources(this Element element, string controlKey)
        {
            if (element is not IParentThemeElement parent || Application.Current is not { } application)
                return;
            var dictionary = parent.GetThemeDictionary();
            var merged = application.Resources.MergedDictionaries;
            if (!merged.Any(d => d.GetType() == dictionary.GetType()))
                merged.Add(dictionary);
        }
    }
}
