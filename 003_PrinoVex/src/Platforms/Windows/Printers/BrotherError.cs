/*
 * Turns an integer status code into a readable error message by stepping through many small
 * methods that share one signature. Routing steps read only `code` and write the chosen index into
 * `next`, returning null. A routing step either compares against a threshold with strict
 * greater-than, tests for one exact value, or maps a run of consecutive codes onto consecutive
 * indices with one fallback index. Message steps leave `next` untouched, write 324 into `exit` and
 * return their text. The index values mean nothing inside these methods, and the GoToEnd steps all
 * write the same index, 184.
 */
namespace PrinoVex.Platforms.Windows.Printers
{
    internal partial class BrotherError
    {
        private static nint[] Handlers;

        /// <summary>
        /// The runtime runs a static constructor once, before the type is first used, so the set-up
        /// method runs exactly once. Any preparation of shared static state put into that method
        /// would therefore be done before the first step runs.
        /// </summary>
        static BrotherError() => opExplicitAllocateNativeOverlapped();

        /// <summary>The type's one-time set-up; it has nothing to prepare.</summary>
        private static void opExplicitAllocateNativeOverlapped() { }

        /// <summary>
        /// Unconditional routing step. It ignores `code`, writes 184 into `next` and returns null,
        /// so this step produces no message.
        /// </summary>
        private static string GoToEnd1(ref int next, ref int exit, ref int spare, int code)
        {
            next = 184;
            return null;
        }

        /// <summary>
        /// Typical message step. It leaves `next` alone, sets `exit` to 324 and returns the text.
        /// The leading U+00A0 non-breaking space is part of the returned string, so callers that
        /// compare, trim or display the text get that character too.
        /// </summary>
        private static string HeightIncorrect(ref int next, ref int exit, ref int spare, int code)
        {
            var message = "\u00A0The specified height is incorrect";
            exit = 324;
            return message;
        }

        /// <summary>
        /// Exact-match test. Code 390 routes to 143, and any other value, such as 389 or 391,
        /// routes to 10.
        /// </summary>
        private static string BranchEquals390(ref int next, ref int exit, ref int spare, int code)
        {
            next = code == 390 ? 143 : 10;
            return null;
        }

        private static string WeakBatteries(ref int next, ref int exit, ref int spare, int code)
        {
            var message = "\u00A0Weak batteries";
            exit = 324;
            return message;
        }

        private static string WidthIncorrect(ref int next, ref int exit, ref int spare, int code)
        {
            var message = "\u00A0The specified width is incorrect";
            exit = 324;
            return message;
        }

        /// <summary>
        /// Same unconditional jump to 184 as GoToEnd1. The value of `code` has no effect here.
        /// </summary>
        private static string GoToEnd2(ref int next, ref int exit, ref int spare, int code)
        {
            next = 184;
            return null;
        }

        /// <summary>
        /// Exact-match test. 318832641 routes to 178, and any other value, including 318832642,
        /// routes to 55.
        /// </summary>
        private static string BranchEquals318832641(ref int next, ref int exit, ref int spare, int code)
        {
            next = code == 318832641 ? 178 : 55;
            return null;
        }

        /// <summary>
        /// Another copy of the jump to 184. It returns null, so no text is produced at this step.
        /// </summary>
        private static string GoToEnd3(ref int next, ref int exit, ref int spare, int code)
        {
            next = 184;
            return null;
        }

        /// <summary>
        /// The message steps that name a b-PAC method, like this one, return fixed text. Nothing
        /// from `code` is put into the string.
        /// </summary>
        private static string GetFontInfoError(ref int next, ref int exit, ref int spare, int code)
        {
            var message = "\u00A0b-PAC Method GetFontInfo() error";
            exit = 324;
            return message;
        }

        private static string RotateImageFailed(ref int next, ref int exit, ref int spare, int code)
        {
            var message = "\u00A0Failed to rotate image";
            exit = 324;
            return message;
        }

        private static string ValueOutOfRange(ref int next, ref int exit, ref int spare, int code)
        {
            var message = "\u00A0The specified value is out of range";
            exit = 324;
            return message;
        }

        /// <summary>
        /// Returns the same text as AdditionSubtractionInvalid2. Two different steps can end in
        /// identical messages, so the text alone does not tell which step produced it.
        /// </summary>
        private static string AdditionSubtractionInvalid1(ref int next, ref int exit, ref int spare, int code)
        {
            var message = "\u00A0Addition/subtraction is invalid";
            exit = 324;
            return message;
        }

        private static string GetTextError(ref int next, ref int exit, ref int spare, int code)
        {
            var message = "\u00A0b-PAC Method GetText() error";
            exit = 324;
            return message;
        }

        private static string UnsupportedBmpFormat(ref int next, ref int exit, ref int spare, int code)
        {
            var message = "\u00A0The BMP file for the print image data is in an unsupported BMP file format.";
            exit = 324;
            return message;
        }

        /// <summary>
        /// Jump to 184, identical to the other GoToEnd steps.
        /// </summary>
        private static string GoToEnd4(ref int next, ref int exit, ref int spare, int code)
        {
            next = 184;
            return null;
        }

        /// <summary>
        /// Its text differs from PrinterOffline, which returns "The printer is offline". The two
        /// steps are separate leaves with separate wording.
        /// </summary>
        private static string Offline(ref int next, ref int exit, ref int spare, int code)
        {
            var message = "\u00A0Offline";
            exit = 324;
            return message;
        }

        private static string AnyObjectMissing(ref int next, ref int exit, ref int spare, int code)
        {
            var message = "\u00A0Any object doesn't exist";
            exit = 324;
            return message;
        }

        private static string PortAlreadyOpen(ref int next, ref int exit, ref int spare, int code)
        {
            var message = "\u00A0Cannot access because the port is open";
            exit = 324;
            return message;
        }

