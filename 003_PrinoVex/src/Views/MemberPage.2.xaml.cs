/*
 * Static step helpers for the member page. Each takes the page, or a struct holding it, plus three
 * integers passed by reference, does at most one action, and reports back only through those
 * integers. Numbers written into a pick a next step, usually chosen by a null or equality test.
 * Numbers written into b and c are codes, with 0 being the most common. The actions are loading
 * the XAML and binding named elements, subscribing to data events, starting async routines,
 * walking the XLS attribute list, and keeping the gender and member-category combo boxes in step
 * with the member record.
 */
using PrinoVex.Controls;
using PrinoVex.Controls.Input;
using PrinoVex.Core;
using PrinoVex.Core.RfidReaderDevice;
using PrinoVex.Database.Models;
using PrinoVex.Helpers;
using PrinoVex.Models;
using PrinoVex.ViewModels;
using PrinoVex.XlsReports;
using PrinoVex.XlsReports.AttributeValueExtractors;
using PrinoVex.XlsReports.Models;
using System.ComponentModel;
using static PrinoVex.XlsReports.BaseXlsGenerator;

namespace PrinoVex.Views;

public partial class MemberPage : ContentPage
{
    /// <summary>
    /// Starts the XLS attribute walk. It empties the current selection first, so earlier choices do
    /// not carry over. It stores the enumerator for every attribute available on MemberData in e,
    /// where the MoveNext and Dispose helpers below use it, then writes 100 to a.
    /// </summary>
    private static void PinningHelperSTOREASSEMBLY(ref int a, ref int b, ref int c, Exception d, ref List<ReportParameters>.Enumerator e, ref ReportParameters f, MemberPage g)
    {
        g._PageViewModel.XlsSelectedAttributes.Clear();
        // List<T>.Enumerator is a struct, so e keeps its own copy and the later MoveNext calls
        // advance that copy, not this local one.
        List<ReportParameters>.Enumerator enumerator = g.dynamicXlsGenerator.GetAllAvailableAttributes<MemberData>().GetEnumerator();
        e = enumerator;
        a = 100;
    }
    /// <summary>
    /// Only sets b to 0; none of the other arguments are read.
    /// </summary>
    private static void IsDBNullCompute(ref int a, ref int b, ref int c, ref SearchType d, MemberPage e)
    {
        b = 0;
    }
    /// <summary>
    /// Fills the async state struct with a new AsyncVoidMethodBuilder, the page and state -1, then
    /// starts it. Start runs the body on this thread up to its first await that has not yet
    /// completed. As with any async void method, exceptions surface on the synchronization context
    /// and not to this caller.
    /// </summary>
    private static void MVIDConfigTreeParser(ref int a, ref int b, ref int c, ref MemberPage.jo d, MemberPage e)
    {
        d.exp = System.Runtime.CompilerServices.AsyncVoidMethodBuilder.Create();
        d.exq = e;
        d.exo = -1;
        d.exp.Start(ref d);
        b = 0;
    }
    private static void AdjustmentRulegetCer(ref int a, ref int b, ref int c, MemberPage d)
    {
        // Writes 7 to b and leaves a and c untouched.
        b = 7;
    }
    /// <summary>
    /// Same async launch as the others: new builder, page reference, state -1, Start. b is set to 0
    /// once Start returns, which can be before the routine has finished.
    /// </summary>
    private static void getExecutionFromFileTime(ref int a, ref int b, ref int c, ref MemberPage.ja d, MemberPage e)
    {
        d.evf = System.Runtime.CompilerServices.AsyncVoidMethodBuilder.Create();
        d.evg = e;
        d.eve = -1;
        d.evf.Start(ref d);
        b = 0;
    }
    /// <summary>
    /// Picks the next step by whether the view model exists: null gives 0 + 61 = 61, non-null gives
    /// 62.
    /// </summary>
    private static void SequencePointCountISerializationSurrogate(ref int a, ref int b, ref int c, ref SearchType d, MemberPage e)
    {
        int g;
        // The cast to object makes this a plain reference comparison, so no overloaded == operator
        // on the type is involved.
        if ((object)e._PageViewModel == null) g = 0; else
        {
            g = 1;
        }
        int f = g * 1 + 61;
        a = f;
    }
    /// <summary>
    /// Tests whether the S_Lid combo box has a selection: no selected item gives 51, any selected
    /// item gives 52. It reads the combo box without checking it, so a null
    /// ComboBoxSearchType_S_Lid throws here.
    /// </summary>
    private static void ColorMaskgetFallback(ref int a, ref int b, ref int c, ref SearchType d, MemberPage e)
    {
        int g;
        if ((object)((Syncfusion.Maui.Inputs.DropDownControls.DropDownListBase)e.ComboBoxSearchType_S_Lid).SelectedItem == null) g = 0; else
        {
            g = 1;
        }
        int f = g * 1 + 51;
        a = f;
    }
    /// <summary>
    /// The only launcher that stores no page in the struct; it sets just the builder and state -1
    /// before Start.
    /// </summary>
    private static void KeyValuePairsStructPropertyWriter(ref int a, ref int b, ref int c, ref MemberPage.jn d)
    {
        d.exm = System.Runtime.CompilerServices.AsyncVoidMethodBuilder.Create();
        d.exl = -1;
        d.exm.Start(ref d);
        b = 0;
    }
    /// <summary>
    /// Starts the jp async routine with this page as its owner.
    /// </summary>
    private static void UnknownValuegetLanguage(ref int a, ref int b, ref int c, ref MemberPage.jp d, MemberPage e)
    {
        d.exu = System.Runtime.CompilerServices.AsyncVoidMethodBuilder.Create();
        d.exv = e;
        d.ext = -1;
        d.exu.Start(ref d);
        b = 0;
    }
    /// <summary>
    /// Like the jn launcher, this one sets only the builder and the -1 state, with no page
    /// reference.
    /// </summary>
    private static void CMSASSEMBLYDEPLOYMENTFLAGCREATEDESKTOPSHORTCUTSetNativeFunction(ref int a, ref int b, ref int c, ref MemberPage.kc d)
    {
        d.faa = System.Runtime.CompilerServices.AsyncVoidMethodBuilder.Create();
        d.ezz = -1;
        d.faa.Start(ref d);
        b = 0;
    }
    private static void UnknownTokenGetUnderlyingType(ref int a, ref int b, ref int c, ref SearchType d, MemberPage e)
    {
        b = 0;
    }
    /// <summary>
    /// Branches on whether the member record is loaded: null MemberData gives 55, otherwise 56.
    /// _PageViewModel is dereferenced first, so it must already be non-null.
    /// </summary>
    private static void SoapNegativeIntegerCategoryMembershipDataEntry(ref int a, ref int b, ref int c, ref SearchType d, MemberPage e)
    {
        int g;
        if ((object)e._PageViewModel.MemberData == null) g = 0; else
        {
            g = 1;
        }
        int f = g * 1 + 55;
        a = f;
    }
    /// <summary>
    /// Passes the ID of the chosen SearchType to UpdateLid_Cat. d must be non-null, or reading ID
    /// throws.
    /// </summary>
    private static void setCapacityReflectionPermissionFlag(ref int a, ref int b, ref int c, ref SearchType d, MemberPage e)
    {
        e.UpdateLid_Cat(d.ID);
        b = 0;
    }
    /// <summary>
    /// Shows the attribute-selection popup with true as its argument, after the attribute list has
    /// been built, then returns code 0.
    /// </summary>
    private static void TokenDeviceGroupstypeName(ref int a, ref int b, ref int c, Exception d, ref List<ReportParameters>.Enumerator e, ref ReportParameters f, MemberPage g)
    {
        g.PopupXlsAttributesSelection.Show(true);
        b = 0;
    }
    private static void ScrollLockOnBlockSizeValue(ref int a, ref int b, ref int c, ref MemberPage.jc d, MemberPage e)
    {
        d.evo = System.Runtime.CompilerServices.AsyncVoidMethodBuilder.Create();
        d.evp = e;
        d.evn = -1;
        d.evo.Start(ref d);
        b = 0;
    }
    /// <summary>
    /// Routes property-change handling. When the changed property name is "Geslacht" this writes
    /// 1*2 + 13 = 15, and for any other name, including null, 0*2 + 13 = 13. The comparison is
    /// exact and case-sensitive.
    /// </summary>
    private static void DiscretionaryAclAutoInheritedUnsafeToStringArray(ref int a, ref int b, ref int c, ref string d, object e, PropertyChangedEventArgs f, MemberPage g)
    {
        int i = (d == "Geslacht" ? 1 : 0) * 2 + 13;
        a = i;
    }
    /// <summary>
    /// Starts the kj async routine; its state struct holds the page in fbd.
    /// </summary>
    private static void StartNewBgeUn(ref int a, ref int b, ref int c, ref MemberPage.kj d, MemberPage e)
    {
        d.fbc = System.Runtime.CompilerServices.AsyncVoidMethodBuilder.Create();
        d.fbd = e;
        d.fbb = -1;
        d.fbc.Start(ref d);
        b = 0;
    }
    private static void GetSrcItfTypeIDLFLAGFRETVAL(ref int a, ref int b, ref int c, ref SearchType d, MemberPage e)
    {
        b = 0;
    }
    private static void GetPreambleTKINDENUM(ref int a, ref int b, ref int c, ref MemberPage.iw d, ref SearchType e, string f, MemberPage g)
    {
        b = 0;
    }
    /// <summary>
    /// Starts the ke async routine with the page stored in fai.
    /// </summary>
    private static void ArraySingleStringStringComparer(ref int a, ref int b, ref int c, ref MemberPage.ke d, MemberPage e)
    {
        d.fah = System.Runtime.CompilerServices.AsyncVoidMethodBuilder.Create();
        d.fai = e;
        d.fag = -1;
        d.fah.Start(ref d);
        b = 0;
    }
    private static void addDomainUnloadInsert(ref int a, ref int b, ref int c, ref MemberPage.jk d, MemberPage e)
    {
        d.ewz = System.Runtime.CompilerServices.AsyncVoidMethodBuilder.Create();
        d.exa = e;
        d.ewy = -1;
        d.ewz.Start(ref d);
        b = 0;
    }
    private static void IgnoreSymbolStoreSequencePointsTakesSingleByteArgument(ref int a, ref int b, ref int c, ref MemberPage.jf d, MemberPage e)
    {
        d.ewb = System.Runtime.CompilerServices.AsyncVoidMethodBuilder.Create();
        d.ewc = e;
        d.ewa = -1;
        d.ewb.Start(ref d);
        b = 0;
    }
    /// <summary>
    /// Null check on the gender combo box: missing gives 79, present gives 80.
    /// </summary>
    private static void AwaitUnsafeOnCompletedCreatorsSecurityInfo(ref int a, ref int b, ref int c, ref SearchType d, MemberPage e)
    {
        int g;
        if ((object)e.ComboBoxSearchType_Gender == null) g = 0; else
        {
            g = 1;
        }
        int f = g * 1 + 79;
        a = f;
    }
    private static void UnadviseToXml(ref int a, ref int b, ref int c)
    {
        b = 0;
    }
    /// <summary>
    /// Besides the builder, page and -1 state, this launcher copies the string f into the struct's
    /// Title before starting, so the routine sees the value given at call time.
    /// </summary>
    private static void FriendlyNameEnabledForAnyListener(ref int a, ref int b, ref int c, ref MemberPage.kb d, MemberPage e, string f)
    {
        d.ezw = System.Runtime.CompilerServices.AsyncVoidMethodBuilder.Create();
        d.ezx = e;
        d.Title = f;
        d.ezv = -1;
        d.ezw.Start(ref d);
        b = 0;
    }
    /// <summary>
    /// Null test on the view model leading to 77 (null) or 78 (present).
    /// </summary>
    private static void ImplementedClsidSerObjectInfoInit(ref int a, ref int b, ref int c, ref SearchType d, MemberPage e)
    {
        int g;
        if ((object)e._PageViewModel == null) g = 0; else
        {
            g = 1;
        }
        int f = g * 1 + 77;
        a = f;
    }
    /// <summary>
    /// Null test on the S_Lid combo box leading to 49 (null) or 50 (present). The selection test at
    /// 51/52 assumes that this check has passed.
    /// </summary>
    private static void getCalendarContinuationTask(ref int a, ref int b, ref int c, ref SearchType d, MemberPage e)
    {
        int g;
        if ((object)e.ComboBoxSearchType_S_Lid == null) g = 0; else
        {
            g = 1;
        }
        int f = g * 1 + 49;
        a = f;
    }
    /// <summary>
    /// Points the gender selection index at e's position in SearchTypes_Gender. IndexOf uses the
    /// type's equality and returns -1 when e is not in the list, which leaves no valid entry
    /// selected.
    /// </summary>
    private static void getConstructorArgumentsEncodeOID(ref int a, ref int b, ref int c, ref MemberPage.iw d, ref SearchType e, string f, MemberPage g)
    {
        g._PageViewModel.SearchSelectedIndex_Gender = g._PageViewModel.SearchTypes_Gender.IndexOf(e);
        b = 0;
    }
    /// <summary>
    /// View model null gives 47, otherwise 48.
    /// </summary>
    private static void CategoryMembershipDataEntryFieldIdAddChannel(ref int a, ref int b, ref int c, ref SearchType d, MemberPage e)
    {
        int g;
        if ((object)e._PageViewModel == null) g = 0; else
        {
            g = 1;
        }
        int f = g * 1 + 47;
        a = f;
    }
    /// <summary>
    /// Stores the search event arguments in the struct with the page and state -1 before starting,
    /// so the async body works on this search request.
    /// </summary>
    private static void IAssemblyRequestEntryHasSameLocalValues(ref int a, ref int b, ref int c, ref MemberPage.ka d, MemberPage e, SearchTextEventArgs f)
    {
        d.ezs = System.Runtime.CompilerServices.AsyncVoidMethodBuilder.Create();
        d.ezt = e;
        d.search = f;
        d.ezr = -1;
        d.ezs.Start(ref d);
        b = 0;
    }
    /// <summary>
    /// Wires the page to its data and then loads it. MemberData change events go to
    /// MemberData_PropertyChanged, and attendance changes from the engine's message queue go to
    /// MessageQueue_AttendanceDataChanged. Each call adds another subscription, because += does not
    /// remove duplicates. The next step is 0 + 5 = 5 in stand-alone mode and 6 otherwise.
    /// </summary>
    private static void mreadOnlySystemTimeZonesscale(ref int a, ref int b, ref int c, MemberPage d)
    {
        // The handler is attached before LoadData, so changes raised while the data loads already
        // reach the page. This only holds if MemberData is the same object afterwards.
        d._PageViewModel.MemberData.PropertyChanged += new PropertyChangedEventHandler(d.MemberData_PropertyChanged);
        d._PageViewModel.LoadData();
        App.Engine.MessageQueue.AttendanceDataChanged += new MessageQueue.AttendanceDataChangedHandler(d.MessageQueue_AttendanceDataChanged);
        int f;
        if (App.Engine.IsStandAlone) f = 0; else
        {
            f = 1;
        }
        int e = f * 1 + 5;
        a = e;
    }
    private static void bodyWithStateAndIndexDevice(ref int a, ref int b, ref int c, ref SearchType d, MemberPage e)
    {
        b = 0;
    }
    /// <summary>
    /// Starts the kg async routine with the page in far.
    /// </summary>
    private static void AssemblyReferenceDependentAssemblyHashElementsreadLen(ref int a, ref int b, ref int c, ref MemberPage.kg d, MemberPage e)
    {
        d.faq = System.Runtime.CompilerServices.AsyncVoidMethodBuilder.Create();
        d.far = e;
        d.fap = -1;
        d.faq.Start(ref d);
        b = 0;
    }
    private static void TargetMethodsStringToInt(ref int a, ref int b, ref int c, ref MemberPage.js d, MemberPage e)
    {
        d.eyh = System.Runtime.CompilerServices.AsyncVoidMethodBuilder.Create();
        d.eyi = e;
        d.eyg = -1;
        d.eyh.Start(ref d);
        b = 0;
    }
    /// <summary>
    /// Same wiring as the helper above, but it first sets the window title to the stand-alone text.
    /// It then makes the same stand-alone test, giving 5 or 6.
    /// </summary>
    private static void setMaxDegreeOfParallelismInsertRange(ref int a, ref int b, ref int c, MemberPage d)
    {
        d.Title = "BRIVEVIO Leden administratie (StandAlone)";
        d._PageViewModel.MemberData.PropertyChanged += new PropertyChangedEventHandler(d.MemberData_PropertyChanged);
        d._PageViewModel.LoadData();
        App.Engine.MessageQueue.AttendanceDataChanged += new MessageQueue.AttendanceDataChangedHandler(d.MessageQueue_AttendanceDataChanged);
        int f;
        if (App.Engine.IsStandAlone) f = 0; else
        {
            f = 1;
        }
        int e = f * 1 + 5;
        a = e;
    }
    private static void CUSTOMContractFailureKind(ref int a, ref int b, ref int c, ref SearchType d, MemberPage e)
    {
        b = 0;
    }
    /// <summary>
    /// MemberData null gives 69, loaded gives 70.
    /// </summary>
    private static void SetLatencyModeStatusPushr(ref int a, ref int b, ref int c, ref SearchType d, MemberPage e)
    {
        int g;
        if ((object)e._PageViewModel.MemberData == null) g = 0; else
        {
            g = 1;
        }
        int f = g * 1 + 69;
        a = f;
    }
    private static void PolicyStatementrangeManager(ref int a, ref int b, ref int c, ref MemberPage.jj d, MemberPage e)
    {
        d.ewu = System.Runtime.CompilerServices.AsyncVoidMethodBuilder.Create();
        d.ewv = e;
        d.ewt = -1;
        d.ewu.Start(ref d);
        b = 0;
    }
    /// <summary>
    /// Releases the attribute enumerator and writes code 3 to b. This is where the walk started at
    /// 100 ends.
    /// </summary>
    private static void IsGenericMethodDefinitioncFuncs(ref int a, ref int b, ref int c, Exception d, ref List<ReportParameters>.Enumerator e, ref ReportParameters f, MemberPage g)
    {
        e.Dispose();
        b = 3;
    }
    private static void TMemoryFailPoint(ref int a, ref int b, ref int c, ref SearchType d, MemberPage e)
    {
        b = 0;
    }
    private static void ConsoleApplicationCheckedOverloaded(ref int a, ref int b, ref int c, ref MemberPage.jr d, MemberPage e)
    {
        d.eyd = System.Runtime.CompilerServices.AsyncVoidMethodBuilder.Create();
        d.eye = e;
        d.eyc = -1;
        d.eyd.Start(ref d);
        b = 0;
    }
    /// <summary>
    /// Pushes the member's current Geslacht value into the gender controls through UpdateGender.
    /// Both the view model and MemberData must be non-null.
    /// </summary>
    private static void TargetSitegetCurrentValue(ref int a, ref int b, ref int c, ref string d, object e, PropertyChangedEventArgs f, MemberPage g)
    {
        g.UpdateGender(g._PageViewModel.MemberData.Geslacht);
        b = 0;
    }
    private static void MaxManifestError(ref int a, ref int b, ref int c, ref SearchType d, MemberPage e)
    {
        b = 0;
    }
    private static void CachedDatavarkind(ref int a, ref int b, ref int c, ref MemberPage.ix d, MemberPage e)
    {
        d.euv = System.Runtime.CompilerServices.AsyncVoidMethodBuilder.Create();
        d.euw = e;
        d.euu = -1;
        d.euv.Start(ref d);
        b = 0;
    }
    /// <summary>
    /// MemberData null gives 85, otherwise 86.
    /// </summary>
    private static void NaNSymbolCurrencyNativeName(ref int a, ref int b, ref int c, ref SearchType d, MemberPage e)
    {
        int g;
        if ((object)e._PageViewModel.MemberData == null) g = 0; else
        {
            g = 1;
        }
        int f = g * 1 + 85;
        a = f;
    }
    private static void MemoryFailPointCalendarAlgorithmType(ref int a, ref int b, ref int c, ref MemberPage.ju d, MemberPage e)
    {
        d.eyq = System.Runtime.CompilerServices.AsyncVoidMethodBuilder.Create();
        d.eyr = e;
        d.eyp = -1;
        d.eyq.Start(ref d);
        b = 0;
    }
    /// <summary>
    /// Keeps the checkbox event arguments in the struct field e so the async routine can read the
    /// new checked state.
    /// </summary>
    private static void SetMethodSourceRangeCurrentUICulture(ref int a, ref int b, ref int c, ref MemberPage.jw d, MemberPage e, CheckedChangedEventArgs f)
    {
        d.eza = System.Runtime.CompilerServices.AsyncVoidMethodBuilder.Create();
        d.ezb = e;
        d.e = f;
        d.eyz = -1;
        d.eza.Start(ref d);
        b = 0;
    }
    /// <summary>
    /// Advances the attribute enumerator. With another item the next step is 1*-2 + 103 = 101; once
    /// the list is exhausted it is 0*-2 + 103 = 103. An empty attribute list goes straight to 103
    /// on the first call.
    /// </summary>
    private static void setCurrencySymbolIThreadPoolWorkItem(ref int a, ref int b, ref int c, Exception d, ref List<ReportParameters>.Enumerator e, ref ReportParameters f, MemberPage g)
    {
        int i;
        if (e.MoveNext()) i = 1; else
        {
            i = 0;
        }
        int h = i * -2 + 103;
        a = h;
    }
    /// <summary>
    /// Sets the busy-indicator caption that the view model exposes; a null e is passed through
    /// unchanged.
    /// </summary>
    private static void setDisallowCodeDownloadsetActor(ref int a, ref int b, ref int c, MemberPage d, string e)
    {
        d._PageViewModel.BusyIndicatorTitle = e;
        b = 0;
    }
    /// <summary>
    /// The page and the attendance record go into a closure object so both are still reachable when
    /// eul runs. BeginInvokeOnMainThread queues eul on the UI thread, and this method returns
    /// without waiting for it.
    /// </summary>
    private static void getCurrentDomainDESCKINDVARDESC(ref int a, ref int b, ref int c, MemberPage d, Attendance e)
    {
        var closure = new MemberPage.iu();
        closure.euk = d;
        closure.attendance = e;
        MainThread.BeginInvokeOnMainThread(new System.Action(closure.eul));
        b = 0;
    }
    private static void ArgumentImplementIComparableMethodBase(ref int a, ref int b, ref int c, ref MemberPage.ji d, MemberPage e)
    {
        d.ewp = System.Runtime.CompilerServices.AsyncVoidMethodBuilder.Create();
        d.ewq = e;
        d.ewo = -1;
        d.ewp.Start(ref d);
        b = 0;
    }
    private static void ArgRankMultiDimNotSupportedEnumEqualityComparer(ref int a, ref int b, ref int c, ref MemberPage.kh d, MemberPage e)
    {
        d.fau = System.Runtime.CompilerServices.AsyncVoidMethodBuilder.Create();
        d.fav = e;
        d.fat = -1;
        d.fau.Start(ref d);
        b = 0;
    }
    /// <summary>
    /// Starts the jy async routine with the page in ezl.
    /// </summary>
    private static void getUrlListDirectory(ref int a, ref int b, ref int c, ref MemberPage.jy d, MemberPage e)
    {
        d.ezk = System.Runtime.CompilerServices.AsyncVoidMethodBuilder.Create();
        d.ezl = e;
        d.ezj = -1;
        d.ezk.Start(ref d);
        b = 0;
    }
    /// <summary>
    /// Builds the page from its XAML, then stores each named element in its field. The lookups have
    /// to come after LoadFromXaml, because the names exist only once the markup has been parsed.
    /// </summary>
    private static void IsDefaultFTContextICollection(ref int a, ref int b, ref int c, MemberPage d)
    {
        Microsoft.Maui.Controls.Xaml.Extensions.LoadFromXaml(d, typeof(MemberPage));
        d.MenuFlyoutItemShowDeletedMembers = d.FindByName<MenuFlyoutItem>("MenuFlyoutItemShowDeletedMembers");
        d.SytarexReportWin = d.FindByName<MenuFlyoutItem>("SytarexReportWin");
        d.AttendanceReport = d.FindByName<MenuFlyoutItem>("AttendanceReport");
        d.DynamicReport = d.FindByName<MenuFlyoutItem>("DynamicReport");
        d.MenuFlyoutItemSendMembershipfeeEmails = d.FindByName<MenuFlyoutItem>("MenuFlyoutItemSendMembershipfeeEmails");
        d.MenuFlyoutItemAbout = d.FindByName<MenuFlyoutItem>("MenuFlyoutItemAbout");
        d.GridMaster = d.FindByName<Grid>("GridMaster");
        d.ScrollViewMemberPage = d.FindByName<ScrollView>("ScrollViewMemberPage");
        d.headerBar = d.FindByName<PrinoVex.ControlsMobile.HeaderBarMemberPageControl>("headerBar");
        d.ComboBoxSearchType_S_Lid = d.FindByName<Syncfusion.Maui.Inputs.SfComboBox>("ComboBoxSearchType_S_Lid");
        d.ComboBoxSearchType_Member_Category = d.FindByName<Syncfusion.Maui.Inputs.SfComboBox>("ComboBoxSearchType_Member_Category");
        d.EntryMemberID = d.FindByName<Entry>("EntryMemberID");
        d.BirthDate = d.FindByName<Syncfusion.Maui.Inputs.SfMaskedEntry>("BirthDate");
        d.ComboBoxSearchType_Gender = d.FindByName<Syncfusion.Maui.Inputs.SfComboBox>("ComboBoxSearchType_Gender");
        d.ImageFoto = d.FindByName<Syncfusion.Maui.Buttons.SfButton>("ImageFoto");
        d.LabelDeleted = d.FindByName<Label>("LabelDeleted");
        d.busyindicator = d.FindByName<Syncfusion.Maui.Core.SfBusyIndicator>("busyindicator");
        d.CheckboxMembershipPayed = d.FindByName<CheckBox>("CheckboxMembershipPayed");
        d.PaymentDate = d.FindByName<Syncfusion.Maui.Inputs.SfMaskedEntry>("PaymentDate");
        d.EnrollmentDate = d.FindByName<Syncfusion.Maui.Inputs.SfMaskedEntry>("EnrollmentDate");
        d.TraineeMembershipDate = d.FindByName<Syncfusion.Maui.Inputs.SfMaskedEntry>("TraineeMembershipDate");
        d.FullMembershipDate = d.FindByName<Syncfusion.Maui.Inputs.SfMaskedEntry>("FullMembershipDate");
        d.MembershipEndDate = d.FindByName<Syncfusion.Maui.Inputs.SfMaskedEntry>("MembershipEndDate");
        // These two names differ only in letter case. XAML names are case-sensitive, so these are
        // two separate lookups.
        d.checkboxEigenWapen = d.FindByName<CheckBox>("checkboxEigenWapen");
        d.CheckboxEigenWapen = d.FindByName<CheckBox>("CheckboxEigenWapen");
        d.CheckboxNoEmail = d.FindByName<CheckBox>("CheckboxNoEmail");
        d.CheckboxCardAuthorization = d.FindByName<CheckBox>("CheckboxCardAuthorization");
        d.CheckboxRegisterForSYTAREX = d.FindByName<CheckBox>("CheckboxRegisterForSYTAREX");
        d.CheckboxInternetPrivacy = d.FindByName<CheckBox>("CheckboxInternetPrivacy");
        d.CheckboxChairman = d.FindByName<CheckBox>("CheckboxChairman");
        d.CheckboxSecretary = d.FindByName<CheckBox>("CheckboxSecretary");
        d.CheckboxTreasurer = d.FindByName<CheckBox>("CheckboxTreasurer");
        d.CheckboxWeaponsManager = d.FindByName<CheckBox>("CheckboxWeaponsManager");
        d.CheckboxCanteenManager = d.FindByName<CheckBox>("CheckboxCanteenManager");
        d.CheckboxSystemAdministrator = d.FindByName<CheckBox>("CheckboxSystemAdministrator");
        d.CheckboxAmmunitionManager = d.FindByName<CheckBox>("CheckboxAmmunitionManager");
        d.CheckboxGuestMatchShooter = d.FindByName<CheckBox>("CheckboxGuestMatchShooter");
        // The attendance and XLS-attribute popups are bound here; the popup helper at 114 depends
        // on PopupXlsAttributesSelection having been found.
        d.PopupAttendance = d.FindByName<Syncfusion.Maui.Popup.SfPopup>("PopupAttendance");
        d.PopupXlsAttributesSelection = d.FindByName<Syncfusion.Maui.Popup.SfPopup>("PopupXlsAttributesSelection");
        d.AskForPasswordCtrl = d.FindByName<AskForPasswordControl>("AskForPasswordCtrl");
        b = 0;
    }
    private static void UtfStringPaths(ref int a, ref int b, ref int c, ref MemberPage.jb d, MemberPage e)
    {
        d.evj = System.Runtime.CompilerServices.AsyncVoidMethodBuilder.Create();
        d.evk = e;
        d.evi = -1;
        d.evj.Start(ref d);
        b = 0;
    }
    /// <summary>
    /// Writes 4 to b and 105 to c and leaves a as it is. It is the only helper here that sets c.
    /// </summary>
    private static void setCustomErrorsModegetAsI(ref int a, ref int b, ref int c, Exception d, ref List<ReportParameters>.Enumerator e, ref ReportParameters f, MemberPage g)
    {
        b = 4;
        c = 105;
    }
    private static void MacOSXInternalObjectPositionE(ref int a, ref int b, ref int c, ref SearchType d, MemberPage e)
    {
        b = 0;
    }
    /// <summary>
    /// Syncs the category selection with e. The selected index becomes e's position, or -1 if
    /// absent, and the member's Lid_Cat takes the id from d. The cursor then flips: 0 becomes 1,
    /// and any other value, for example 1 or 5, becomes 0, so the position changes on every call.
    /// </summary>
    private static void FindTypesRSAEncryptionPaddingMode(ref int a, ref int b, ref int c, ref MemberPage.it d, ref SearchType e, int f, MemberPage g)
    {
        g._PageViewModel.SearchSelectedIndex_Member_Category = g._PageViewModel.SearchTypes_Member_Category.IndexOf(e);
        g._PageViewModel.MemberData.Lid_Cat = d.id;
        ((Syncfusion.Maui.Core.SfDropdownEntry)g.ComboBoxSearchType_Member_Category).CursorPosition = ((Syncfusion.Maui.Core.SfDropdownEntry)g.ComboBoxSearchType_Member_Category).CursorPosition == 0 ? 1 : 0;
        b = 0;
    }
    /// <summary>
    /// Checks the name of the given SearchType: null gives 87, any name, including an empty one,
    /// gives 88. d must be non-null.
    /// </summary>
    private static void AddNamedPermissionSetVTVECTOR(ref int a, ref int b, ref int c, ref SearchType d, MemberPage e)
    {
        int g;
        if ((object)d.Name == null) g = 0; else
        {
            g = 1;
        }
        int f = g * 1 + 87;
        a = f;
    }
    private static void TYPEFLAGFPROXYgetRootCodeGroup(ref int a, ref int b, ref int c, ref MemberPage.jm d, MemberPage e)
    {
        d.exi = System.Runtime.CompilerServices.AsyncVoidMethodBuilder.Create();
        d.exj = e;
        d.exh = -1;
        d.exi.Start(ref d);
        b = 0;
    }
    /// <summary>
    /// Reads the category combo box selection into d through an as-cast. d becomes null when
    /// nothing is selected or the item is not a SearchType, which gives 67; a usable SearchType
    /// gives 68. Because d is passed by ref, the caller's variable holds the selection.
    /// </summary>
    private static void CurrentEncodingIIDICMS(ref int a, ref int b, ref int c, ref SearchType d, MemberPage e)
    {
        SearchType selected = ((Syncfusion.Maui.Inputs.DropDownControls.DropDownListBase)e.ComboBoxSearchType_Member_Category).SelectedItem as SearchType;
        d = selected;
        int i;
        if (d == null) i = 0; else
        {
            i = 1;
        }
        int g = i * 1 + 67;
        a = g;
    }
    /// <summary>
    /// Same update as the helper at 476 but leaves the selected index alone. Only Lid_Cat is set
    /// from d.id, and the cursor is flipped between 0 and 1 in the same way.
    /// </summary>
    private static void SecurityActionI(ref int a, ref int b, ref int c, ref MemberPage.it d, ref SearchType e, int f, MemberPage g)
    {
        g._PageViewModel.MemberData.Lid_Cat = d.id;
        ((Syncfusion.Maui.Core.SfDropdownEntry)g.ComboBoxSearchType_Member_Category).CursorPosition = ((Syncfusion.Maui.Core.SfDropdownEntry)g.ComboBoxSearchType_Member_Category).CursorPosition == 0 ? 1 : 0;
        b = 0;
    }
    /// <summary>
    /// The static constructor runs once, before the first instance is created or any static member
    /// is used, and calls ReadKeySignalAndWait at that point.
    /// </summary>
    static MemberPage() => ReadKeySignalAndWait();
}
