using PrinoVex.Models;

namespace PrinoVex.Helpers;

/// <summary>The values an ID card template holds (EnrollMemberIntroduceePage).</summary>
public static class IdentityHelper
{
    /// <summary>The value of the template's first field of that kind; empty when it has none.</summary>
    public static string GetTemplatePropertyByIdCardModelField(List<IdTemplateFieldModel> fields, IdentityFieldTypes fieldType)
        => fields.FirstOrDefault(f => f.IdentityFieldType == fieldType)?.FieldValue ?? string.Empty;
}

/// <summary>Whether the app runs on a desktop, where ID cards are read from a document scanner rather than a camera.</summary>
public static class DocumentScanner
{
    public static bool IsDesktop => DeviceInfo.Current.Idiom == DeviceIdiom.Desktop;
}

/// <summary>Whether a member is logged on (Engine.LoggedOnUser is an empty member before anyone did).</summary>
public static class UserSessionHelper
{
    public static bool IsLoggedOn => App.Engine?.LoggedOnUser.RowGuid is Guid guid && guid != Guid.Empty;
}
