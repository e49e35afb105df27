using ClosedXML.Excel;
using PrinoVex.Database.Models;
using PrinoVex.ViewModels;
using UglyToad.PdfPig;

namespace PrinoVex.Tests;

/// <summary>
/// Member administration on the member page (issue 18), opened by a secretary through LoginPage's
/// member button, driven through the page's buttons and menus; the files it writes are read back
/// (these run with StartTests).
/// </summary>
[Collection(nameof(StartTests))]
public sealed class MemberPageTests : StartedProgramTest
{
    private static async Task<ShooterDataModel> Member(int number, string name, Action<ShooterDataModel>? with = null)
    {
        var member = new ShooterDataModel { Lid_NR = number, Naam = name, Voornamen = "Jan", RowGuid = Guid.NewGuid() };
        with?.Invoke(member);
        return (await App.Engine.Database.SaveMember(member, false))!;
    }

    /// <summary>The secretary (4900) and two members; the page opens on the secretary, the first member.</summary>
    private async Task<(Views.MemberPage page, MemberPageViewModel vm)> OpenAsSecretary(Action<ShooterDataModel>? secretary = null, Action<ShooterDataModel>? aalbers = null, Action<ShooterDataModel>? bakker = null)
    {
        await Member(4900, "Secretaris", m => { m.Secretary = true; secretary?.Invoke(m); });
        await Member(4901, "Aalbers", aalbers);
        await Member(4902, "Bakker", bakker);
        var page = Assert.IsType<Views.MemberPage>(await LoginThrough("ImageButtonMemberPage", 4900));
        var vm = (MemberPageViewModel)page.BindingContext;
        await Until(() => _host.Invoke(() => vm.MemberData.Lid_nr == 4900 && vm.SearchTypes_Gender.Count == 2));
        return (page, vm);
    }

    private T Find<T>(Element parent, Func<T, bool> match) where T : Element =>
        _host.Invoke(() => ((IVisualTreeElement)parent).GetVisualTreeDescendants().OfType<T>().First(match));

    /// <summary>Clicks the button of that text; on the member page, among its buttons (the open popups are left out).</summary>
    private void Click(Element parent, string text)
    {
        Button button = Find<Button>(parent is Views.MemberPage page ? page.FindByName<ScrollView>("ScrollViewMemberPage") : parent, b => b.Text == text);
        _host.Invoke(() => { button.SendClicked(); return true; });
    }

    private void Menu(Page page, string name) =>
        _host.Invoke(() => { ((IMenuItemController)page.FindByName<MenuFlyoutItem>(name)).Activate(); return true; });

    private async Task Show(MemberPageViewModel vm, int number)
    {
        for (int i = 0; i < 5 && _host.Invoke(() => vm.MemberData.Lid_nr) != number; i++)
            await _host.Invoke(() => vm.NextRecord());
        Assert.Equal(number, _host.Invoke(() => vm.MemberData.Lid_nr));
    }

    private static async Task<XLWorkbook> Workbook(string prefix)
    {
        // Each member the report reads waits up to five seconds for its wallet.
        for (int i = 0; ; i++)
        {
            try { return new XLWorkbook(HostTests.Report(prefix, ".xlsx")); }
            catch (Exception e) when (e is IOException or FileFormatException && i < 400) { await Task.Delay(100); }
        }
    }

    /// <summary>The data rows of the sheet: the key column's text and the value column's.</summary>
    private static Dictionary<string, string> Rows(IXLWorksheet sheet, string key, string column) =>
        sheet.RowsUsed().Skip(1).ToDictionary(r => r.Cell(key).GetString(), r => r.Cell(column).GetString());

    /// <summary>Shows the member, ticks or chooses on the page, and saves with the page's button.</summary>
    private async Task Edit(Views.MemberPage page, MemberPageViewModel vm, int number, Action edit)
    {
        await Show(vm, number);
        _host.Invoke(() => { edit(); return true; });
        Click(page, "Opslaan");
        await Until(() => _host.Invoke(() => !vm.DataChanged));
    }