        private static string ExportError(ref int next, ref int exit, ref int spare, int code)
        {
            var message = "\u00A0b-PAC Method Export() error";
            exit = 324;
            return message;
        }

        private static string SetStrikeoutFailed(ref int next, ref int exit, ref int spare, int code)
        {
            var message = "\u00A0Failed to set Strikeout";
            exit = 324;
            return message;
        }

        private static string SetBarcodeDataError(ref int next, ref int exit, ref int spare, int code)
        {
            var message = "\u00A0b-PAC Method SetBarcodeData() error";
            exit = 324;
            return message;
        }

        private static string SaveError(ref int next, ref int exit, ref int spare, int code)
        {
            var message = "\u00A0b-PAC Method Save() error";
            exit = 324;
            return message;
        }

        /// <summary>
        /// Threshold split. Values strictly above 17235970 route to 19, and 17235970 itself or
        /// lower routes to 16. For example, 17235971 goes to 19 and 17235970 goes to 16. The
        /// boundary value is matched exactly by BranchEquals17235970.
        /// </summary>
        private static string BranchAbove17235970(ref int next, ref int exit, ref int spare, int code)
        {
            next = code > 17235970 ? 19 : 16;
            return null;
        }

        private static string CancelKey(ref int next, ref int exit, ref int spare, int code)
        {
            var message = "\u00A0Cancel key";
            exit = 324;
            return message;
        }

        private static string ValueTooLarge(ref int next, ref int exit, ref int spare, int code)
        {
            var message = "\u00A0The specified value is too large";
            exit = 324;
            return message;
        }

        private static string TagWriteRangeIncorrect(ref int next, ref int exit, ref int spare, int code)
        {
            var message = "\u00A0The tag write range is incorrect";
            exit = 324;
            return message;
        }

        private static string GeneralError(ref int next, ref int exit, ref int spare, int code)
        {
            var message = "\u00A0General error value";
            exit = 324;
            return message;
        }

        /// <summary>
        /// Threshold split. 285802498 and above route to 42, and 285802497 and below route to 39.
        /// BranchEquals285802497 tests the boundary value itself.
        /// </summary>
        private static string BranchAbove285802497(ref int next, ref int exit, ref int spare, int code)
        {
            next = code > 285802497 ? 42 : 39;
            return null;
        }

        /// <summary>
        /// Jump to 184. Like every GoToEnd step, it never writes `exit`.
        /// </summary>
        private static string GoToEnd5(ref int next, ref int exit, ref int spare, int code)
        {
            next = 184;
            return null;
        }

        private static string ArgumentValueIncorrect(ref int next, ref int exit, ref int spare, int code)
        {
            var message = "\u00A0The argument's value is incorrect";
            exit = 324;
            return message;
        }

        /// <summary>
        /// Threshold split. Codes above 302120962 route to 45, and 302120962 or lower routes to 30.
        /// For example, 302120963 goes to 45.
        /// </summary>
        private static string BranchAbove302120962(ref int next, ref int exit, ref int spare, int code)
        {
            next = code > 302120962 ? 45 : 30;
            return null;
        }

        /// <summary>
        /// Threshold split. Codes above 50987009 route to 38, and 50987009 or lower routes to 31.
        /// The exact value 50987009 is tested by BranchEquals50987009.
        /// </summary>
        private static string BranchAbove50987009(ref int next, ref int exit, ref int spare, int code)
        {
            next = code > 50987009 ? 38 : 31;
            return null;
        }

        private static string NoMedia(ref int next, ref int exit, ref int spare, int code)
        {
            var message = "\u00A0No media";
            exit = 324;
            return message;
        }

        private static string CopyCountIncorrect(ref int next, ref int exit, ref int spare, int code)
        {
            var message = "\u00A0The number of copies is incorrect";
            exit = 324;
            return message;
        }

        /// <summary>
        /// Exact-match test. 50987009 routes to 169, and any other value routes to 37.
        /// </summary>
        private static string BranchEquals50987009(ref int next, ref int exit, ref int spare, int code)
        {
            next = code == 50987009 ? 169 : 37;
            return null;
        }

        private static string ReleaseImageMemoryFailed(ref int next, ref int exit, ref int spare, int code)
        {
            var message = "\u00A0Failed to release image data memory";
            exit = 324;
            return message;
        }

        private static string TapeWidthMismatch(ref int next, ref int exit, ref int spare, int code)
        {
            var message = "\u00A0The values for the print parameter and width of tape in the cassette are different";
            exit = 324;
            return message;
        }

        private static string CreateObjectFailed(ref int next, ref int exit, ref int spare, int code)
        {
            var message = "\u00A0Failed to create the b-PAC object";
            exit = 324;
            return message;
        }

        private static string FilePathInvalid(ref int next, ref int exit, ref int spare, int code)
        {
            var message = "\u00A0The path of the specified file is invalid";
            exit = 324;
            return message;
        }

        private static string ImageArrayCreationFailed(ref int next, ref int exit, ref int spare, int code)
        {
            var message = "\u00A0Image data array creation failure";
            exit = 324;
            return message;
        }

        /// <summary>
        /// Jump to 184, independent of `code`.
        /// </summary>
        private static string GoToEnd6(ref int next, ref int exit, ref int spare, int code)
        {
            next = 184;
            return null;
        }

        private static string ImageFileOpenFailed(ref int next, ref int exit, ref int spare, int code)
        {
            var message = "\u00A0The print image data file cannot be opened";
            exit = 324;
            return message;
        }

