/*
 * Drives a mobile member form. The constructor fills the gender and category pickers. Most button
 * handlers check the required fields in a fixed order, show a Dutch warning for the first missing
 * one, and then pass the form values to the PageViewModel held in _PageViewModel. Most controls
 * are reached through a MemberPageRef built from App.Page, and all handlers share that reference
 * and the view model's MemberData. After a save or a category change, SetMemberData reloads the
 * member by first and last name and writes each loaded value back into the controls. Other
 * handlers build PDFs, upload family-member data, mail activity files or ask for confirmation
 * before document actions.
 */
using PrinoVex.Models;
using PrinoVex.ViewModels;
using PrinoVex.Views;
using PrinoVex.XlsReports;
using Syncfusion.Maui.Inputs;

namespace PrinoVex.ViewsMobile;

public partial class MemberPage : ContentPage
{
    /// <summary>
    /// Field initializers run before this body, so _memberpage and _PageViewModel already exist
    /// when SetPick and SetCategory add picker items through them.
    /// </summary>
    public MemberPage()
    {
        InitializeComponent();

        // SetPick leaves the gender picker at index 3, and the handlers below reject that index
        // with a "choose a gender" warning.
        SetPick();
        SetCategory();
    }

    /// <summary>
    /// Adds each string from DomainController.GetMale in array order, so a picker index equals the
    /// array index. The sex letter in generated file names depends on index 1.
    /// </summary>
    private void SetPick()
    {
        string[] geslacht = DomainController.GetMale();

        for (int i = 0; i < geslacht.Length; i++)
        {
            _memberpage.Gender.Items.Add(geslacht[i].ToString());
        }

        // Index 3 is the starting selection. Every gender check in this class compares against 3
        // to tell that no gender has been picked yet.
        _memberpage.Gender.SelectedIndex = 3;
    }

    /// <summary>
    /// Checks the required fields top to bottom and stops at the first null one with a single
    /// alert. Only when all checks pass does it save and reload. An empty but non-null Text passes,
    /// because each check compares only with null.
    /// </summary>
    async private void SetPersonalData_Pressed(object sender, EventArgs e)
    {
        if (_memberpage.LastName.Text == null)
        {
            _ = await DisplayAlertAsync("Warning", "Gelieve een achternaam in te vullen", "Ok");
        }
        else if (_memberpage.FirstName.Text == null)
        {
            _ = await DisplayAlertAsync("Warning", "Gelieve een voornaam in te vullen", "Ok");
        }
        else if (_memberpage.Gender.SelectedIndex == 3)
        {
            _ = await DisplayAlertAsync("Warning", "Gelieve een geslacht te kiezen", "Ok");
        }
        else if (_memberpage._Address.Text == null)
        {
            _ = await DisplayAlertAsync("Warning", "Gelieve een adres in te vullen", "Ok");
        }
        else if (_memberpage.Postalcode.Text == null)
        {
            _ = await DisplayAlertAsync("Warning", "Gelieve een postcode in te vullen", "Ok");
        }
        else if (_memberpage.City.Text == null)
        {
            _ = await DisplayAlertAsync("Warning", "Gelieve een gemeente in te vullen", "Ok");
        }
        else if (_memberpage.Phone.Text == null)
        {
            _ = await DisplayAlertAsync("Warning", "Gelieve een telefoonnummer in te vullen", "Ok");
        }
        else if (_memberpage.Mail_Address.Text == null)
        {
            _ = await DisplayAlertAsync("Warning", "Gelieve een E-mail adres in te vullen", "Ok");
        }
        else if (_memberpage.BirthDate.Date == null)
        {
            _ = await DisplayAlertAsync("Warning", "Gelieve een geboortedatum in te vullen", "Ok");
        }
        else
        {
            // The file name base is last name, sex letter, postal code. Index 1 gives "f" and any
            // other index gives "m". Example: last name Test, index 1, postal code 2000 gives
            // "Test f 2000", so the file is "Test f 2000_gegevens.pdf".
            string TextBoxName = _memberpage.LastName.Text;

            if (_memberpage.Gender.SelectedIndex == 1)
            {
                TextBoxName += " f";
            }
            else
            {
                TextBoxName += " m";
            }

            TextBoxName += " " + _memberpage.Postalcode.Text;

            // Street and house number are joined with one space into a single address string. The
            // birth date is sent as its ToString text, so its format follows the current culture.
            await _PageViewModel.SetPersonalData(TextBoxName + "_gegevens.pdf", _memberpage.LastName.Text, _memberpage.FirstName.Text, _memberpage.Gender.SelectedItem.ToString(), _memberpage._Address.Text + " " + _memberpage.Housenumber.Text,
                                        _memberpage.Postalcode.Text, _memberpage.Postalcode.Text, _memberpage.City.Text, _memberpage.Country.Text, _memberpage.Phone.Text, _memberpage.Mail_Address.Text,
                                        _memberpage.BirthDate.Date.ToString()
            );

            // Reloading by name makes the controls show the stored values after the save,
            // including fields the user did not edit, such as Age.
            await SetMemberData(_memberpage.FirstName.Text, _memberpage.LastName.Text, _memberpage.Lid_nr.Text);
        }
    }

