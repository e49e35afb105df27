/*
 * Static step helpers for the enrollment page, each doing one small piece of a larger flow that is
 * driven by step numbers. Most of them read the page's `_PageViewModel` (ID image and detail
 * lists, image size, guest name), test one condition, and write the next step number into `state`.
 * The arithmetic used for this turns a true/false result into one of two adjacent numbers. Others
 * start async builders with the page attached, bind named XAML elements to page fields, parse
 * `yyMMdd` dates, log camera resolutions, or add a handler to the `MatchShooterAdded` delegate
 * field without a lock. All values pass through `ref` parameters, so a caller sees the changes to
 * `state`, `pc` and the other slots as soon as a helper returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Camera.MAUI;
using Microsoft.Extensions.Logging;
using PrinoVex.Controls;

namespace PrinoVex.Views;

public partial class EnrollMatchShooterPage : ContentPage
{
    /// <summary>
    /// Parses a six-digit `yyMMdd` scan value into `providedDate`, stores its full year, and picks
    /// step 98 or 99 depending on whether that year is later than the current year.
    /// </summary>
    private static bool NoStringInterningDecoder(ref int state, ref int pc, ref int temp, Exception ex, ref string originalString, ref bool isValid, ref bool allowExpunge, ref DateTime providedDate, ref int yearInCenturyFull, ref DateTime now, ref Exception runtimeHash, ref DateTime toDate, EnrollMatchShooterPage local, ref string scanString)
    {
        // `ParseExact` throws `FormatException` unless `scanString` is exactly six digits forming
        // a valid date; with a null provider the current culture's calendar decides which century
        // a two-digit year falls in.
        DateTime parsedDate = DateTime.ParseExact(scanString, "yyMMdd", null);
        providedDate = parsedDate;
        int year = providedDate.Year;
        yearInCenturyFull = year;

        DateTime currentDate = DateTime.Now;
        now = currentDate;
        // For example, if the parsed year is 2061 and it is now 2024, `now.Year <
        // yearInCenturyFull` is true, so (1 - 1) * -1 + 98 gives 98; a parsed year of 1985 gives
        // (0 - 1) * -1 + 98 = 99.
        int prefix = ((now.Year < yearInCenturyFull ? 1 : 0) + -1) * -1 * 1 + 98; // Was 19/20 the century
        state = prefix;

        // The return value is always `false`; callers read the result from `state`.
        return default(bool);
    }    

    /// <summary>
    /// Sets up an async builder that returns `Task`, with this page attached, and hands back its
    /// task; `Start` runs the machine synchronously until it first awaits something still pending.
    /// </summary>
    private static Task KeyboardLayoutIdGetEtwSession(ref int state, ref int pc, ref int local2, ref gj idle, EnrollMatchShooterPage local0)
    {
        idle.dop = AsyncTaskMethodBuilder.Create();
        idle.doq = local0;
        // -1 is the starting state the machine expects before `Start` runs it for the first time.
        idle.doo = -1;
        idle.dop.Start<gj>(ref idle);
        Task hashTaskkk = idle.dop.Task;
        pc = 0;
        return hashTaskkk;
    }

    /// <summary>
    /// Does not branch: it returns `false`, sets `pc` to 0 and leaves `state` unchanged.
    /// </summary>
    private static bool HashCollisionThresholdAsDispatch(ref int state, ref int pc, ref int temp, EnrollMatchShooterPage local)
    {
        bool spanException = false;
        pc = 0;
        return spanException;
    }

    /// <summary>
    /// Works the same way as the other `Task` builders, but also copies `filePath` into the machine
    /// before `Start`, so the path is in place when its first step runs.
    /// </summary>
    private static Task ModifierSymbolY(ref int state, ref int pc, ref int local1, ref gh runtime, EnrollMatchShooterPage local0, string filePath)
    {
        runtime.dny = AsyncTaskMethodBuilder.Create();
        runtime.dnz = local0;
        runtime.filePath = filePath;
        runtime.dnx = -1;
        runtime.dny.Start<gh>(ref runtime);
        Task runtimeTask = runtime.dny.Task;
        pc = 0;
        return runtimeTask;
    }

    /// <summary>
    /// Checks the captured image's width-to-height ratio against a fixed expected value, allowing
    /// ±0.2, and chooses step 30 or 31.
    /// </summary>
    private static bool setOpcodeScrollLockOn(
        ref int state,
        ref int pc,
        ref int local0,
        ref double local1,
        ref int local2,
        ref int local3,
        ref int local4,
        EnrollMatchShooterPage local)
    {
        local4 = 0;
        // The type of division here depends on the declared types of `ImageWidth` and
        // `ImageHeight` in the view model.
        double imageAspectRatio = local._PageViewModel.ImageWidth / local._PageViewModel.ImageHeight;
        double expectedRatio = 1.4204545454545454;
        local1 = expectedRatio;
        // The result is inverted: a ratio outside the tolerance gives (1 - 1) * -1 + 30 = 30, and
        // a ratio inside it, for example 1.5 (difference about 0.08), gives 31.
        int temp = ((!(Math.Abs(imageAspectRatio - local1) <= 0.2) ? 1 : 0) + -1) * -1 * 1 + 30; // Check if Image aspect ratio is correct
        state = temp;
        return default(bool);
    }

    private static bool ComparerGetHashFromAssemblyFile(ref int state, ref int pc, ref int local, EnrollMatchShooterPage local0)
    {
        bool managedAbstractFlag = false;
        pc = 0;
        return managedAbstractFlag;
    }

    private static bool CategoryMembershipDataEntryFieldIdIChannel(
        ref int state,
        ref int pc,
        ref int local,
        ref double local2,
        ref int local3,
        ref int local4,
        ref int local5,
        EnrollMatchShooterPage instance)
    {
        bool signature = false;
        pc = 0;
        return signature;
    }

    private static string BatchLdelemRef(ref int state, ref int pc, ref int local, string origModule, ref int totalBase, EnrollMatchShooterPage activator)
    {
        string copiedModule = string.Empty;
        pc = 0;
        return copiedModule;
    }

    /// <summary>
    /// Adds one to `photoCount` first, then counts the ID images that pass the `fp.djh.dlb`
    /// predicate and stores the count in `local3`.
    /// </summary>
    private static bool QueueLiteral(
        ref int state,
        ref int pc,
        ref int local,
        ref double local2,
        ref int local3,
        ref int start,
        ref int photoCount,
        EnrollMatchShooterPage context)
    {
        photoCount++;
        int countFrontIdImages = context._PageViewModel.ID_ImageDetailsList.Count(fp.djh.dlb);
        local3 = countFrontIdImages;
        // A count of exactly 2 gives step 34; any other count, including 0 or 3, gives 35.
        int temp = ((2 == local3 ? 1 : 0) + -1) * -1 * 1 + 34; // Check if there are exactly 2 matching ID images
        state = temp;
        return default(bool);
    }

    /// <summary>
    /// Same steps as the helper above, but it counts with the `fp.djh.dlc` predicate and uses step
    /// 25 when the count is exactly two and 26 otherwise.
    /// </summary>
    private static bool ReferenceIsRemotelyActivatedClientType(
        ref int state,
        ref int pc,
        ref int local,
        ref double local2,
        ref int local3,
        ref int start,
        ref int photoCount,
        EnrollMatchShooterPage local0)
    {
        photoCount++;
        int countFrontIdImages = local0._PageViewModel.ID_ImageDetailsList.Count(fp.djh.dlc);
        local3 = countFrontIdImages;
        int attributes = ((2 == local3 ? 1 : 0) + -1) * -1 * 1 + 25; // Check if there are exactly 2 matching ID images
        state = attributes;
        return default(bool);
    }

    private static bool GetAssemblyManifestUseLegacyPathHandling(
        ref int state,
        ref int pc,
        ref int temp,
        Exception ex,
        ref string exMsg,
        ref bool errorMessageLocal,
        ref DateTime dateAssigned,
        EnrollMatchShooterPage local,
        string scanString)
    {
        bool viewModelNo = true;
        pc = 0;
        return viewModelNo;
    }

    private static bool GetTypedObjectForIUnknownFlatten(
        ref int state,
        ref int pc,
        ref int local,
        ref double local2,
        ref int local3,
        ref int active,
        ref int photoCount,
        EnrollMatchShooterPage context)
    {
        photoCount++;
        bool resultsViewModel = true;
        pc = 0;
        return resultsViewModel;
    }

    /// <summary>
    /// Uses `Contains`, which matches a whole list element only, exact and case-sensitive; an
    /// element that just contains the phrase does not match.
    /// </summary>
    private static bool EventResetModeNoClipboard(
        ref int state,
        ref int pc,
        ref int local,
        ref double local2,
        ref int local3,
        ref int start,
        ref int photoCount,
        EnrollMatchShooterPage local0)
    {
        int countFrontIdImages = local0._PageViewModel.ID_ImageDetailsList.Contains("identity document") ? 0 : 1;
        // A match gives 0 * 1 + 23 = 23; no match gives 24.
        int classLevelSize = countFrontIdImages * 1 + 23; // Check if ID images exists
        state = classLevelSize;
        return default(bool);
    }

    private static void getSkipSizeLease(ref int state, ref int pc, ref int local, EnrollMatchShooterPage ctor)
    {
        pc = 0;
    }

    /// <summary>
    /// Does not change `photoCount`. A count of 2 for the `fp.djh.dle` predicate leads to step 43,
    /// and any other count to 44.
    /// </summary>
    private static bool grfStateBitsGenerateHash(
        ref int state,
        ref int pc,
        ref int local,
        ref double local2,
        ref int local3,
        ref int start,
        ref int photoCount,
        EnrollMatchShooterPage context)
    {
        int countFrontIdImages = context._PageViewModel.ID_ImageDetailsList.Count(fp.djh.dle);
        local3 = countFrontIdImages;
        int length = ((2 == local3 ? 1 : 0) + -1) * -1 * 1 + 43; // Check if there are exactly 2 matching ID images
        state = length;
        return default(bool);
    }

    /// <summary>
    /// Calls the page's `GetString` on the scan, which fills `exMsg`, and branches on whether it
    /// returned true.
    /// </summary>
    private static bool getHasInfoHexBinary(
        ref int state,
        ref int pc,
        ref int temp,
        Exception ex,
        ref string exMsg,
        ref bool errorMessageLocal,
        ref DateTime dateAssigned,
        EnrollMatchShooterPage ctor,
        string scanString)
    {
        // Because of operator precedence, `? 1 : 0 + 0` reads as `? 1 : (0 + 0)`, so true gives
        // 106 and false gives 105.
        int key = (ctor.GetString(scanString, out exMsg) ? 1 : 0 + 0) * 1 + 105;
        state = key;
        return default(bool);
    }

    /// <summary>
    /// Looks for an exact list element equal to the passport phrase: present gives step 67, absent
    /// gives 68.
    /// </summary>
    private static bool YieldmallSystemTimeZonesRead(
        ref int state,
        ref int pc,
        ref int local2,
        ref double local3,
        ref int local4,
        ref int start,
        ref int photoCount,
        ref int local7,
        EnrollMatchShooterPage instance)
    {
        int countFrontIdImages = instance._PageViewModel.ID_ImageDetailsList.Contains("a close up of a passport") ? 0 : 1;
        int test = countFrontIdImages * 1 + 67; // Check if ID images exists
        state = test;
        return default(bool);
    }

    /// <summary>
    /// Starts a builder that returns `Task&lt;string&gt;`, after copying the page, `idRow2` and
    /// `countryCode` into the machine; the string result arrives through the returned task.
    /// </summary>
    private static Task<string> GetMonthNameReadToEndAsyncd(
        ref int state,
        ref int pc,
        ref int local0,
        ref gd hash,
        EnrollMatchShooterPage local2,
        string idRow2,
        string countryCode)
    {
        hash.dnk = AsyncTaskMethodBuilder<string>.Create();
        hash.dnl = local2;
        hash.idRow2 = idRow2;
        hash.countryCode = countryCode;
        hash.dnj = -1;
        hash.dnk.Start<gd>(ref hash);
        Task<string> hashTask = hash.dnk.Task;
        pc = 0;
        return hashTask;
    }

    private static bool FileSectionFirst(
        ref int state, ref int pc, ref int local, ref double local2, ref int local3, ref int local4, ref int local5, EnrollMatchShooterPage local6)
    {
        int countPassports = local6._PageViewModel.ID_ImageDetailsList.Count(fp.djh.dkh);
        local4 = countPassports;
        // Stores the count in `local4`, not `local3`. Exactly two matches gives step 45, anything
        // else 46.
        int zienStr = ((2 == local4 ? 1 : 0) + -1) * -1 * 1 + 45; // Check if there are exactly 2 matching ID images
        state = zienStr;
        return default(bool);
    }

    private static bool RecursiveSByteTypeInfo(
        ref int state,
        ref int pc,
        ref int local,
        ref double local2,
        ref int local3,
        ref int local4,
        ref int local5,
        EnrollMatchShooterPage context)
    {
        int failedPhotoCount = context._PageViewModel.ID_ImageDetailsList.Count(fp.djh.dki);
        local4 = failedPhotoCount;
        // Exactly two matches for `fp.djh.dki` gives step 62, otherwise 63.
        int zes = ((2 == local4 ? 1 : 0) + -1) * -1 * 1 + 62; // Check if there are exactly 2 matching ID images
        state = zes;
        return default(bool);
    }

    /// <summary>
    /// Fire-and-forget version: it uses an `AsyncVoidMethodBuilder`, so no task is returned and the
    /// caller cannot await the work.
    /// </summary>
    private static void SecurityAssertThreeLetterISOLanguageName(ref int state, ref int pc, ref int temp, ref ga runtimeBase, EnrollMatchShooterPage ctor)
    {
        runtimeBase.dmx = AsyncVoidMethodBuilder.Create();
        runtimeBase.dmy = ctor;
        runtimeBase.dmw = -1;
        runtimeBase.dmx.Start<ga>(ref runtimeBase);
        pc = 0;
    }

    private static bool CCCDECLRemoteOnly(
        ref int state,
        ref int pc,
        ref int local,
        ref double local2,
        ref int local3,
        ref int local4,
        ref int local5,
        EnrollMatchShooterPage local6)
    {
        bool faultedThen = false;
        pc = 0;
        return faultedThen;
    }

    /// <summary>
    /// One attempt at adding `capacityNew` to the `adding.dgl` delegate field without a lock; the
    /// caller repeats it until the swap succeeds.
    /// </summary>
    private static void CurrentValueDefaultString(ref int state, ref int pc, ref int temp, ref MatchShooterAdded runtime, ref MatchShooterAdded local1, ref MatchShooterAdded origSource, EnrollMatchShooterPage adding, MatchShooterAdded capacityNew)
    {
        // Takes a snapshot of the current handler list. The snapshot is what the compare-exchange
        // below checks against.
        MatchShooterAdded value = adding.dgl;
        runtime = value;
        MatchShooterAdded comparisonCheck = runtime;
        local1 = comparisonCheck;
        // `Delegate.Combine` builds a new delegate and leaves the existing one as it was, so other
        // threads still holding the old list are not affected.
        MatchShooterAdded valueToWrite = (MatchShooterAdded)Delegate.Combine((Delegate)local1, (Delegate)capacityNew); // Combine value with previous value
        origSource = valueToWrite;
        // The new value is written only if the field still holds the snapshot; in every case the
        // value the field had before the call is returned.
        value = Interlocked.CompareExchange(ref adding.dgl, origSource, local1);
        runtime = value;
        // If the returned value is the snapshot, the write happened: 0 * -1 * -1 + 2 gives step 2.
        // If another thread changed the field in between, (0 - 1) * -1 * -1 + 2 gives 1, which
        // runs this attempt again.
        int nextState = (((object)runtime == (object)local1 ? 1 : 0) + -1) * -1 * -1 + 2; // Check if proceeding jump is necessary
        state = nextState;
    }

    private static bool NumberFormatObjectCloneHelper(
        ref int state,
        ref int pc,
        ref int local,
        ref double local2,
        ref int local3,
        ref int local4,
        ref int local5,
        EnrollMatchShooterPage instanceOf)
    {
        bool environment = false;
        pc = 0;
        return environment;
    }

    /// <summary>
    /// Another aspect-ratio check, ±0.2 around the fixed ratio. It clears `local5` and keeps the
    /// expected ratio in `local2`.
    /// </summary>
    private static bool AddOnLogMessagegetWrapNonExceptionThrows(
        ref int state,
        ref int pc,
        ref int local,
        ref double local2,
        ref int local3,
        ref int local4,
        ref int local5,
        EnrollMatchShooterPage winrtWeakReferenceSource)
    {
        local5 = 0;
        double imageAspectRatio = winrtWeakReferenceSource._PageViewModel.ImageWidth / winrtWeakReferenceSource._PageViewModel.ImageHeight;
        double expectedRatio = 1.4204545454545454;
        local2 = expectedRatio;
        // A ratio outside the tolerance gives step 39; a ratio inside it gives 40.
        int contentInfosResults = ((!(Math.Abs(imageAspectRatio - local2) <= 0.2) ? 1 : 0 + 0) + -1) * -1 * 1 + 39; // Check if Image aspect ratio is correct
        state = contentInfosResults;
        return default(bool);
    }

    /// <summary>
    /// Starts a builder that returns `Task&lt;bool&gt;` with the page attached; the true/false
    /// result is read from the returned task.
    /// </summary>
    private static Task<bool> TraceOperationCreationPlatform(ref int state, ref int pc, ref int temp, ref fs idle, EnrollMatchShooterPage ctor)
    {
        idle.dlo = AsyncTaskMethodBuilder<bool>.Create();
        idle.dlp = ctor;
        idle.dln = -1;
        idle.dlo.Start<fs>(ref idle);
        Task<bool> contractTask = idle.dlo.Task;
        pc = 0;
        return contractTask;
    }

    /// <summary>
    /// Loads the page's XAML and then stores each named element in the matching page field.
    /// </summary>
    private static void opModulusLocalServer(ref int temp, ref int pc, ref int runtime, EnrollMatchShooterPage global)
    {
        // This has to run first: `FindByName` looks names up in the name scope that loading the
        // XAML creates.
        Microsoft.Maui.Controls.Xaml.Extensions.LoadFromXaml(global, typeof(EnrollMatchShooterPage));
        Grid gridGetGuestDetails = NameScopeExtensions.FindByName<Grid>(global, "GridGetGuestDetails");
        global.GridGetGuestDetails = gridGetGuestDetails;
        CameraView cameraViewCtrl = NameScopeExtensions.FindByName<CameraView>(global, "CameraViewCtrl");
        global.CameraViewCtrl = cameraViewCtrl;
        Image capturedImage = NameScopeExtensions.FindByName<Image>(global, "CapturedImage");
        global.CapturedImage = capturedImage;
        Label labelPassportData = NameScopeExtensions.FindByName<Label>(global, "LabelPassportData");
        global.LabelPassportData = labelPassportData;
        Grid gridIdPhoto = NameScopeExtensions.FindByName<Grid>(global, "GridIdPhoto");
        global.GridIdPhoto = gridIdPhoto;
        Grid gridReadKnsaNumber = NameScopeExtensions.FindByName<Grid>(global, "GridReadKnsaNumber");
        global.GridReadKnsaNumber = gridReadKnsaNumber;
        BarcodeReaderControl barcodeReaderCtrl = NameScopeExtensions.FindByName<BarcodeReaderControl>(global, "BarcodeReaderCtrl");
        global.BarcodeReaderCtrl = barcodeReaderCtrl;
        Entry entryDate = NameScopeExtensions.FindByName<Entry>(global, "EntryDate");
        global.EntryDate = entryDate;
        Entry entryGuestName = NameScopeExtensions.FindByName<Entry>(global, "EntryGuestName");
        global.EntryGuestName = entryGuestName;
        Entry entryCityOfResidence = NameScopeExtensions.FindByName<Entry>(global, "EntryCityOfResidence");
        global.EntryCityOfResidence = entryCityOfResidence;
        Entry entryIdType = NameScopeExtensions.FindByName<Entry>(global, "EntryIdType");
        global.EntryIdType = entryIdType;
        Entry entryIdNumber = NameScopeExtensions.FindByName<Entry>(global, "EntryIdNumber");
        global.EntryIdNumber = entryIdNumber;
        Entry entryKnsaNumber = NameScopeExtensions.FindByName<Entry>(global, "EntryKNSANumber");
        global.EntryKNSANumber = entryKnsaNumber;
        Button buttonRegisterGuest = NameScopeExtensions.FindByName<Button>(global, "ButtonRegisterGuest");
        global.ButtonRegisterGuest = buttonRegisterGuest;
        Button buttonBack = NameScopeExtensions.FindByName<Button>(global, "ButtonBack");
        global.ButtonBack = buttonBack;
        // The alert control comes from `PrinoVex.ControlsMobile`, while the ID card selector comes
        // from `PrinoVex.Controls`; the fully qualified names keep the two namespaces apart.
        PrinoVex.ControlsMobile.AlertMessageControl alertMessageCtrl = NameScopeExtensions.FindByName<global::PrinoVex.ControlsMobile.AlertMessageControl>(global, "AlertMessageCtrl");
        global.AlertMessageCtrl = alertMessageCtrl;
        PrinoVex.Controls.IdCardSelectorControl idCardSelectorCtrl = NameScopeExtensions.FindByName<global::PrinoVex.Controls.IdCardSelectorControl>(global, "IdCardSelectorCtrl");
        global.IdCardSelectorCtrl = idCardSelectorCtrl;
        pc = 0;
    }

    private static bool GetDayOfWeekConsoleSpecialKey(
        ref int state,
        ref int pc,
        ref int local,
        ref double local2,
        ref int local3,
        ref int local4,
        ref int local5,
        EnrollMatchShooterPage local6)
    {
        int countDrivingLicenses = local6._PageViewModel.ID_ImageDetailsList.Count(fp.djh.dla);
        local3 = countDrivingLicenses;
        // Exactly two matches for `fp.djh.dla` gives step 60, otherwise 61.
        int monthDay = ((2 == local3 ? 1 : 0) + -1) * -1 * 1 + 60; // Check if there are exactly 2 matching ID images
        state = monthDay;
        return default(bool);
    }

    private static bool IIDENTITYAUTHORITYDOESDEFINITIONMATCHREFERENCEFLAGSDefineSequencePoints(ref int state, ref int pc, ref int temp, EnrollMatchShooterPage global)
    {
        bool result = false;
        pc = 0;
        return result;
    }

    /// <summary>
    /// Copies the assigned date into `hash`, marks `errorMessageLocal` as true, and moves the flow
    /// on by setting `pc` to 5 and `temp` to 102 instead of writing `state`.
    /// </summary>
    private static bool setTreatControlCAsInputITransportHeaders(
        ref int state,
        ref int pc,
        ref int temp,
        Exception ex,
        ref string exMsg,
        ref bool errorMessageLocal,
        ref bool isSecurePipe,
        ref DateTime dateAssigned,
        ref int year,
        ref DateTime toDate,
        ref Exception runtimeHash,
        ref DateTime hash,
        EnrollMatchShooterPage ctor,
        ref string scanString)
    {
        hash = dateAssigned;

        bool icuBrilliant = true;
        errorMessageLocal = icuBrilliant;
        pc = 5;
        temp = 102;
        return default(bool);
    }

    /// <summary>
    /// Adds one to `alreadyInsideResults`, then uses the `fp.djh.dkl` count held in `local5`.
    /// </summary>
    private static bool StructuralComparerExceptionDispatchInfo(
        ref int state,
        ref int pc,
        ref int local,
        ref double local2,
        ref int local3,
        ref int local4,
        ref int local5,
        ref int alreadyInsideResults,
        EnrollMatchShooterPage local6)
    {
        alreadyInsideResults += 1;

        int countBirthCertificates = local6._PageViewModel.ID_ImageDetailsList.Count(fp.djh.dkl);
        local5 = countBirthCertificates;
        // Exactly two gives step 73, otherwise 74.
        int sensitiveReferences = ((2 == local5 ? 1 : 0) + -1) * -1 * 1 + 73; // Check if there are exactly 2 matching ID images
        state = sensitiveReferences;
        return default(bool);
    }

    /// <summary>
    /// Ignores `idString`, always returns true, and sets the output string to the literal "n.a.".
    /// </summary>
    private static bool OidEra(ref int state, ref int pc, ref int temp, ref string strCall, string idString)
    {
        strCall = "n.a.";
        bool notBoard = true;
        pc = 0;
        return notBoard;
    }

    private static bool pValueIsPersistent(
        ref int state,
        ref int pc,
        ref int temp,
        Exception ex,
        ref string exMsg,
        ref bool errorMessageLocal,
        ref bool isSecurePipe,
        ref DateTime dateAssigned,
        ref int year,
        ref DateTime toDate,
        ref Exception runtimeHash,
        ref DateTime hash,
        EnrollMatchShooterPage ctor,
        ref string scanString)
    {
        // Same `GetString` test as the other scan helper, but on a different base: true gives 95,
        // false gives 94.
        int key = (ctor.GetString(scanString, out exMsg) ? 1 : 0 + 0) * 1 + 94;
        state = key;
        return default(bool);
    }

    /// <summary>
    /// Another `Task&lt;bool&gt;` builder, this one driven by the `fw` machine; its setup is the
    /// same as the `fs` variant.
    /// </summary>
    private static Task<bool> UCOMIEnumConnectionPointsURI(ref int state, ref int pc, ref int temp, ref fw idle, EnrollMatchShooterPage ctor)
    {
        idle.dmc = AsyncTaskMethodBuilder<bool>.Create();
        idle.dmd = ctor;
        idle.dmb = -1;
        idle.dmc.Start<fw>(ref idle);
        Task<bool> signatureTask = idle.dmc.Task;
        pc = 0;
        return signatureTask;
    }

    /// <summary>
    /// Adds one to `local5` and returns true without writing `state`.
    /// </summary>
    private static bool GetPointArrayWaiting(
        ref int state, ref int pc, ref int temp, ref double local2, ref int local3, ref int local4, ref int local5, EnrollMatchShooterPage local6)
    {
        local5++;
        bool sectorIsProvenTo = true;
        pc = 0;
        return sectorIsProvenTo;
    }

    private static bool TreatControlCAsInputUCOMIEnumVARIANT(
        ref int state,
        ref int pc,
        ref int temp,
        ref double local2,
        ref int local3,
        ref int local4,
        ref int local5,
        EnrollMatchShooterPage local6)
    {
        // Adds one to `local5`, then applies the same `fp.djh.dle` test as the earlier helper:
        // exactly two gives 43, otherwise 44.
        local5 += 1;

        int countPassports = local6._PageViewModel.ID_ImageDetailsList.Count(fp.djh.dle);
        local3 = countPassports;
        int length = ((2 == local3 ? 1 : 0) + -1) * -1 * 1 + 43; // Check if there are exactly 2 matching ID images
        state = length;
        return default(bool);
    }

    private static bool UIntTypeInfoStartOfUserTypes(ref int state, ref int pc, ref int local, EnrollMatchShooterPage ctor)
    {
        // A guest name that is null, empty or only whitespace gives 117; any other name gives 118.
        int activeIdName = (string.IsNullOrWhiteSpace(ctor._PageViewModel.GuestName) ? 0 : 1) * 1 + 117;
        state = activeIdName;
        return default(bool);
    }

    /// <summary>
    /// Returns a detail entry counted back from the end of the list, with every space removed.
    /// </summary>
    private static string IApplicationTrustManagerFixupHolder(ref int temp, ref int pc, ref int local, string guestName, ref int ID, EnrollMatchShooterPage ordinal)
    {
        // The index is `Count - ID`: with 4 entries and `ID` 1 the last entry is returned, and
        // with `ID` 4 the first. `ElementAt` throws when `ID` is 0 or larger than `Count`.
        string containsShiftState = ordinal._PageViewModel.ID_DetailsList.ElementAt(ordinal._PageViewModel.ID_DetailsList.Count - ID).Replace(" ", "");
        pc = 0; // Reset pc to 0
        return containsShiftState;
    }

    /// <summary>
    /// Same `Task&lt;bool&gt;` builder setup, using the `fv` machine.
    /// </summary>
    private static Task<bool> GetDaylightChangesTimeout(ref int state, ref int pc, ref int temp, ref fv enrollmentJobj, EnrollMatchShooterPage enrolled)
    {
        enrollmentJobj.dlz = AsyncTaskMethodBuilder<bool>.Create();
        enrollmentJobj.dma = enrolled;
        enrollmentJobj.dly = -1;
        enrollmentJobj.dlz.Start<fv>(ref enrollmentJobj);
        Task<bool> getBytesTask = enrollmentJobj.dlz.Task;
        pc = 0;
        return getBytesTask;
    }

    private static bool IsValueFaultedSendCommand(
        ref int state,
        ref int pc,
        ref int temp,
        ref double local2,
        ref int local3,
        ref int local4,
        ref int local5,
        ref int alreadyInsideResults,
        EnrollMatchShooterPage local6)
    {
        // Adds one to `alreadyInsideResults` before counting; this check needs exactly one match.
        alreadyInsideResults += 1;

        int countDrivingLicenses = local6._PageViewModel.ID_ImageDetailsList.Count(fp.djh.dld);
        local3 = countDrivingLicenses;
        // A count of 1 gives step 69; 0 or 2 gives 70.
        int length = ((1 == local3 ? 1 : 0) + -1) * -1 * 1 + 69; // Check if there is exactly 1 matching ID image
        state = length;
        return default(bool);
    }

    /// <summary>
    /// Leaves every handler parameter unchanged and only sets `pc` to 0.
    /// </summary>
    private static void UnrestrictedIsolatedStorageEnvelopeEnd(ref int state, ref int pc, ref int temp, ref MatchShooterAdded trusted, ref MatchShooterAdded localIndex, ref MatchShooterAdded OpCodesProtectedMemory, EnrollMatchShooterPage local3, MatchShooterAdded enrollmentError)
    {
        pc = 0;
    }

    private static string OverflowExceptionCreationTimeUtc(ref int state, ref int pc, ref int local, EnrollMatchShooterPage ctor, int OpCodesProtectedMemory)
    {
        string copiedClassLoader = string.Empty;
        pc = 0;
        return copiedClassLoader;
    }

    /// <summary>
    /// Replaces `key` with its distance from 5, so a key of 2 becomes 3, and then goes to step 86
    /// whatever the value.
    /// </summary>
    private static string GetClassLayoutEmptyReadOnlyDictionaryInternal(ref int state, ref int pc, ref int temp, string origStatus, ref int key, EnrollMatchShooterPage local2)
    {
        int blockCount = 5 - key;
        key = blockCount;
        state = 86; // Jump to next phase state
        return default(string);
    }

    private static bool grfModeIsClass(
        ref int state,
        ref int pc,
        ref int local,
        ref double local2,
        ref int local3,
        ref int local4,
        ref int local5,
        EnrollMatchShooterPage local6)
    {
        int countSignatures = local6._PageViewModel.ID_ImageDetailsList.Count(fp.djh.dkx);
        local4 = countSignatures;
        // Exactly two `fp.djh.dkx` matches gives step 27, otherwise 28.
        int registration = ((2 == local4 ? 1 : 0) + -1) * -1 * 1 + 27; // Check if there are exactly 2 matching ID images
        state = registration;
        return default(bool);
    }

    private static bool GetStringConstantThreadPoolTaskScheduler(
        ref int state, ref int pc, ref int temp, ref string runtime, string text)
    {
        bool visibility = true;
        pc = 0;
        return visibility;
    }

    /// <summary>
    /// Does nothing but set `pc` to 4; `state` and the handler slots are not touched.
    /// </summary>
    private static void InternalAssemblyBuilderSpinLockFastPathFailed(ref int state, ref int pc, ref int temp, ref MatchShooterAdded runtime, ref MatchShooterAdded local1, ref MatchShooterAdded origSource, EnrollMatchShooterPage adding, MatchShooterAdded capacityNew)
    {
        pc = 4;
    }

    /// <summary>
    /// Runs the same single-match test as the helper above, on steps 69 and 70, but does not add to
    /// `alreadyInsideResults`.
    /// </summary>
    private static bool setAsUnknownSByte(
        ref int state,
        ref int pc,
        ref int local,
        ref double local2,
        ref int local3,
        ref int local4,
        ref int local5,
        ref int alreadyInsideResults,
        EnrollMatchShooterPage local6)
    {
        int countPassports = local6._PageViewModel.ID_ImageDetailsList.Count(fp.djh.dld);
        local3 = countPassports;
        int length = ((1 == local3 ? 1 : 0) + -1) * -1 * 1 + 69; // Check if there is exactly 1 matching ID image
        state = length;
        return default(bool);
    }

    private static bool IsAutoLayoutgetMethodName(ref int state, ref int pc, ref int C, EnrollMatchShooterPage hi)
    {
        bool result = false;
        pc = 0; // Reset pc
        return result;
    }

    private static void getCursorSizeIFieldInfo(
        ref int state, 
        ref int pc, 
        ref int local, 
        ref fz execution, 
        EnrollMatchShooterPage aPointer)
    {
        execution.dmt = AsyncVoidMethodBuilder.Create(); 
        execution.dmu = aPointer;
        execution.dms = -1;
        execution.dmt.Start<fz>(ref execution);
        pc = 0;
    }

    /// <summary>
    /// Passes the scan to `IDCheckHelper.GetCheckDigit`; the returned string replaces `scanString`
    /// and the out flag decides the step.
    /// </summary>
    private static bool FullTrustZoneMyComputerKeyGenerationFlags(
        ref int state,
        ref int pc,
        ref int ostnum,
        Exception ex,
        ref string exMsg,
        ref bool errorMessageLocal,
        ref bool isSecurePipe,
        ref DateTime dateAssigned,
        ref int year,
        ref DateTime toDate,
        ref Exception runtimeHash,
        ref DateTime preHash,
        EnrollMatchShooterPage ctor,
        ref string scanString)
    {
        string vLayoutBase = PrinoVex.Helpers.IDCheckHelper.GetCheckDigit(scanString, out isSecurePipe);
        scanString = vLayoutBase;
        // If the out flag is true the step is 97, if false 96. `scanString` is replaced in both
        // cases.
        int completeCascade = (isSecurePipe ? 1 : 0) * 1 + 96;
        state = completeCascade;
        return default(bool);
    }

    /// <summary>
    /// Error path: writes the exception message to the trace listeners, clears `errorMessageLocal`,
    /// and sets `pc` to 6 and `temp` to 109.
    /// </summary>
    private static bool UnauthorizedAccessRegistryNoWriteTransformNames(
        ref int state,
        ref int pc,
        ref int temp,
        Exception ex,
        ref string exMsg,
        ref bool errorMessageLocal,
        ref DateTime dateAssigned,
        EnrollMatchShooterPage friendlyName,
        string scanString)
    {
        System.Diagnostics.Trace.WriteLine(ex.Message);
        bool debug = false;
        errorMessageLocal = debug;
        pc = 6;
        temp = 109;
        return default(bool);
    }

    /// <summary>
    /// Fire-and-forget builder that also copies the reporting `BarcodeReaderControl` into the
    /// machine before `Start`.
    /// </summary>
    private static void SizeConstActivityFilter(
        ref int state,
        ref int pc,
        ref int ready,
        ref fy execution,
        EnrollMatchShooterPage aPointer,
        BarcodeReaderControl phase)
    {
        execution.dmp = AsyncVoidMethodBuilder.Create();
        execution.dmq = aPointer;
        execution.source = phase;
        execution.dmo = -1;
        execution.dmp.Start<fy>(ref execution);
        pc = 0;
    }

    /// <summary>
    /// Starts a photo capture on the page; nothing is returned here for the caller to wait on.
    /// </summary>
    private static void getMDVTSTREAMEDOBJECT(ref int state, ref int pc, ref int temp, EnrollMatchShooterPage aPointer)
    {
        aPointer.CapturePhoto();
        pc = 0;
    }

    /// <summary>
    /// Parses `exMsg`, the string that `GetString` produced earlier, as `yyMMdd`. If it does not
    /// match, `FormatException` is thrown before `pc` and `temp` are set to 6 and 108.
    /// </summary>
    private static bool KeyDataStandardTaskContinuation(
        ref int state,
        ref int pc,
        ref int temp,
        Exception ex,
        ref string exMsg,
        ref bool errorMessageLocal,
        ref DateTime dateAssigned,
        EnrollMatchShooterPage friendlyName,
        string scanString)
    {
        dateAssigned = DateTime.ParseExact(exMsg, "yyMMdd", null);
        pc = 6;
        temp = 108;
        return default(bool);
    }

    /// <summary>
    /// Adds one to `alreadyInsideResults` and returns true without choosing a step.
    /// </summary>
    private static bool GetSizeChannelServices(
        ref int state,
        ref int pc,
        ref int local,
        ref double local2,
        ref int local3,
        ref int local4,
        ref int local5,
        ref int alreadyInsideResults,
        EnrollMatchShooterPage local6)
    {
        alreadyInsideResults += 1;

        bool save = true;
        pc = 0;
        return save;
    }

    private static bool CMSHASHTRANSFORMNativeRVA(
        ref int state,
        ref int pc,
        ref int local,
        ref double local2,
        ref int local3,
        ref int local4,
        ref int local5,
        EnrollMatchShooterPage local6)
    {
        // Same test as the `fp.djh.dlc` helper higher up (25 when exactly two, 26 otherwise), but
        // `photoCount` is not incremented.
        int countFrontIdImages = local6._PageViewModel.ID_ImageDetailsList.Count(fp.djh.dlc);
        local3 = countFrontIdImages;
        int global = ((2 == local3 ? 1 : 0) + -1) * -1 * 1 + 25; // Check if there are exactly 2 matching ID images
        state = global;
        return default(bool);
    }

    private static string MoveBufferAreaNullableMarshaler(
        ref int state, ref int pc, ref int offsetOld, string giaBaseName, ref int pos, EnrollMatchShooterPage local4)
    {
        // A non-empty detail list gives 88; an empty one gives 87.
        int numRead = (local4._PageViewModel.ID_DetailsList.Count > 0 ? 1 : 0 + 0) * 1 + 87; // Was the ID number loaded
        state = numRead;
        return default(string);
    }

    private static bool setIsSecuredgetOrdinalIgnoreCase(
        ref int state,
        ref int pc,
        ref int local,
        ref double local2,
        ref int local3,
        ref int local4,
        ref int local5,
        ref int alreadyInsideResults,
        EnrollMatchShooterPage local6)
    {
        int countPassports = local6._PageViewModel.ID_ImageDetailsList.Count(fp.djh.dky);
        local4 = countPassports;
        // Exactly one `fp.djh.dky` match gives step 71; any other count gives 72.
        int happyState = ((1 == local4 ? 1 : 0) + -1) * -1 * 1 + 71; // Check if there is exactly 1 matching ID image
        state = happyState;
        return default(bool);
    }

    /// <summary>
    /// Fire-and-forget start of the `fo` machine with the page attached.
    /// </summary>
    private static void RaiseDeserializationEventQueuedByRuntime(ref int state, ref int pc, ref int temp, ref fo actionRead, EnrollMatchShooterPage ctx)
    {
        actionRead.djc = AsyncVoidMethodBuilder.Create();
        actionRead.djd = ctx;
        actionRead.djb = -1;
        actionRead.djc.Start<fo>(ref actionRead);
        pc = 0;
    }

    /// <summary>
    /// Ignores its inputs and always goes to step 85.
    /// </summary>
    private static string LookupCustomAttributeEncodedArgument(ref int state, ref int pc, ref int binder, string finOrigtext, ref int localSpot, EnrollMatchShooterPage end)
    {
        state = 85;
        return default(string);
    }

    /// <summary>
    /// One pass of a loop over a camera's supported resolutions: it logs the current size, then
    /// advances the enumerator.
    /// </summary>
    private static void VerifyContextVTUINT(
        ref int state,
        ref int pc,
        ref int methodName,
        Exception exception,
        ref int ViewModelState,
        ref IEnumerator<CameraInfo> isSafeReferenceProhibited,
        ref CameraInfo camera,
        ref List<Microsoft.Maui.Graphics.Size>.Enumerator enumerator0,
        ref Microsoft.Maui.Graphics.Size size,
        ref int hashCode,
        ref Span<BarcodeFormat> resultsViewModel,
        EnrollMatchShooterPage betterOrdinal)
    {
        // A structured log entry with the camera's device id and the size as named values.
        betterOrdinal._Log.LogInformation("{device_id}: Resolution capable: {res}", camera.DeviceId, size);
        // If `MoveNext` finds another size the step is 1 * -3 + 139 = 136, which goes back to
        // logging; at the end of the list it is 139.
        state = (enumerator0.MoveNext() ? 1 : 0 + 0) * -3 + 139; // Continue to loop if there are more resolutions
    }

    /// <summary>
    /// A third aspect-ratio check: it clears `ViewModelState` first and keeps the expected ratio in
    /// `local2`.
    /// </summary>
    private static bool ISecurityElementFactoryVARFLAGFNONBROWSABLE(
        ref int state,
        ref int pc,
        ref int local,
        ref double local2,
        ref int local3,
        ref int local4,
        ref int local5,
        ref int ViewModelState,
        EnrollMatchShooterPage ViewModelState1)
    {
        ViewModelState = 0;
        double imageAspectRatio = ViewModelState1._PageViewModel.ImageWidth / ViewModelState1._PageViewModel.ImageHeight;
        double expectedRatio = 1.4204545454545454;
        local2 = expectedRatio;
        // A ratio outside ±0.2 gives step 65; a ratio inside it gives 66.
        int originallyFact = ((!(Math.Abs(imageAspectRatio - local2) <= 0.2) ? 1 : 0 + 0) + -1) * -1 * 1 + 65; // Check if Image aspect ratio is correct
        state = originallyFact;
        return default(bool);
    }
}