    /// <summary>
    /// Point 1: the page opens with its lists and the first member; the header's search finds by
    /// name and by member number, and letters typed as a member number search nothing.
    /// </summary>
    [Fact]
    public async Task Opens_WithListsAndMember_SearchesByNameAndNumber()
    {
        await App.Engine.Database.SaveMemberCategories(new MemberCategories { Name = "Senior", RowGuid = Guid.NewGuid() });
        var (page, vm) = await OpenAsSecretary();
        Assert.Equal(14, _host.Invoke(() => vm.SearchTypes_Member_Category.Count));
        Assert.Contains("Senior", _host.Invoke(() => vm.SearchTypes_S_Lid.Select(s => s.Name).ToList()));

        var header = page.FindByName<ControlsMobile.HeaderBarMemberPageControl>("headerBar");
        var searchType = header.FindByName<Syncfusion.Maui.Inputs.SfComboBox>("ComboBoxSearchType");
        var search = header.FindByName<Entry>("searchEntry");
        _host.Invoke(() => search.Text = "Bakk");
        await Until(() => _host.Invoke(() => vm.MemberData.Naam) == "Bakker");

        _host.Invoke(() => searchType.SelectedIndex = 1);
        _host.Invoke(() => search.Text = "4901");
        await Until(() => _host.Invoke(() => vm.MemberData.Naam) == "Aalbers");
        _host.Invoke(() => search.Text = "49x");
        await Task.Delay(300);
        Assert.Equal("Aalbers", _host.Invoke(() => vm.MemberData.Naam));
    }

    /// <summary>
    /// Issue 59, find 51: the header's search button brings the search strip into view, and its
    /// close button puts it back out of view.
    /// </summary>
    [Fact]
    public async Task HeaderSearch_ShowsTheStrip_CloseHidesIt()
    {
        var (page, _) = await OpenAsSecretary();
        var header = page.FindByName<ControlsMobile.HeaderBarMemberPageControl>("headerBar");
        var strip = header.FindByName<Grid>("searchMenu");
        double Tap(string button) => _host.Invoke(() => { header.FindByName<Button>(button).SendClicked(); return strip.TranslationY; });
        Assert.Equal(0d, Tap("imageButtonSearch"));
        Assert.Equal(-200d, Tap("imageButtonCloseSearch"));
    }

    /// <summary>
    /// Issue 26, point 1: the gender and member type boxes show the member shown (nothing for a
    /// value not in their list, which a save keeps), and what is chosen in them is stored.
    /// Issue 34, point 3: they still show it after the menu's deleted members reload the lists.
    /// </summary>
    [Fact]
    public async Task GenderAndTypeBoxes_FollowTheMember_ChoiceIsStored()
    {
        foreach (string name in new[] { "hoofdlid", "gastlid" })
            await App.Engine.Database.SaveMemberCategories(new MemberCategories { Name = name, RowGuid = Guid.NewGuid() });
        var (page, vm) = await OpenAsSecretary(m => m.S_Lid = "erelid", m => { m.Geslacht = "V"; m.S_Lid = "gastlid"; }, m => m.S_Lid = "hoofdlid");
        var gender = page.FindByName<Syncfusion.Maui.Inputs.SfComboBox>("ComboBoxSearchType_Gender");
        var type = page.FindByName<Syncfusion.Maui.Inputs.SfComboBox>("ComboBoxSearchType_S_Lid");
        (string?, string?) Shown() => _host.Invoke(() => ((gender.SelectedItem as Models.SearchType)?.Name, (type.SelectedItem as Models.SearchType)?.Name));
        Assert.Equal((null, null), Shown());

        await Edit(page, vm, 4900, () => page.FindByName<CheckBox>("CheckboxRegisterForSYTAREX").IsChecked = true);
        await Show(vm, 4901);
        Assert.Equal(("V", "gastlid"), Shown());
        await Show(vm, 4902);
        Assert.Equal((null, "hoofdlid"), Shown());
        await Edit(page, vm, 4902, () => { gender.SelectedIndex = 1; type.SelectedIndex = 1; });

        ShooterDataModel secretary = await App.Engine.Database.GetMemberDataByMemberID(4900), bakker = await App.Engine.Database.GetMemberDataByMemberID(4902);
        Assert.Equal(("erelid", true), (secretary.S_Lid, secretary.Registered_For_SYTAREX));
        Assert.Equal(("V", "gastlid"), (bakker.Geslacht, bakker.S_Lid));

        Menu(page, "MenuFlyoutItemShowDeletedMembers");
        await Until(() => _host.Invoke(() => vm.MemberData.Lid_nr) == 4900);
        await Edit(page, vm, 4900, () => { gender.SelectedIndex = 0; type.SelectedIndex = 0; });
        Menu(page, "MenuFlyoutItemShowDeletedMembers");
        await Until(() => Shown() == ("M", "hoofdlid"));
    }