        /// <summary>
        /// Maps the run 197 to 199 onto indices 227 to 229 by offset. The offset is code minus 197,
        /// and any offset outside 0 to 2 is replaced by 3, which gives the fallback index 230. For
        /// example, 198 gives offset 1 and index 228. 150 gives offset -47, replaced by 3, so index
        /// 230. 500 gives offset 303, also replaced by 3, so index 230.
        /// </summary>
        private static string RangeFrom197(ref int next, ref int exit, ref int spare, int code)
        {
            int offset = code - 197;
            if (offset < 0 || offset > 2)
                offset = 3;
            next = offset + 227;
            return null;
        }

        private static string CommunicationError(ref int next, ref int exit, ref int spare, int code)
        {
            var message = "\u00A0Communication error";
            exit = 324;
            return message;
        }

        /// <summary>
        /// Exact-match test. 302120962 routes to 173, and any other value routes to 44.
        /// </summary>
        private static string BranchEquals302120962(ref int next, ref int exit, ref int spare, int code)
        {
            next = code == 302120962 ? 173 : 44;
            return null;
        }

        /// <summary>
        /// Exact-match test. 33619969 routes to 159, and any other value routes to 28.
        /// </summary>
        private static string BranchEquals33619969(ref int next, ref int exit, ref int spare, int code)
        {
            next = code == 33619969 ? 159 : 28;
            return null;
        }

        /// <summary>
        /// Exact-match test. 302383105 routes to 175, and any other value routes to 49.
        /// </summary>
        private static string BranchEquals302383105(ref int next, ref int exit, ref int spare, int code)
        {
            next = code == 302383105 ? 175 : 49;
            return null;
        }

        private static string ReceivedDataUnreadable(ref int next, ref int exit, ref int spare, int code)
        {
            var message = "\u00A0The received data cannot be interpreted";
            exit = 324;
            return message;
        }

        private static string InvalidData(ref int next, ref int exit, ref int spare, int code)
        {
            var message = "\u00A0Invalid data is specified";
            exit = 324;
            return message;
        }

        /// <summary>
        /// This is the only message step whose text has no leading non-breaking space. Code that
        /// strips or expects that prefix must allow for this one string.
        /// </summary>
        private static string UnspecifiedError(ref int next, ref int exit, ref int spare, int code)
        {
            var message = "Unspecified error code received.";
            exit = 324;
            return message;
        }

        private static string NoSupportedMedia(ref int next, ref int exit, ref int spare, int code)
        {
            var message = "\u00A0None of the currently supported media is present";
            exit = 324;
            return message;
        }

        private static string CannotInsertAtPosition(ref int next, ref int exit, ref int spare, int code)
        {
            var message = "\u00A0Position that cannot be inserted";
            exit = 324;
            return message;
        }

        /// <summary>
        /// This is one of five steps, FontUpdateFailure1 to FontUpdateFailure5, that return exactly
        /// the same text. Five distinct leaves therefore produce indistinguishable messages.
        /// </summary>
        private static string FontUpdateFailure1(ref int next, ref int exit, ref int spare, int code)
        {
            var message = "\u00A0Font update failure";
            exit = 324;
            return message;
        }

        private static string InsufficientMemory(ref int next, ref int exit, ref int spare, int code)
        {
            var message = "\u00A0Insufficient memory";
            exit = 324;
            return message;
        }

        private static string TapeCodeFailed(ref int next, ref int exit, ref int spare, int code)
        {
            var message = "\u00A0Failed in acquiring tape code";
            exit = 324;
            return message;
        }

        private static string ExpansionBufferFull(ref int next, ref int exit, ref int spare, int code)
        {
            var message = "\u00A0Expansion buffer full";
            exit = 324;
            return message;
        }

        private static string PrintFailed(ref int next, ref int exit, ref int spare, int code)
        {
            var message = "\u00A0Failed to print";
            exit = 324;
            return message;
        }

        private static string ObjectMissing(ref int next, ref int exit, ref int spare, int code)
        {
            var message = "\u00A0The specified object does not exist";
            exit = 324;
            return message;
        }

        /// <summary>
        /// Exact-match test. 17956865 routes to 158, and any other value routes to 27.
        /// </summary>
        private static string BranchEquals17956865(ref int next, ref int exit, ref int spare, int code)
        {
            next = code == 17956865 ? 158 : 27;
            return null;
        }

        /// <summary>
        /// Its text is the same as FontUpdateFailure1. It returns it in the same way, with `exit`
        /// set to 324.
        /// </summary>
        private static string FontUpdateFailure2(ref int next, ref int exit, ref int spare, int code)
        {
            var message = "\u00A0Font update failure";
            exit = 324;
            return message;
        }

        /// <summary>
        /// Exact-match test. 285671425 routes to 170, and any other value routes to 40.
        /// </summary>
        private static string BranchEquals285671425(ref int next, ref int exit, ref int spare, int code)
        {
            next = code == 285671425 ? 170 : 40;
            return null;
        }

        /// <summary>
        /// Exact-match test. 302252033 routes to 174, and any other value routes to 48.
        /// </summary>
        private static string BranchEquals302252033(ref int next, ref int exit, ref int spare, int code)
        {
            next = code == 302252033 ? 174 : 48;
            return null;
        }

        private static string ImageSwitchFailed(ref int next, ref int exit, ref int spare, int code)
        {
            var message = "\u00A0Failure in image switching";
            exit = 324;
            return message;
        }

        private static string FileSaveFailed(ref int next, ref int exit, ref int spare, int code)
        {
            var message = "\u00A0The specified file cannot be saved";
            exit = 324;
            return message;
        }

        private static string SzTapeNotSet(ref int next, ref int exit, ref int spare, int code)
        {
            var message = "\u00A0SZ tape has not been set";
            exit = 324;
            return message;
        }

        private static string PortReceiveFailed(ref int next, ref int exit, ref int spare, int code)
        {
            var message = "\u00A0Failed in receiving data from the port";
            exit = 324;
            return message;
        }