    /// <summary>
    /// The card is filled from the view model's MemberData rather than from the form, so it shows
    /// the member last loaded. Only a successful result opens the PDF, in a viewer pushed onto this
    /// page's navigation stack. On failure nothing is shown.
    /// </summary>
    async private void CandidateTraineeCard_Clicked(object sender, EventArgs e)
    {
        PdfResult result = await PdfReports.CandidateTraineeCard.GenerateFromForm(new CandidateTraineeCardDataModel()
        {
            Surname = _PageViewModel.MemberData.Naam,
            Dob = _PageViewModel.MemberData.Geb_Dat,
            FirstName = _PageViewModel.MemberData.Voornamen,
            Membership_number = _PageViewModel.MemberData.Lid_nr.ToString(),
            Member_foto = _PageViewModel.MemberData.Base64Image,
            Date_of_membership = _PageViewModel.MemberData.Dat_Lid
        });

        if (result.Success)
        {
            var viewerPage = new PdfViewerPage("PDF viewer", "< Terug");
            viewerPage.LoadDocument(result.FileFolderPath);
            await Navigation.PushAsync(viewerPage);
        }
    }

    async private void OverviewAttendance_Clicked(object sender, EventArgs e)
    {
        // No form values are passed, so the report content is decided entirely inside
        // OverviewAttendance.Generate.
        await OverviewAttendance.Generate();
    }

    async private void Cancel_Clicked(object sender, EventArgs e)
    {
        // Only the view model is told to cancel. The controls are not reloaded here, so they keep
        // whatever the user typed until the next SetMemberData.
        await _PageViewModel.CancelUpdates();
    }