    /// <summary>
    /// Point 3: the attendance button shows the member and today's attendance in the popup; for a
    /// new member not yet saved the popup shows an empty member.
    /// </summary>
    [Fact]
    public async Task Attendance_ShowsMemberAndTodaysAttendance()
    {
        var (page, vm) = await OpenAsSecretary(bakker: m => m.S_Lid = "hoofdlid");
        ShooterDataModel bakker = await App.Engine.Database.GetMemberDataByMemberID(4902);
        Attendance attendance = (await App.Engine.Database.SaveAttendance(new Attendance { MemberRowGuid = bakker.RowGuid, EntryDate = DateTime.Now, RowGuid = Guid.NewGuid(), Discipline = "Pistool" }))!;
        await Show(vm, 4902);
        Click(page, "Aanwezigheid");
        var popup = page.FindByName<Syncfusion.Maui.Popup.SfPopup>("PopupAttendance");
        await Until(() => _host.Invoke(() => popup.IsOpen && vm.PopupMemberData.Naam == "Bakker"));
        Assert.Equal((650d, 250d), _host.Invoke(() => (popup.WidthRequest, popup.HeightRequest)));
        var overview = _host.Invoke(() => ((Layout)popup.Content).OfType<Controls.MemberOverviewControl>().Single());
        Assert.Equal(attendance.RowGuid, _host.Invoke(() => overview.Attendance!.RowGuid));
        // The status shows today's discipline with the membership type.
        Assert.Equal("Pistool(hoofdlid)", _host.Invoke(() => overview.Status));

        Click(page, "Nieuw lid");
        await Until(() => _host.Invoke(() => vm.MemberData.Naam) != "Bakker");
        Click(page, "Aanwezigheid");
        await Until(() => _host.Invoke(() => string.IsNullOrEmpty(vm.PopupMemberData.Naam)));
    }

    /// <summary>
    /// Point 5: the SYTAREX participants are the members whose SYTAREX box is ticked on the page;
    /// the column export writes the chosen columns to a file of its own.
    /// </summary>
    [Fact]
    public async Task SytarexParticipantsAndColumnExport_WriteTheirOwnFiles()
    {
        var (page, vm) = await OpenAsSecretary();
        await Edit(page, vm, 4901, () => page.FindByName<CheckBox>("CheckboxRegisterForSYTAREX").IsChecked = true);

        Menu(page, "SytarexReportWin");
        using (XLWorkbook sytarex = await Workbook("SytarexReport_"))
            Assert.Equal(new Dictionary<string, string> { ["Secretaris"] = "Nee", ["Aalbers"] = "Ja", ["Bakker"] = "Nee" }, Rows(sytarex.Worksheet(1), "B", "F"));

        Menu(page, "DynamicReport");
        var popup = page.FindByName<Syncfusion.Maui.Popup.SfPopup>("PopupXlsAttributesSelection");
        var list = Find<Syncfusion.Maui.ListView.SfListView>(popup, _ => true);
        foreach (string field in new[] { "Naam", "Lid_nr" })
            _host.Invoke(() => list.SelectedItem = vm.XlsSelectedAttributes.First(a => a.FieldName == field));
        Click(popup, "Exporteren");
        using (XLWorkbook export = await Workbook("MemberExport_"))
            Assert.Equal(new Dictionary<string, string> { ["4900"] = "Secretaris", ["4901"] = "Aalbers", ["4902"] = "Bakker" }, Rows(export.Worksheet(1), "A", "B"));
        using (XLWorkbook sytarex = await Workbook("SytarexReport_"))
            Assert.Equal("Deelnemer SYTAREX/Wedstrijd", sytarex.Worksheet(1).Cell("F1").GetString());
    }