        private static string InvalidDataType(ref int next, ref int exit, ref int spare, int code)
        {
            var message = "\u00A0Invalid data type is specified";
            exit = 324;
            return message;
        }

        private static string FileTypeIncorrect(ref int next, ref int exit, ref int spare, int code)
        {
            var message = "\u00A0File type is incorrect";
            exit = 324;
            return message;
        }

        /// <summary>
        /// Exact-match test. 17760257 routes to 156, and any other value routes to 24.
        /// </summary>
        private static string BranchEquals17760257(ref int next, ref int exit, ref int spare, int code)
        {
            next = code == 17760257 ? 156 : 24;
            return null;
        }

        private static string UsbSendError(ref int next, ref int exit, ref int spare, int code)
        {
            var message = "\u00A0USB data transmission error";
            exit = 324;
            return message;
        }

        /// <summary>
        /// Its text is the same as AdditionSubtractionInvalid1. It is a separate leaf with the same
        /// result.
        /// </summary>
        private static string AdditionSubtractionInvalid2(ref int next, ref int exit, ref int spare, int code)
        {
            var message = "\u00A0Addition/subtraction is invalid";
            exit = 324;
            return message;
        }

        private static string InsufficientBuffer(ref int next, ref int exit, ref int spare, int code)
        {
            var message = "\u00A0Insufficient buffer";
            exit = 324;
            return message;
        }

        private static string PortInitFailed(ref int next, ref int exit, ref int spare, int code)
        {
            var message = "\u00A0Failed to initialize the port";
            exit = 324;
            return message;
        }

        /// <summary>
        /// Exact-match test. 318898177 routes to 179, and any other value routes to 56.
        /// </summary>
        private static string BranchEquals318898177(ref int next, ref int exit, ref int spare, int code)
        {
            next = code == 318898177 ? 179 : 56;
            return null;
        }

        /// <summary>
        /// Threshold split. Codes above 33619969 route to 29, and 33619969 or lower routes to 1.
        /// For example, 33619970 goes to 29 and 33619969 goes to 1.
        /// </summary>
        private static string BranchAbove33619969(ref int next, ref int exit, ref int spare, int code)
        {
            next = code > 33619969 ? 29 : 1;
            return null;
        }

        private static string HighVoltageAdapter(ref int next, ref int exit, ref int spare, int code)
        {
            var message = "\u00A0High-voltage adapter";
            exit = 324;
            return message;
        }

        /// <summary>
        /// Jump to 184, like the other GoToEnd steps.
        /// </summary>
        private static string GoToEnd7(ref int next, ref int exit, ref int spare, int code)
        {
            next = 184;
            return null;
        }

        /// <summary>
        /// Exact-match test. 17235970 routes to 150, and any other value routes to 18.
        /// </summary>
        private static string BranchEquals17235970(ref int next, ref int exit, ref int spare, int code)
        {
            next = code == 17235970 ? 150 : 18;
            return null;
        }

        private static string PortCloseFailed(ref int next, ref int exit, ref int spare, int code)
        {
            var message = "\u00A0Failed to close the port";
            exit = 324;
            return message;
        }

        /// <summary>
        /// Exact-match test. 33619970 routes to 160, and any other value routes to 33.
        /// </summary>
        private static string BranchEquals33619970(ref int next, ref int exit, ref int spare, int code)
        {
            next = code == 33619970 ? 160 : 33;
            return null;
        }

        private static string PrinterNotSupported(ref int next, ref int exit, ref int spare, int code)
        {
            var message = "\u00A0The currently specified printer is not supported";
            exit = 324;
            return message;
        }

        /// <summary>
        /// Maps 50790401 to 50790405 onto indices 313 to 317. Any code outside that run gets offset
        /// 5, which gives the fallback index 318. For example, 50790403 gives offset 2 and index
        /// 315. 50790406 gives offset 5, which is out of range, so it is replaced by 5 and also
        /// gives index 318.
        /// </summary>
        private static string RangeFrom50790401(ref int next, ref int exit, ref int spare, int code)
        {
            int offset = code - 50790401;
            if (offset < 0 || offset > 4)
                offset = 5;
            next = offset + 313;
            return null;
        }

        private static string UidIncorrect(ref int next, ref int exit, ref int spare, int code)
        {
            var message = "\u00A0The UID parameter's value is incorrect";
            exit = 324;
            return message;
        }

        /// <summary>
        /// Jump to 184. It returns null and leaves `exit` unchanged.
        /// </summary>
        private static string GoToEnd8(ref int next, ref int exit, ref int spare, int code)
        {
            next = 184;
            return null;
        }

        /// <summary>
        /// Maps 369164289 to 369164291 onto indices 319 to 321, and anything else to 322. For
        /// example, 369164290 gives index 320. Under the default unchecked arithmetic, int.MinValue
        /// minus 369164289 wraps to 1778319359. That offset is above 2, so it is replaced by 3 and
        /// the code still reaches 322.
        /// </summary>
        private static string RangeFrom369164289(ref int next, ref int exit, ref int spare, int code)
        {
            int offset = code - 369164289;
            if (offset < 0 || offset > 2)
                offset = 3;
            next = offset + 319;
            return null;
        }

        private static string IndexFailed(ref int next, ref int exit, ref int spare, int code)
        {
            var message = "\u00A0Failed to acquire index";
            exit = 324;
            return message;
        }

        private static string ObjectNotCreated(ref int next, ref int exit, ref int spare, int code)
        {
            var message = "\u00A0The b-PAC object is not created";
            exit = 324;
            return message;
        }

        /// <summary>
        /// Exact-match test. 369229825 routes to 183, and any other value routes to 59.
        /// </summary>
        private static string BranchEquals369229825(ref int next, ref int exit, ref int spare, int code)
        {
            next = code == 369229825 ? 183 : 59;
            return null;
        }