    /// <summary>
    /// Waits for LoadAllData to look up the member by first and last name, then copies each
    /// MemberData property into its control in turn. Dates go through Convert.ToDateTime, so a
    /// value it cannot convert ends the method with an exception before the later fields are set.
    /// </summary>
    async private Task SetMemberData(string voornamen, string naam, string lid_nr)
    {
        _ = await _PageViewModel.LoadAllData(voornamen, naam);

        _memberpage.FirstName.Text = _PageViewModel.MemberData.Voornamen;

        _memberpage.LastName.Text = _PageViewModel.MemberData.Naam;

        _memberpage.BirthDate.Date = Convert.ToDateTime(_PageViewModel.MemberData.Geb_Dat);

        // Scans every gender item for text equal to the stored gender. If several match, the last
        // one wins. If none match, the earlier selection stays, which may still be index 3.
        int i = 0;

        while (i < _memberpage.Gender.Items.Count)
        {
            if (_memberpage.Gender.Items[i].ToString() == _PageViewModel.MemberData.Geslacht)
            {
                _memberpage.Gender.SelectedIndex = i;
            }

            ++i;
        }

        _memberpage.Age.Text = _PageViewModel.MemberData.Leeftijd.ToString();

        _memberpage._Address.Text = _PageViewModel.MemberData.Straat;

        _memberpage.Housenumber.Text = _PageViewModel.MemberData.HuisNr;

        _memberpage.Postalcode.Text = _PageViewModel.MemberData.Postcode;

        _memberpage.City.Text = _PageViewModel.MemberData.Gemeente;

        _memberpage.Country.Text = _PageViewModel.MemberData.Long_String;

        _memberpage.Phone.Text = _PageViewModel.MemberData.GSM;

        _memberpage.Mail_Address.Text = _PageViewModel.MemberData.Email;

        _memberpage.Lid_nr.Text = _PageViewModel.MemberData.Lid_nr.ToString();

        _memberpage.Since.Date = Convert.ToDateTime(_PageViewModel.MemberData.Dat_Lid);

        _memberpage.Until.Date = Convert.ToDateTime(_PageViewModel.MemberData.Dat_Vervallen);

        _memberpage.License_Number.Text = _PageViewModel.MemberData.LicenseNr;

        // The category is selected by value, so it must equal one of the six labels added in
        // SetCategory to show as chosen.
        _memberpage._category.SelectedItem = _PageViewModel.MemberData.Categorie;

        _memberpage.number.Text = _PageViewModel.MemberData.Nr.ToString();

        _memberpage.BondsType.SelectedItem = _PageViewModel.MemberData.Field;

        // When the stored Field matches no bond item, SelectedItem stays null and index 0 becomes
        // the default, so the picker never stays empty after a reload.
        if (_memberpage.BondsType.SelectedItem == null)
        {
            _memberpage.BondsType.SelectedIndex = 0;
        }

        _memberpage.Reden.Text = _PageViewModel.MemberData.Opmerking;
    }

    /// <summary>
    /// Requires only the two names, because the update uses the category picker index and the
    /// reload looks the member up by name. That index follows the SetCategory order, which matches
    /// Category values 0 to 5.
    /// </summary>
    async private void ChangeClass_Pressed(object sender, EventArgs e)
    {
        if (_memberpage.LastName.Text == null)
        {
            _ = await DisplayAlertAsync("Warning", "Gelieve een achternaam in te vullen", "Ok");
        }
        else if (_memberpage.FirstName.Text == null)
        {
            _ = await DisplayAlertAsync("Warning", "Gelieve een voornaam in te vullen", "Ok");
        }
        else
        {
            await _PageViewModel.UpdateMemberCateogry(_memberpage._category.SelectedIndex);

            await SetMemberData(_memberpage.FirstName.Text, _memberpage.LastName.Text, _memberpage.Lid_nr.Text);
        }
    }

    /// <summary>
    /// Checks names and gender, then sends all form values to the view model, along with the
    /// current year as text and both category values. It then reloads the form by name.
    /// </summary>
    async private void MemberData_Pressed(object sender, EventArgs e)
    {
        if (_memberpage.LastName.Text == null)
        {
            _ = await DisplayAlertAsync("Warning", "Gelieve een achternaam in te vullen", "Ok");
        }
        else if (_memberpage.FirstName.Text == null)
        {
            _ = await DisplayAlertAsync("Warning", "Gelieve een voornaam in te vullen", "Ok");
        }
        else if (_memberpage.Gender.SelectedIndex == 3)
        {
            _ = await DisplayAlertAsync("Warning", "Gelieve een geslacht te kiezen", "Ok");
        }
        else
        {
            await _PageViewModel.SetMemberData(_memberpage.FirstName.Text, _memberpage.LastName.Text, _memberpage.Gender.SelectedItem.ToString(), _memberpage.Number, _memberpage._Address.Text, _memberpage.Housenumber.Text, _memberpage.Postalcode.Text, _memberpage.City.Text, _memberpage.Country.Text, _memberpage.Phone.Text, _memberpage.Mail_Address.Text, DateTime.Now.Year.ToString(), _memberpage.Category.Text, _memberpage.Categorie, _memberpage.BirthDate.Date, _memberpage.Lid_nr.Text);

            await SetMemberData(_memberpage.FirstName.Text, _memberpage.LastName.Text, _memberpage.Lid_nr.Text);
        }
    }