    /// <summary>
    /// Point 6: the attendance per member category lists the members of the category chosen in
    /// its popup (as the page's category box stored it) with their attendances this year.
    /// </summary>
    [Fact]
    public async Task AttendancePerCategory_ListsTheChosenCategorysMembers()
    {
        foreach (string name in new[] { "Senior", "Junior" })
            await App.Engine.Database.SaveMemberCategories(new MemberCategories { Name = name, RowGuid = Guid.NewGuid() });
        var (page, vm) = await OpenAsSecretary();
        var category = page.FindByName<Syncfusion.Maui.Inputs.SfComboBox>("ComboBoxSearchType_S_Lid");
        await Edit(page, vm, 4901, () => category.SelectedIndex = 0);
        await Edit(page, vm, 4902, () => category.SelectedIndex = 1);
        ShooterDataModel aalbers = await App.Engine.Database.GetMemberDataByMemberID(4901);
        for (int i = 0; i < 2; i++)
            await App.Engine.Database.SaveAttendanceHistory(new AttendanceHistory { MemberRowGuid = aalbers.RowGuid, EntryDate = DateTime.Now, RowGuid = Guid.NewGuid() }, false);

        Menu(page, "AttendanceReport");
        await Until(() => _host.Invoke(() => ((IVisualTreeElement)page).GetVisualTreeDescendants().OfType<Popups.GetMemberCategory>().Any()));
        var popup = Find<Popups.GetMemberCategory>(page, _ => true);
        var choice = Find<Syncfusion.Maui.Inputs.SfComboBox>(popup, _ => true);
        _host.Invoke(() => choice.SelectedIndex = 0);

        using XLWorkbook overview = await Workbook("AttendanceOverview_");
        Assert.Equal(new Dictionary<string, string> { ["4901"] = "2" }, Rows(overview.Worksheet(1), "A", "E"));
        Assert.False(_host.Invoke(() => popup.IsOpen));
        Assert.Equal(_host.Invoke(() => ((MemberCategories)choice.SelectedItem!).RowGuid), popup.MemberCategoriesRowGuid);
    }

    /// <summary>
    /// Point 7: the card-authorisation export lists the members whose box is ticked, and returns
    /// to the member page.
    /// </summary>
    [Fact]
    public async Task CardAuthorisation_WritesTheAuthorisedMembers()
    {
        var (page, vm) = await OpenAsSecretary();
        await Edit(page, vm, 4902, () => page.FindByName<CheckBox>("CheckboxCardAuthorization").IsChecked = true);

        Click(page, "Pasautorisatie");
        await Until(() => _host.Invoke(() => App.Page.Navigation.NavigationStack.Last()) is Views.ExportToXlsPage);
        var export = (Views.ExportToXlsPage)_host.Invoke(() => App.Page.Navigation.NavigationStack.Last());
        _host.Invoke(() => export.FindByName<Syncfusion.Maui.Inputs.SfComboBox>("ComboBoxSearchType").SelectedIndex = 0);

        await Until(() => _host.Invoke(() => App.Page.Navigation.NavigationStack.Last()) == page);
        using XLWorkbook workbook = new(Path.Combine(Core.Engine.GetXlsPath, "pasauthorisatie.xlsx"));
        Assert.Equal(["Bakker"], workbook.Worksheet(1).RowsUsed().Skip(1).Select(r => r.Cell("D").GetString()));
    }