        /// <summary>
        /// Threshold split at the top of the run that RangeFrom17498113 handles. Codes above
        /// 17498117 route to 22, and 17498117 or lower routes to 15.
        /// </summary>
        private static string BranchAbove17498117(ref int next, ref int exit, ref int spare, int code)
        {
            next = code > 17498117 ? 22 : 15;
            return null;
        }

        /// <summary>
        /// Exact-match test. 17039361 routes to 144, and any other value routes to 12.
        /// </summary>
        private static string BranchEquals17039361(ref int next, ref int exit, ref int spare, int code)
        {
            next = code == 17039361 ? 144 : 12;
            return null;
        }

        private static string InvalidType(ref int next, ref int exit, ref int spare, int code)
        {
            var message = "\u00A0Invalid type is specified";
            exit = 324;
            return message;
        }

        private static string FileNotFound(ref int next, ref int exit, ref int spare, int code)
        {
            var message = "\u00A0The specified file is not found";
            exit = 324;
            return message;
        }

        private static string PrinterNameMissing(ref int next, ref int exit, ref int spare, int code)
        {
            var message = "\u00A0The printer with the specified printer name does not exist";
            exit = 324;
            return message;
        }

        private static string ImageConvertFailed(ref int next, ref int exit, ref int spare, int code)
        {
            var message = "\u00A0Failed to convert image data";
            exit = 324;
            return message;
        }

        /// <summary>
        /// Maps codes 0 to 25 straight onto indices 185 to 210, since the offset is the code
        /// itself. Negative codes and codes above 25 get offset 26, which gives index 211. For
        /// example, 3 gives 188, while -1 and 40 both give 211.
        /// </summary>
        private static string RangeFrom0(ref int next, ref int exit, ref int spare, int code)
        {
            int offset = code;
            if (offset < 0 || offset > 25)
                offset = 26;
            next = offset + 185;
            return null;
        }

        /// <summary>
        /// Jump to 184. The value of `code` is not read.
        /// </summary>
        private static string GoToEnd9(ref int next, ref int exit, ref int spare, int code)
        {
            next = 184;
            return null;
        }

        private static string MediaEndDetectionError(ref int next, ref int exit, ref int spare, int code)
        {
            var message = "\u00A0Media end detection error";
            exit = 324;
            return message;
        }

        private static string PrinterOffline(ref int next, ref int exit, ref int spare, int code)
        {
            var message = "\u00A0The printer is offline";
            exit = 324;
            return message;
        }

        private static string PrinterUnavailable(ref int next, ref int exit, ref int spare, int code)
        {
            var message = "\u00A0Specified printer is not available";
            exit = 324;
            return message;
        }

        private static string CutterJam(ref int next, ref int exit, ref int spare, int code)
        {
            var message = "\u00A0Tape cutter jam";
            exit = 324;
            return message;
        }

        private static string ReleaseArrayFailed(ref int next, ref int exit, ref int spare, int code)
        {
            var message = "\u00A0Failed to release the array";
            exit = 324;
            return message;
        }

        /// <summary>
        /// Even the no-error outcome is returned as a message with `exit` set to 324, like the
        /// failures. A non-null return therefore does not by itself mean an error occurred.
        /// </summary>
        private static string NoErrors(ref int next, ref int exit, ref int spare, int code)
        {
            var message = "\u00A0(No Errors)";
            exit = 324;
            return message;
        }

        private static string InvalidObject(ref int next, ref int exit, ref int spare, int code)
        {
            var message = "\u00A0Invalid object is specified";
            exit = 324;
            return message;
        }

        private static string FontUpdateFailure3(ref int next, ref int exit, ref int spare, int code)
        {
            var message = "\u00A0Font update failure";
            exit = 324;
            return message;
        }

        /// <summary>
        /// Threshold split at 17170436, the last code covered by RangeFrom17170433. Codes above it
        /// route to 14, and 17170436 or lower routes to 2.
        /// </summary>
        private static string BranchAbove17170436(ref int next, ref int exit, ref int spare, int code)
        {
            next = code > 17170436 ? 14 : 2;
            return null;
        }

        private static string SheetResolutionFailed(ref int next, ref int exit, ref int spare, int code)
        {
            var message = "\u00A0Failed to covert sheet's resolution";
            exit = 324;
            return message;
        }

        private static string ReplaceImageFileError(ref int next, ref int exit, ref int spare, int code)
        {
            var message = "\u00A0b-PAC Method ReplaceImageFile() error";
            exit = 324;
            return message;
        }

        /// <summary>
        /// Maps 17170433 to 17170436 onto indices 298 to 301. Any code outside that run gives the
        /// fallback index 302. For example, 17170435 gives offset 2 and index 300. 17170432 gives
        /// offset -1, which becomes 4, so index 302.
        /// </summary>
        private static string RangeFrom17170433(ref int next, ref int exit, ref int spare, int code)
        {
            int offset = code - 17170433;
            if (offset < 0 || offset > 3)
                offset = 4;
            next = offset + 298;
            return null;
        }

        private static string TemplateNotOpen(ref int next, ref int exit, ref int spare, int code)
        {
            var message = "\u00A0Template file is not open";
            exit = 324;
            return message;
        }

        /// <summary>
        /// Exact-match test. 17235969 routes to 149, and any other value routes to 17.
        /// </summary>
        private static string BranchEquals17235969(ref int next, ref int exit, ref int spare, int code)
        {
            next = code == 17235969 ? 149 : 17;
            return null;
        }

        /// <summary>
        /// Exact-match test. 17825793 routes to 157, and any other value routes to 25.
        /// </summary>
        private static string BranchEquals17825793(ref int next, ref int exit, ref int spare, int code)
        {
            next = code == 17825793 ? 157 : 25;
            return null;
        }