    /// <summary>
    /// Bond type index 2 takes its own path: it only stores the licence number and needs that field
    /// filled. Any other index builds a field PDF and reports success or failure from the bool the
    /// view model returns.
    /// </summary>
    async private void Bond_Pressed(object sender, EventArgs e)
    {
        if (_memberpage.LastName.Text == null)
        {
            _ = await DisplayAlertAsync("Warning", "Gelieve een achternaam in te vullen", "Ok");
        }
        else if (_memberpage.FirstName.Text == null)
        {
            _ = await DisplayAlertAsync("Warning", "Gelieve een voornaam in te vullen", "Ok");
        }
        else if (_memberpage.Gender.SelectedIndex == 3)
        {
            _ = await DisplayAlertAsync("Warning", "Gelieve een geslacht te kiezen", "Ok");
        }
        else if (_memberpage.BondsType.SelectedIndex == 2)
        {
            if (_memberpage.License_Number.Text == null)
            {
                _ = await DisplayAlertAsync("Warning", "Gelieve een licentienr.te kiezen", "Ok");
            }
            else
            {
                await _PageViewModel.SetLicensenumber(_memberpage.License_Number.Text, _memberpage.FirstName.Text, _memberpage.LastName.Text);
            }
        }
        else
        {
            // Uses the same name pattern as the personal-data file, with a different suffix.
            // Example: "Test m 2000" becomes "Test m 2000_Veld.pdf".
            string TextBoxName1 = _memberpage.LastName.Text;

            if (_memberpage.Gender.SelectedIndex == 1)
            {
                TextBoxName1 += " f";
            }
            else
            {
                TextBoxName1 += " m";
            }

            TextBoxName1 += " " + _memberpage.Postalcode.Text;

            bool answer = await _PageViewModel.SetMemberField(TextBoxName1 + "_Veld.pdf", _memberpage.FirstName.Text, _memberpage.LastName.Text, _memberpage.Gender.SelectedItem.ToString(), _memberpage.BirthDate.Date, _memberpage.BondsType.SelectedIndex);

            // The result alert goes through Shell.Current rather than this page, so it appears on
            // whatever page the shell currently shows.
            if (answer == true)
            {
                await Shell.Current.DisplayAlertAsync("Succes", "Men is gestuurd naar het juiste bond", "ok");
            }
            else
            {
                await Shell.Current.DisplayAlertAsync("Failure", "Men Nog niet gestuurd naar het juiste bond, er is nog iets fout in", "ok");
            }
        }
    }

    /// <summary>
    /// Runs the same three checks as the handlers and then asks the view model for the licence
    /// number by name. It returns void, so a caller cannot await it or see its failures.
    /// </summary>
    async private void GetLicensenumber()
    {
        if (_memberpage.LastName.Text == null)
        {
            _ = await DisplayAlertAsync("Warning", "Gelieve een achternaam in te vullen", "Ok");
        }
        else if (_memberpage.FirstName.Text == null)
        {
            _ = await DisplayAlertAsync("Warning", "Gelieve een voornaam in te vullen", "Ok");
        }
        else if (_memberpage.Gender.SelectedIndex == 3)
        {
            _ = await DisplayAlertAsync("Warning", "Gelieve een geslacht te kiezen", "Ok");
        }
        else
        {
            await _PageViewModel.GetLicensenumber(_memberpage.FirstName.Text, _memberpage.LastName.Text);
        }
    }

