/*
 * Turns an incoming custom-scheme URL into a loaded member and opens the member card. The text
 * after the scheme prefix is either a GUID, which is loaded directly, or a single name=value pair,
 * whose value is looked up through an HTTP GET to a remote members API and whose first returned
 * member is then loaded. An optional query part carrying a terminal ID must match the locally
 * configured terminal ID, or an error alert ends processing. Either way, a load that leaves
 * RowGuid default and ID 0 counts as not found and stops before navigation.
 */
namespace PrinoVex.Classes
{
    public static partial class URLSchemeHandler 
    {
        public static async Task Execute(string scheme)
        {
            // Contains rather than a prefix test, so the scheme name may appear anywhere in the
            // text.
            if (!scheme.Contains(SchemeName)) return;

            Log.LogInformation("URL Scheme: {URLScheme}", scheme);

            Guid rowGuid;

            string? columnName = null;
            string? columnValue = null;

            if(scheme.Contains($"{SchemeName}://"))
            {

                if(scheme.Contains('?'))
                {
                    // Only the part before the first '?' stays in scheme; split1[1] is the text
                    // after it, up to any second '?'.
                    string[] split1 = scheme.Split('?');
                    scheme = split1[0];

                    const string TerminalIDPrefix = "&TerminalID=";

                    if(split1[1].Contains(TerminalIDPrefix))
                    {
                        // Example: "?&TerminalID=12" gives split1[1] "&TerminalID=12", which
                        // becomes "12" and then 12; the whole query text minus the prefix has to
                        // be a number.
                        int TerminalID = int.Parse(split1[1].Replace(TerminalIDPrefix, "").Trim());
                        if (Properties.Settings.Default.TerminalID != TerminalID)
                        {
                            await App.Current!.MainPage!.DisplayAlert(Translate.prompt_error, Translate.title_error_dsvid_mismatch, Translate.button_ok);
                            return;
                        }
                    }
                    else
                        Log.LogInformation("{TerminalIDPrefix}", TerminalIDPrefix);
                }

                // Example: "ParticipationID=ABC" splits into two parts; zero or several '=' signs
                // fall through to the GUID attempt instead.
                string[] split2 = scheme.Replace($"{SchemeName}://", "").Trim().Split('=');
                if (split2.Length == 2)
                {
                    columnName = split2[0];
                    columnValue = split2[1];
                }
                else
                {
                    if (Guid.TryParse(scheme.Replace($"{SchemeName}://", ""), out rowGuid))
                    {
                        await App.Engine.InitMember(rowGuid);
                        // Default RowGuid together with ID 0 means InitMember found no member.
                        if ((App.Engine.Member.RowGuid == default) && (App.Engine.Member.ID == 0))
                            return;

                        // Clearing PinAccepted means the member card opens without a PIN already
                        // accepted.
                        App.Engine.Member.PinAccepted = false;
                        App.MainWindow!.ViewModel.NavigationViewSelectedItem = App.MainWindow.NvMemberCard!;
                    }
                }
            }


            // Only the name=value form sets both values; a GUID link or an unparsed one ends here.
            if ((!string.IsNullOrEmpty(columnName)) && (!string.IsNullOrEmpty(columnValue)))
            {
                Guid? SettingGuid = await App.Engine.Database.GetSettingGuidByName(Constants.Setting_Name_RowGuid);
                if (SettingGuid == null)
                {
                    Log.LogInformation("URL Scheme Failed, because RowGuid for {Field} setting doesn't exists", columnName);
                    return;
                }

                var client = new HttpClient
                {
                    Timeout = TimeSpan.FromSeconds(15)
                };

                const string dsvcloud = "https://members-service.example/api/members/";

                // columnName is never sent; the search column is always ParticipationID.
                string somestuff = $"?API_Key={Properties.Settings.Default.API_Key}" +
                    $"&Version={UpdateManager.GetVersion()}" +
                    $"&SearchColumn={SearchColumn.ParticipationID}" +
                    $"&SettingGuid={SettingGuid.ToString()}";

                // Unescaping first avoids double encoding: "a%20b" becomes "a b" and then "a%20b"
                // again.
                string encodedColumnValue = Uri.EscapeDataString(Uri.UnescapeDataString(columnValue));

                string url = dsvcloud + encodedColumnValue + somestuff;

                // The logged URL leaves out the query string, so the API key isn't written to the
                // log.
                Log.LogInformation("URL: {url}", dsvcloud + encodedColumnValue);
                HttpResponseMessage response = await client.GetAsync(url);

                if (response.IsSuccessStatusCode)
                {
                    var memberResponse = (MemberResponse?)JsonConvert.DeserializeObject(await response.Content.ReadAsStringAsync());
                    if (memberResponse == null)
                    {
                        return;
                    }

                    // For these two response types, LastSuccess is shown as the error text and
                    // nothing is loaded.
                    if ((memberResponse is MemberResponseToManyRecords) ||
                        (memberResponse is MemberResponseToFewRecords))
                    {
                        await App.Current!.MainPage!.DisplayAlert(Translate.prompt_error, memberResponse.LastSuccess, Translate.button_ok);
                        return;
                    }

                    // Only the first returned member is loaded.
                    var member = memberResponse.Members.First();
                    rowGuid = member.MemberRowGuid;

                    await App.Engine.InitMember(rowGuid);
                    if ((App.Engine.Member.RowGuid == default) && (App.Engine.Member.ID == 0))
                        return;

                    App.Engine.Member.PinAccepted = false;
                    App.MainWindow!.ViewModel.NavigationViewSelectedItem = App.MainWindow.NvMemberCard!;
                }
            }
        }
    }
}