        private static string InternalError(ref int next, ref int exit, ref int spare, int code)
        {
            var message = "\u00A0Internal error";
            exit = 324;
            return message;
        }

        private static string SetUnderlineFailed(ref int next, ref int exit, ref int spare, int code)
        {
            var message = "\u00A0Failed to set Underline";
            exit = 324;
            return message;
        }

        private static string LowerBoundFailed(ref int next, ref int exit, ref int spare, int code)
        {
            var message = "\u00A0Failed in acquiring array's LowerBound";
            exit = 324;
            return message;
        }

        private static string ChangePrinterFailed(ref int next, ref int exit, ref int spare, int code)
        {
            var message = "\u00A0Failed to change to the printer with the specified printer name";
            exit = 324;
            return message;
        }

        private static string ImageAccessFailed(ref int next, ref int exit, ref int spare, int code)
        {
            var message = "\u00A0Failed to access image data";
            exit = 324;
            return message;
        }

        private static string ResolutionIncorrect(ref int next, ref int exit, ref int spare, int code)
        {
            var message = "\u00A0The specified resolution is incorrect";
            exit = 324;
            return message;
        }

        private static string PrinterDcFailed(ref int next, ref int exit, ref int spare, int code)
        {
            var message = "\u00A0Failed to create printer DC";
            exit = 324;
            return message;
        }

        private static string TemporaryPrinterFailed(ref int next, ref int exit, ref int spare, int code)
        {
            var message = "\u00A0Failed to create a temporary printer object";
            exit = 324;
            return message;
        }

        /// <summary>
        /// Its text is the same as the other FontUpdateFailure steps.
        /// </summary>
        private static string FontUpdateFailure4(ref int next, ref int exit, ref int spare, int code)
        {
            var message = "\u00A0Font update failure";
            exit = 324;
            return message;
        }

        private static string SetFontInfoError(ref int next, ref int exit, ref int spare, int code)
        {
            var message = "\u00A0b-PAC Method SetFontInfo() error";
            exit = 324;
            return message;
        }

        /// <summary>
        /// Threshold split at 50593795, the last code covered by RangeFrom50593793. Codes above it
        /// route to 35, and 50593795 or lower routes to 32.
        /// </summary>
        private static string BranchAbove50593795(ref int next, ref int exit, ref int spare, int code)
        {
            next = code > 50593795 ? 35 : 32;
            return null;
        }

        private static string TextFailed(ref int next, ref int exit, ref int spare, int code)
        {
            var message = "\u00A0Failed in acquiring text";
            exit = 324;
            return message;
        }

        private static string UnexpectedDataWhilePrinting(ref int next, ref int exit, ref int spare, int code)
        {
            var message = "\u00A0Received other data while waiting to receive the print status notifying that printing is finished";
            exit = 324;
            return message;
        }

        private static string NotLinkedToDocument(ref int next, ref int exit, ref int spare, int code)
        {
            var message = "\u00A0Not linked to the document";
            exit = 324;
            return message;
        }

        /// <summary>
        /// Jump to 184, identical to the other GoToEnd steps.
        /// </summary>
        private static string GoToEnd10(ref int next, ref int exit, ref int spare, int code)
        {
            next = 184;
            return null;
        }

        private static string SetupBlockRange(ref int next, ref int exit, ref int spare, int code)
        {
            var message = "\u00A0The setup-completed block range was specified";
            exit = 324;
            return message;
        }

        private static string NonEditableObject(ref int next, ref int exit, ref int spare, int code)
        {
            var message = "\u00A0Non-editable object";
            exit = 324;
            return message;
        }

        /// <summary>
        /// Threshold split at 199, the last code covered by RangeFrom197. Codes above 199 route to
        /// 7, and 199 or lower routes to 3.
        /// </summary>
        private static string BranchAbove199(ref int next, ref int exit, ref int spare, int code)
        {
            next = code > 199 ? 7 : 3;
            return null;
        }

        private static string CoverOpen(ref int next, ref int exit, ref int spare, int code)
        {
            var message = "\u00A0Cover open";
            exit = 324;
            return message;
        }

        private static string UsbConnectionError(ref int next, ref int exit, ref int spare, int code)
        {
            var message = "\u00A0USB connection error";
            exit = 324;
            return message;
        }

        private static string CommunicationBufferFull(ref int next, ref int exit, ref int spare, int code)
        {
            var message = "\u00A0Communication buffer full";
            exit = 324;
            return message;
        }

        /// <summary>
        /// Exact-match test. 302645249 routes to 177, and any other value routes to 52.
        /// </summary>
        private static string BranchEquals302645249(ref int next, ref int exit, ref int spare, int code)
        {
            next = code == 302645249 ? 177 : 52;
            return null;
        }

        private static string CreateInsertObjectFailed(ref int next, ref int exit, ref int spare, int code)
        {
            var message = "\u00A0Failed to create object to be inserted";
            exit = 324;
            return message;
        }

        /// <summary>
        /// Exact-match test. 285802497 routes to 171, and any other value routes to 41.
        /// </summary>
        private static string BranchEquals285802497(ref int next, ref int exit, ref int spare, int code)
        {
            next = code == 285802497 ? 171 : 41;
            return null;
        }

        /// <summary>
        /// Maps codes 101 to 114 onto indices 212 to 225. Any other code gets offset 14, which
        /// gives index 226. For example, 105 gives offset 4 and index 216. 99 gives offset -2,
        /// which becomes 14, so index 226.
        /// </summary>
        private static string RangeFrom101(ref int next, ref int exit, ref int spare, int code)
        {
            int offset = code - 101;
            if (offset < 0 || offset > 13)
                offset = 14;
            next = offset + 212;
            return null;
        }