    /// <summary>
    /// Resets the minors list and adds the person on the form with the current year. It then asks
    /// the view model for a new minor family member, based on the form gender and
    /// _selectedMemberGender, and uploads that member's data. On success it creates a field PDF for
    /// that member with bond type index 1.
    /// </summary>
    async private void Family_Pressed(object sender, EventArgs e)
    {
        if (_memberpage.LastName.Text == null)
        {
            _ = await DisplayAlertAsync("Warning", "Gelieve een achternaam in te vullen", "Ok");
        }
        else if (_memberpage.FirstName.Text == null)
        {
            _ = await DisplayAlertAsync("Warning", "Gelieve een voornaam in te vullen", "Ok");
        }
        else if (_memberpage.Gender.SelectedIndex == 3)
        {
            _ = await DisplayAlertAsync("Warning", "Gelieve een geslacht te kiezen", "Ok");
        }
        else
        {
            // Clearing first means the lookup that follows sees only the person just added, not
            // entries from an earlier press.
            await _PageViewModel.ClearMinorsList();

            await _PageViewModel.AddToMinorsList(_memberpage.LastName.Text, _memberpage.FirstName.Text, _memberpage.Gender.SelectedItem.ToString(), _memberpage.BirthDate.Date, DateTime.Now.Year.ToString());

            MinorListDataModel request = await _PageViewModel.GetNewMinorFamilyMember(_memberpage.Gender.SelectedItem.ToString(), _selectedMemberGender, _memberpage.LastName.Text, _memberpage.FirstName.Text);

            // The birth date text is parsed and rewritten as yyyy-MM-dd before upload, so the
            // payload has one fixed date format whatever the culture.
            GenerateMailChitUploadPayload data = new GenerateMailChitUploadPayload(request.str_LastName, request.str_FirstName, Convert.ToDateTime(request.str_BirthDate).ToString("yyyy-MM-dd"), request.int_Gender, request.str_City, request.str_Address);

            ResultsCode Response = await ATG.PostMailChitUploadFile(data);

            if (Response.Success == true)
            {
                await _PageViewModel.SetMemberField(
                    request.str_FirstName + "_" + request.str_LastName + ".pdf", 
                    request.str_FirstName, 
                    request.str_LastName, 
                    request.int_Gender, 
                    request.dtm_BirthDate, 
                    1);
            }
            else
            {
                // On failure the Result text of the response is shown as the warning, and no PDF
                // is made.
                _ = await DisplayAlertAsync("Warning", Response.Result, "Ok");
            }
        }
    }

    /// <summary>
    /// Runs the three standard checks without awaiting them, so an alert is started and the method
    /// returns at once.
    /// </summary>
    public void OnMemberClubCardFrom_Pressed()
    {
        if (_memberpage.LastName.Text == null)
        {
            _ = DisplayAlertAsync("Warning", "Gelieve een achternaam in te vullen", "Ok");
        }
        else if (_memberpage.FirstName.Text == null)
        {
            _ = DisplayAlertAsync("Warning", "Gelieve een voornaam in te vullen", "Ok");
        }
        else if (_memberpage.Gender.SelectedIndex == 3)
        {
            _ = DisplayAlertAsync("Warning", "Gelieve een geslacht te kiezen", "Ok");
        }
    }

    /// <summary>
    /// Uses the same checks and the same unawaited alerts as OnMemberClubCardFrom_Pressed.
    /// </summary>
    public void OnMemberClubCardTo_Pressed()
    {
        if (_memberpage.LastName.Text == null)
        {
            _ = DisplayAlertAsync("Warning", "Gelieve een achternaam in te vullen", "Ok");
        }
        else if (_memberpage.FirstName.Text == null)
        {
            _ = DisplayAlertAsync("Warning", "Gelieve een voornaam in te vullen", "Ok");
        }
        else if (_memberpage.Gender.SelectedIndex == 3)
        {
            _ = DisplayAlertAsync("Warning", "Gelieve een geslacht te kiezen", "Ok");
        }
    }