    /// <summary>
    /// Point 8: the candidate card holds the member's data in a file of its own (not the guest
    /// card's); the trainee card of a member without a photo is made without one.
    /// </summary>
    [Fact]
    public async Task Cards_CandidateInItsOwnFile_TraineeWithoutPhoto()
    {
        var (page, vm) = await OpenAsSecretary();
        await Show(vm, 4901);

        foreach (var (button, file, field) in new[] { ("Kandidaatkaart", "voorhang_aspirant_lid_Aalbers.pdf", "Membership_number"), ("Aspirantkaart", "BrivevioAspirantLidmaatschap_Aalbers.pdf", "lidmaatschap_nummer") })
        {
            Click(page, button);
            await Until(() => _host.Invoke(() => App.Page.Navigation.NavigationStack.Last()) is Views.PdfViewerPage);
            using (PdfDocument document = PdfDocument.Open(Path.Combine(Core.Engine.GetPdfPath, file)))
            {
                Assert.True(document.TryGetForm(out UglyToad.PdfPig.AcroForms.AcroForm? form));
                Assert.Equal("4901", form.Fields.OfType<UglyToad.PdfPig.AcroForms.Fields.AcroTextField>().Single(f => f.Information.PartialName == field).Value);
            }
            await _host.Invoke(() => App.Page.Navigation.PopAsync());
        }
        Assert.False(File.Exists(Path.Combine(Core.Engine.GetPdfPath, "BrivevioGastLidmaatschap_Aalbers.pdf")));
    }

    /// <summary>
    /// Clicks the member report button and waits for the viewer (each member the report reads
    /// waits up to five seconds for its wallet); the report lists the names. The platform lays the
    /// viewer out, which loads the document.
    /// </summary>
    private async Task<(Views.PdfViewerPage, Syncfusion.Maui.PdfViewer.SfPdfViewer)> MemberReport(Views.MemberPage page, params string[] names)
    {
        Click(page, "Ledenrapport");
        for (int i = 0; i < 400 && _host.Invoke(() => App.Page.Navigation.NavigationStack.Last()) is not Views.PdfViewerPage; i++)
            await Task.Delay(100);
        var viewerPage = Assert.IsType<Views.PdfViewerPage>(_host.Invoke(() => App.Page.Navigation.NavigationStack.Last()));
        using (PdfDocument report = PdfDocument.Open(HostTests.Report("FeesFinancialReport_", ".pdf")))
        {
            string text = string.Join(" ", report.GetPages().Select(p => p.Text));
            Assert.All(names, name => Assert.Contains(name, text));
        }
        var viewer = viewerPage.FindByName<Syncfusion.Maui.PdfViewer.SfPdfViewer>("PdfViewer");
        _host.Invoke(() => { TreeLayout.AttachTree(viewer); UiTestPlatform.Layout(viewer, 800, 1000); return true; });
        await Until(() => _host.Invoke(() => viewer.PageCount) > 0);
        return (viewerPage, viewer);
    }

    /// <summary>
    /// Issue 26, point 2: after the member report's viewer is closed, the report is made and shown
    /// again, with the member renamed in between.
    /// </summary>
    [Fact]
    public async Task MemberReport_MadeAgainAfterItsViewerClosed()
    {
        var (page, vm) = await OpenAsSecretary();
        var (viewerPage, _) = await MemberReport(page, "Aalbers", "Bakker");
        _host.Invoke(() => { viewerPage.FindByName<Button>("ButtonBack").SendClicked(); return true; });
        await Until(() => _host.Invoke(() => App.Page.Navigation.NavigationStack.Last()) == page);

        Entry surname = Find<Entry>(page, e => e.Placeholder == "Achternaam");
        await Edit(page, vm, 4902, () => surname.Text = "Verbeek");
        await MemberReport(page, "Aalbers", "Verbeek");
    }