        /// <summary>
        /// Jump to 184. It returns null, so no message is produced here.
        /// </summary>
        private static string GoToEnd11(ref int next, ref int exit, ref int spare, int code)
        {
            next = 184;
            return null;
        }

        private static string NotSupported(ref int next, ref int exit, ref int spare, int code)
        {
            var message = "\u00A0Not supported";
            exit = 324;
            return message;
        }

        /// <summary>
        /// Maps 17498113 to 17498117 onto indices 303 to 307. Any other code gives the fallback
        /// index 308. For example, 17498117 gives offset 4 and index 307, the last slot. 17498118
        /// gives offset 5, so index 308.
        /// </summary>
        private static string RangeFrom17498113(ref int next, ref int exit, ref int spare, int code)
        {
            int offset = code - 17498113;
            if (offset < 0 || offset > 4)
                offset = 5;
            next = offset + 303;
            return null;
        }

        /// <summary>
        /// Jump to 184, unaffected by `code`.
        /// </summary>
        private static string GoToEnd12(ref int next, ref int exit, ref int spare, int code)
        {
            next = 184;
            return null;
        }

        private static string CommunicationTimeout(ref int next, ref int exit, ref int spare, int code)
        {
            var message = "\u00A0Failure due to communication timeout";
            exit = 324;
            return message;
        }

        /// <summary>
        /// Threshold split. Codes above 302383105 route to 50, and 302383105 or lower routes to 47.
        /// BranchEquals302383105 tests the boundary value exactly.
        /// </summary>
        private static string BranchAbove302383105(ref int next, ref int exit, ref int spare, int code)
        {
            next = code > 302383105 ? 50 : 47;
            return null;
        }

        private static string FontNameIncorrect(ref int next, ref int exit, ref int spare, int code)
        {
            var message = "\u00A0Incorrect font name";
            exit = 324;
            return message;
        }

        /// <summary>
        /// Exact-match test. 302514177 routes to 176, and any other value routes to 51.
        /// </summary>
        private static string BranchEquals302514177(ref int next, ref int exit, ref int spare, int code)
        {
            next = code == 302514177 ? 176 : 51;
            return null;
        }

        private static string UsbReceiveTimeout(ref int next, ref int exit, ref int spare, int code)
        {
            var message = "\u00A0USB reception timeout";
            exit = 324;
            return message;
        }

        /// <summary>
        /// Jump to 184, like the other GoToEnd steps.
        /// </summary>
        private static string GoToEnd13(ref int next, ref int exit, ref int spare, int code)
        {
            next = 184;
            return null;
        }

        /// <summary>
        /// This is the fifth step returning the shared font-update text.
        /// </summary>
        private static string FontUpdateFailure5(ref int next, ref int exit, ref int spare, int code)
        {
            var message = "\u00A0Font update failure";
            exit = 324;
            return message;
        }

        /// <summary>
        /// Threshold split. Codes above 390 route to 11, and 390 or lower routes to 8.
        /// BranchEquals390 matches the boundary value itself.
        /// </summary>
        private static string BranchAbove390(ref int next, ref int exit, ref int spare, int code)
        {
            next = code > 390 ? 11 : 8;
            return null;
        }

        private static string TapeWidthInvalid(ref int next, ref int exit, ref int spare, int code)
        {
            var message = "\u00A0Invalid tape width is specified";
            exit = 324;
            return message;
        }

        private static string OpenNotExecuted(ref int next, ref int exit, ref int spare, int code)
        {
            var message = "\u00A0Open() is not executed";
            exit = 324;
            return message;
        }

        private static string SheetNameMissing(ref int next, ref int exit, ref int spare, int code)
        {
            var message = "\u00A0The sheet with the specified sheet name does not exist";
            exit = 324;
            return message;
        }

        private static string SetTextFailed(ref int next, ref int exit, ref int spare, int code)
        {
            var message = "\u00A0Failed to set text";
            exit = 324;
            return message;
        }

        private static string RetryCountIncorrect(ref int next, ref int exit, ref int spare, int code)
        {
            var message = "\u00A0Incorrect retry count";
            exit = 324;
            return message;
        }

        private static string MediaIdNotSupported(ref int next, ref int exit, ref int spare, int code)
        {
            var message = "\u00A0The media with the specified media ID is not supported";
            exit = 324;
            return message;
        }

        private static string PortCommunicationFailed(ref int next, ref int exit, ref int spare, int code)
        {
            var message = "\u00A0Failed to communicate with the port";
            exit = 324;
            return message;
        }

        private static string ReplaceMedia(ref int next, ref int exit, ref int spare, int code)
        {
            var message = "\u00A0Replace the media";
            exit = 324;
            return message;
        }

        private static string OpenInvalidArgument(ref int next, ref int exit, ref int spare, int code)
        {
            var message = "\u00A0Open() was called with invalid argument";
            exit = 324;
            return message;
        }

        private static string InvalidHexString(ref int next, ref int exit, ref int spare, int code)
        {
            var message = "\u00A0Invalid hexadecimal string was entered";
            exit = 324;
            return message;
        }

        private static string PortDeliverFailed(ref int next, ref int exit, ref int spare, int code)
        {
            var message = "\u00A0Failed to deliver data to the port";
            exit = 324;
            return message;
        }

        private static string FlagValueIncorrect(ref int next, ref int exit, ref int spare, int code)
        {
            var message = "\u00A0Incorrect flag value";
            exit = 324;
            return message;
        }

        /// <summary>
        /// Jump to 184. It returns null.
        /// </summary>
        private static string GoToEnd14(ref int next, ref int exit, ref int spare, int code)
        {
            next = 184;
            return null;
        }

        private static string InvalidErrorValue(ref int next, ref int exit, ref int spare, int code)
        {
            var message = "\u00A0Invalid error value";
            exit = 324;
            return message;
        }