    async private void OnBack_Click(object? sender, EventArgs? e)
    {
        // Pops the stack of App.Page rather than this page's Navigation, returning past every page
        // pushed on it.
        await App.Page.Navigation.PopToRootAsync();
    }

    /// <summary>
    /// Deletes only when the user answers "Ja". The record deleted is MemberData as last loaded
    /// into the view model, not the values now typed in the form.
    /// </summary>
    async public void Delete_Pressed()
    {
        if (await DisplayAlertAsync("Gegevens gewijzigd", "Weet u zeker dat u de gegevens wilt verwijderen?", "Ja", "Nee"))
        {
            await _PageViewModel.DeleteMemberData(_PageViewModel.MemberData);
        }
    }

    /// <summary>
    /// Values 0 to 5 follow the order of the labels added in SetCategory and the cases in
    /// Category_Change, so a picker index can be cast straight to this enum.
    /// </summary>
    public enum Category
    {
        PUPIL = 0,
        TRAINEE = 1,
        JUNIOR = 2,
        MEMBER = 3,
        COMM_MEMBER = 4,
        OTHER = 5
    }

    /// <summary>
    /// Visa is 0 and the rest follow implicitly as 1 to 4. MemberCard_Clicked compares the int
    /// field state against these values.
    /// </summary>
    public enum States
    {
        Visa = 0,
        Ongeldig,
        vPassed,
        vnotPassed,
        vnotSigned
    }

    /// <summary>
    /// Created for each page instance from App.Page cast to MemberPage, so it refers to whatever
    /// App.Page holds at that moment. The explicit cast throws if App.Page is another page type.
    /// </summary>
    private readonly MemberPageRef _memberpage = new((MemberPage)App.Page);
    /// <summary>
    /// Every handler reads and writes MemberData through this one reference obtained from
    /// GetInstance.
    /// </summary>
    private readonly PageViewModel _PageViewModel = PageViewModel.GetInstance();

    /// <summary>
    /// Family_Pressed passes this as its second gender argument. It is public, so it can be set
    /// from outside the page.
    /// </summary>
    public string? _selectedMemberGender;

    public int Membercount;
    public int _MembershipNumber = 0;
    public string? member;
    /// <summary>
    /// Holds a States value as an int for MemberCard_Clicked to switch on. Its starting value 0
    /// equals States.Visa.
    /// </summary>
    public int state = 0;

    public string? userinput;

    /// <summary>
    /// Needs an ActivityFilter selected in ActivitiesLayout. Without one it shows an information
    /// alert and stops. Otherwise it mails files for the names on the form, using the activity's
    /// Extension.
    /// </summary>
    async void TapGestureRecognizer_Tapped(System.Object sender, Microsoft.Maui.Controls.TappedEventArgs e)
    {
        ActivityFilter? activity = ActivitiesLayout.SelectedItem as ActivityFilter;

        if (activity == null)
        {
            await Shell.Current.DisplayAlertAsync("Information", "Je hebt geen activiteit geselecteerd!", "Ok");

            return;
        }
        else
        {
            await ApplicationServices.Email.FilesSend(_memberpage.FirstName.Text, _memberpage.LastName.Text, activity.Extension);
        }
    }

    /// <summary>
    /// Runs the same selection check as the mail tap, but the alert is not awaited, so the method
    /// returns before the alert is closed.
    /// </summary>
    void ViewFile_Tapped(object sender, TappedEventArgs e)
    {
        ActivityFilter? activity = ActivitiesLayout.SelectedItem as ActivityFilter;

        if (activity == null)
        {
            Shell.Current.DisplayAlertAsync("Information", "Je hebt geen activiteit geselecteerd!", "Ok");

            return;
        }
    }