    /// <summary>
    /// Point 9: the member report lists the members; the save in the file menu of the viewer's
    /// toolbar prints the document through the viewer's print service and returns to the member page.
    /// Issue 34, point 4: the toolbar's print, tapped twice, makes two jobs (the item is on again
    /// once the first is done).
    /// </summary>
    [Fact]
    public async Task MemberReport_ViewerSavePrintsAndCloses()
    {
        var (page, _) = await OpenAsSecretary();
        var (_, viewer) = await MemberReport(page, "Aalbers", "Bakker");
        int printed = Syncfusion.Maui.PdfViewer.PrintService.Jobs.Count;
        var printBar = Find<Syncfusion.Maui.Toolbar.SfToolbar>(viewer, t => t.Items.OfType<Syncfusion.Maui.Toolbar.SfToolbarItem>().Any(i => i.Name == "Print"));
        View print = _host.Invoke(() => printBar.Items.OfType<Syncfusion.Maui.Toolbar.SfToolbarItem>().Single(i => i.Name == "Print").View!);
        for (int tap = 0; tap < 2; tap++)
        {
            _host.Invoke(() => { UiTestPlatform.Tap((IView)print.Parent, print.Bounds.Center); return true; });
            await Until(() => _host.Invoke(() => print.IsEnabled));
        }
        Assert.Equal(printed + 2, Syncfusion.Maui.PdfViewer.PrintService.Jobs.Count);
        var toolbar = Find<Syncfusion.Maui.Toolbar.SfToolbar>(viewer, t => t.Items.OfType<Syncfusion.Maui.Toolbar.SfToolbarItem>().Any(i => i.Name == "FilePicker"));
        View file = _host.Invoke(() => toolbar.Items.OfType<Syncfusion.Maui.Toolbar.SfToolbarItem>().Single(i => i.Name == "FilePicker").View!);
        // The file item of the toolbar the platform laid out, tapped as a finger does; then its menu's save.
        _host.Invoke(() => { UiTestPlatform.Tap((IView)file.Parent, file.Bounds.Center); return true; });

        static bool Shown(Element? element) => element is not VisualElement view || (view.IsVisible && Shown(view.Parent));
        Label save = Find<Label>(viewer, l => l.Text == "Save" && Shown(l));
        _host.Invoke(() => { UiTestPlatform.TapGestures(save); return true; });
        await Until(() => _host.Invoke(() => App.Page.Navigation.NavigationStack.Last()) == page);
        Assert.Equal(printed + 3, Syncfusion.Maui.PdfViewer.PrintService.Jobs.Count);
    }

    /// <summary>
    /// The annotations button of the member report viewer's toolbar shows the annotations toolbar;
    /// highlight, chosen in its text markup list, shows its hint, and the viewer keeps its own
    /// layout on the page.
    /// </summary>
    [Fact]
    public async Task MemberReport_ViewerAnnotationsToolbarPicksHighlight()
    {
        var (page, _) = await OpenAsSecretary();
        var (_, viewer) = await MemberReport(page, "Aalbers", "Bakker");
        LayoutOptions layout = _host.Invoke(() => viewer.VerticalOptions);
        static bool Shown(Element? element) => element is not VisualElement view || (view.IsVisible && Shown(view.Parent));
        foreach (string name in new[] { "Annotations", "TextMarkup", "Highlight" })
        {
            var toolbar = Find<Syncfusion.Maui.Toolbar.SfToolbar>(viewer, t => t.Items.OfType<Syncfusion.Maui.Toolbar.SfToolbarItem>().Any(i => i.Name == name && Shown(i.View)));
            View item = _host.Invoke(() => toolbar.Items.OfType<Syncfusion.Maui.Toolbar.SfToolbarItem>().Single(i => i.Name == name).View!);
            _host.Invoke(() => { UiTestPlatform.Tap((IView)item.Parent, item.Bounds.Center); TreeLayout.AttachTree(viewer); UiTestPlatform.Layout(viewer, 800, 1000); return true; });
        }

        Assert.Equal(Syncfusion.Maui.PdfViewer.AnnotationMode.Highlight, _host.Invoke(() => viewer.AnnotationMode));
        Assert.Equal(layout, _host.Invoke(() => viewer.VerticalOptions));
    }
}