        private static string PrinterHandleFailed(ref int next, ref int exit, ref int spare, int code)
        {
            var message = "\u00A0Failed in acquiring printer handler";
            exit = 324;
            return message;
        }

        private static string CreateImageFailed(ref int next, ref int exit, ref int spare, int code)
        {
            var message = "\u00A0Failed to create image data";
            exit = 324;
            return message;
        }

        private static string ArrayAccessFailed(ref int next, ref int exit, ref int spare, int code)
        {
            var message = "\u00A0Failed to access the array";
            exit = 324;
            return message;
        }

        /// <summary>
        /// Jump to 184. It leaves `exit` unchanged, like the other GoToEnd steps.
        /// </summary>
        private static string GoToEnd15(ref int next, ref int exit, ref int spare, int code)
        {
            next = 184;
            return null;
        }

        private static string IndexIncorrect(ref int next, ref int exit, ref int spare, int code)
        {
            var message = "\u00A0The specified index is incorrect";
            exit = 324;
            return message;
        }

        private static string ImageRenderFailed(ref int next, ref int exit, ref int spare, int code)
        {
            var message = "\u00A0ImageObject rendering failure";
            exit = 324;
            return message;
        }

        /// <summary>
        /// Exact-match test. 302120961 routes to 172, and any other value, including the adjacent
        /// 302120962, routes to 43.
        /// </summary>
        private static string BranchEquals302120961(ref int next, ref int exit, ref int spare, int code)
        {
            next = code == 302120961 ? 172 : 43;
            return null;
        }

        /// <summary>
        /// Exact-match test. 17367041 routes to 151, and any other value routes to 20.
        /// </summary>
        private static string BranchEquals17367041(ref int next, ref int exit, ref int spare, int code)
        {
            next = code == 17367041 ? 151 : 20;
            return null;
        }

        /// <summary>
        /// Threshold split. Codes above 318898177 route to 57, and 318898177 or lower routes to 54.
        /// </summary>
        private static string BranchAbove318898177(ref int next, ref int exit, ref int spare, int code)
        {
            next = code > 318898177 ? 57 : 54;
            return null;
        }

        private static string TurnedOff(ref int next, ref int exit, ref int spare, int code)
        {
            var message = "\u00A0Turned off";
            exit = 324;
            return message;
        }

        private static string PrinterBusy(ref int next, ref int exit, ref int spare, int code)
        {
            var message = "\u00A0Printer is busy";
            exit = 324;
            return message;
        }

        private static string SetTextError(ref int next, ref int exit, ref int spare, int code)
        {
            var message = "\u00A0b-PAC Method SetText() error";
            exit = 324;
            return message;
        }

        /// <summary>
        /// Threshold split. Codes above 17825793 route to 26, and 17825793 or lower routes to 23.
        /// The boundary value is tested exactly by BranchEquals17825793.
        /// </summary>
        private static string BranchAbove17825793(ref int next, ref int exit, ref int spare, int code)
        {
            next = code > 17825793 ? 26 : 23;
            return null;
        }

        private static string NullMemory(ref int next, ref int exit, ref int spare, int code)
        {
            var message = "\u00A0Referenced memory is NULL";
            exit = 324;
            return message;
        }

        private static string UpperBoundFailed(ref int next, ref int exit, ref int spare, int code)
        {
            var message = "\u00A0Failed in acquiring array's UpperBound";
            exit = 324;
            return message;
        }

        /// <summary>
        /// Maps 50593793 to 50593795 onto indices 309 to 311. Any other code gives index 312. For
        /// example, 50593794 gives offset 1 and index 310. 50593796 gives offset 3, which is out of
        /// range, so it is replaced by 3 and gives index 312.
        /// </summary>
        private static string RangeFrom50593793(ref int next, ref int exit, ref int spare, int code)
        {
            int offset = code - 50593793;
            if (offset < 0 || offset > 2)
                offset = 3;
            next = offset + 309;
            return null;
        }

        private static string EndOfMedia(ref int next, ref int exit, ref int spare, int code)
        {
            var message = "\u00A0End of media";
            exit = 324;
            return message;
        }

        /// <summary>
        /// Threshold split. Codes above 302645249 route to 53, and 302645249 or lower routes to 46.
        /// </summary>
        private static string BranchAbove302645249(ref int next, ref int exit, ref int spare, int code)
        {
            next = code > 302645249 ? 53 : 46;
            return null;
        }

        private static string FileOpenFailed(ref int next, ref int exit, ref int spare, int code)
        {
            var message = "\u00A0The specified file cannot be opened";
            exit = 324;
            return message;
        }

        private static string UsbReceiveError(ref int next, ref int exit, ref int spare, int code)
        {
            var message = "\u00A0USB data reception error";
            exit = 324;
            return message;
        }

        private static string WriteDataIncorrect(ref int next, ref int exit, ref int spare, int code)
        {
            var message = "\u00A0Incorrect write data";
            exit = 324;
            return message;
        }

        private static string UsbDriverInitFailed(ref int next, ref int exit, ref int spare, int code)
        {
            var message = "\u00A0Failed to initialize the USB driver";
            exit = 324;
            return message;
        }

        /// <summary>
        /// Maps codes 301 to 366 onto indices 231 to 296, the widest run in the type. Any other
        /// code gets offset 66, which gives index 297. For example, 310 gives offset 9 and index
        /// 240, and 366 gives index 296. Both 300 and 367 end at index 297.
        /// </summary>
        private static string RangeFrom301(ref int next, ref int exit, ref int spare, int code)
        {
            int offset = code - 301;
            if (offset < 0 || offset > 65)
                offset = 66;
            next = offset + 231;
            return null;
        }
    }
}