    /// <summary>
    /// Adds the six labels in Category enum order, so each picker index equals its enum value. The
    /// constructor calls it once, and each further call would add the labels again.
    /// </summary>
    public void SetCategory()
    {
        _memberpage._category.Items.Add("Pupil");
        _memberpage._category.Items.Add("Trainee");
        _memberpage._category.Items.Add("Junior");
        _memberpage._category.Items.Add("Lid");
        _memberpage._category.Items.Add("Comm.Lid");
        _memberpage._category.Items.Add("Andere");
    }

    /// <summary>
    /// Writes the label for a Category value into the Category field and returns the input
    /// unchanged. A value outside 0 to 5 matches no case and leaves the text as it was. Example: 3
    /// sets "Lid" and returns 3.
    /// </summary>
    public int Category_Change(int _category)
    {
        switch (_category)
        {
            case (int)MemberPage.Category.PUPIL:
                {
                    _memberpage.Category.Text = "Pupil";

                    break;
                }

            case (int)MemberPage.Category.TRAINEE:
                {
                    _memberpage.Category.Text = "Trainee";

                    break;
                }

            case (int)MemberPage.Category.JUNIOR:
                {
                    _memberpage.Category.Text = "Junior";

                    break;
                }

            case (int)MemberPage.Category.MEMBER:
                {
                    _memberpage.Category.Text = "Lid";

                    break;
                }

            case (int)MemberPage.Category.COMM_MEMBER:
                {
                    _memberpage.Category.Text = "Comm.Lid";

                    break;
                }

            case (int)MemberPage.Category.OTHER:
                {
                    _memberpage.Category.Text = "Andere";

                    break;
                }
        }

        return _category;
    }

    async void ClubList_Clicked(object sender, EventArgs e)
    {
        // The awaited result is false when the user picks "Nee", which ends the handler.
        if (await DisplayAlertAsync("Warning", "Weet je zeker dat je dit document wilt maken?", "Ja", "Nee") == false)
        {
            return;
        }
    }

    async void State_Membership(object sender, EventArgs e)
    {
    }

    /// <summary>
    /// After confirmation it calls State_Membership and then switches on state. Ongeldig shows a
    /// failure naming member and stops. vPassed and vnotPassed show the same age warning and
    /// continue. Visa and vnotSigned pass without a message.
    /// </summary>
    async void MemberCard_Clicked(object sender, EventArgs e)
    {
        if (await DisplayAlertAsync("Warning", "Weet je zeker dat je dit document wilt maken?", "Ja", "Nee") == false)
        {
            return;
        }

        // State_Membership is async void and cannot be awaited, so the switch reads state as it is
        // when the call returns.
        State_Membership(null, null);

        switch (state)
        {
            case (int)States.Visa:
                break;

            case (int)States.Ongeldig:
                {
                    _ = await DisplayAlertAsync("Failure", "Papierwerk Lid: " + member + " is niet orde.\nMembre Kaart is nog niet gemaakt", "Ok");

                    return;
                }

            case (int)States.vPassed:
                {
                    _ = await DisplayAlertAsync("Warning", "Let erop dat deze persoon te oud is voor de W.E.delegation.\n men mag de versie van oudere aanvraag gebruiken\n of een de declaratie aanvragen bij Anna Peeters.", "Ok");

                    break;
                }

            case (int)States.vnotPassed:
                {
                    _ = await DisplayAlertAsync("Warning", "Let erop dat deze persoon te oud is voor de W.E.delegation.\n men mag de versie van oudere aanvraag gebruiken\n of een de declaratie aanvragen bij Anna Peeters.", "Ok");

                    break;
                }

            case (int)States.vnotSigned:
                break;
        }
    }

    public void OngoingMemberBond_Pressed()
    {
    }
}
