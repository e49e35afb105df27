namespace PrinoVex.Database.Models;

public partial class Setting
{
    /// <summary>The setting's RowGuid as text, as Engine_Purchases.cs sets it.</summary>
    [SQLite.Ignore]
    public string SettingGUID { get => RowGuid.ToString(); set => RowGuid = Guid.Parse(value); }

    /// <summary>The blind-copy settings this row holds (MailTemplates); not sent with the row by the live sync.</summary>
    [SQLite.Ignore, Newtonsoft.Json.JsonIgnore]
    public PrinoVex.Models.BccMailServicesSettings BccMailServicesSettings => (PrinoVex.Models.BccMailServicesSettings)this;
}
