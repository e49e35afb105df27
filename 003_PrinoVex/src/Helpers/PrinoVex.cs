/*
 * Stores the outcome of encryption and decryption calls in four response types (success flag,
 * message, output path or text, key and IV) and builds semicolon-joined address strings, byte
 * arrays from text and Base64 text as chains of small step methods. Every step method is static
 * and gets its running state by reference: state picks the next step, exit is set by steps that
 * finish or leave a region, and handler is set where a guarded region is entered. Locals such as
 * the builder, enumerator, index or decoded text are also passed by ref so their values survive
 * from one step to the next. Each type has its own static stepTable and a static constructor that
 * makes one setup call before the type is first used.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Linq;

namespace PrinoVex.Helpers
{
    public partial class FileEncryptionResponse
    {
        private bool success;
        private string message;
        private string outputPath;
        private string key;
        private string iv;
        /// <summary>
        /// Static, so it is shared by the whole type, unlike the per-response fields above.
        /// </summary>
        private static nint[] stepTable;

        /// <summary>
        /// Writes straight into the given instance; the method is static, so the target is passed
        /// explicitly, and a null response throws NullReferenceException.
        /// </summary>
        private static void SetSuccess(ref int state, ref int exit, ref int handler, FileEncryptionResponse response, bool value)
        {
            response.success = value;
            exit = 0;
        }

        private static void SetIv(ref int state, ref int exit, ref int handler, FileEncryptionResponse response, string value)
        {
            response.iv = value;
            exit = 0;
        }

        private static string GetKey(ref int state, ref int exit, ref int handler, FileEncryptionResponse response)
        {
            string result;
            result = response.key;
            exit = 0;
            return result;
        }

        private static void SetOutputPath(ref int state, ref int exit, ref int handler, FileEncryptionResponse response, string value)
        {
            response.outputPath = value;
            exit = 0;
        }

        private static void SetKey(ref int state, ref int exit, ref int handler, FileEncryptionResponse response, string value)
        {
            response.key = value;
            exit = 0;
        }

        private static string GetOutputPath(ref int state, ref int exit, ref int handler, FileEncryptionResponse response)
        {
            string result;
            result = response.outputPath;
            exit = 0;
            return result;
        }

        private static string GetMessage(ref int state, ref int exit, ref int handler, FileEncryptionResponse response)
        {
            string result;
            result = response.message;
            exit = 0;
            return result;
        }

        /// <summary>
        /// Sets exit to 1 rather than the 0 used by every other accessor of this class, so code
        /// that inspects exit after the call sees a different value for this read.
        /// </summary>
        private static bool GetSuccess(ref int state, ref int exit, ref int handler, FileEncryptionResponse response)
        {
            bool result;
            result = response.success;
            exit = 1;
            return result;
        }

        private static void SetMessage(ref int state, ref int exit, ref int handler, FileEncryptionResponse response, string value)
        {
            response.message = value;
            exit = 0;
        }

        private static string GetIv(ref int state, ref int exit, ref int handler, FileEncryptionResponse response)
        {
            string result;
            result = response.iv;
            exit = 0;
            return result;
        }

        /// <summary>
        /// Runs once per type, before the first instance is created or any static member is used,
        /// so the call below always comes before any accessor runs.
        /// </summary>
        static FileEncryptionResponse()
        {
            VARFLAGFDEFAULTCOLLELEMsetException();
        }
    }

    public partial class FileDecryptionResponse
    {
        private bool success;
        private string message;
        private static nint[] stepTable;

        private static void SetMessage(ref int state, ref int exit, ref int handler, FileDecryptionResponse response, string value)
        {
            response.message = value;
            exit = 0;
        }

        private static void SetSuccess(ref int state, ref int exit, ref int handler, FileDecryptionResponse response, bool value)
        {
            response.success = value;
            exit = 0;
        }

        /// <summary>
        /// As in the other response types, the success read leaves exit at 1 while the message
        /// accessors leave it at 0.
        /// </summary>
        private static bool GetSuccess(ref int state, ref int exit, ref int handler, FileDecryptionResponse response)
        {
            bool result;
            result = response.success;
            exit = 1;
            return result;
        }

        private static string GetMessage(ref int state, ref int exit, ref int handler, FileDecryptionResponse response)
        {
            string result;
            result = response.message;
            exit = 0;
            return result;
        }

        /// <summary>
        /// The runtime runs this once, before the type is first used.
        /// </summary>
        static FileDecryptionResponse()
        {
            setGuidgetDriveFormat();
        }
    }

    public partial class StringEncryptionResponse
    {
        private bool success;
        private string message;
        private string encryptedText;
        private string key;
        private string iv;
        private static nint[] stepTable;

        private static string GetMessage(ref int state, ref int exit, ref int handler, StringEncryptionResponse response)
        {
            string result;
            result = response.message;
            exit = 0;
            return result;
        }

        /// <summary>
        /// Sets exit to 2. The success getters of the file and string-decryption responses set 1,
        /// so the value is not uniform across types.
        /// </summary>
        private static bool GetSuccess(ref int state, ref int exit, ref int handler, StringEncryptionResponse response)
        {
            bool result;
            result = response.success;
            exit = 2;
            return result;
        }

        private static void SetIv(ref int state, ref int exit, ref int handler, StringEncryptionResponse response, string value)
        {
            response.iv = value;
            exit = 0;
        }

        private static string GetIv(ref int state, ref int exit, ref int handler, StringEncryptionResponse response)
        {
            string result;
            result = response.iv;
            exit = 0;
            return result;
        }

        private static string GetKey(ref int state, ref int exit, ref int handler, StringEncryptionResponse response)
        {
            string result;
            result = response.key;
            exit = 0;
            return result;
        }

        private static void SetSuccess(ref int state, ref int exit, ref int handler, StringEncryptionResponse response, bool value)
        {
            response.success = value;
            exit = 0;
        }

        private static void SetKey(ref int state, ref int exit, ref int handler, StringEncryptionResponse response, string value)
        {
            response.key = value;
            exit = 0;
        }

        private static void SetMessage(ref int state, ref int exit, ref int handler, StringEncryptionResponse response, string value)
        {
            response.message = value;
            exit = 0;
        }

        private static string GetEncryptedText(ref int state, ref int exit, ref int handler, StringEncryptionResponse response)
        {
            string result;
            result = response.encryptedText;
            exit = 0;
            return result;
        }

        /// <summary>
        /// Stores the output text alongside key and IV; the three fields are independent, and
        /// nothing here checks that they belong together.
        /// </summary>
        private static void SetEncryptedText(ref int state, ref int exit, ref int handler, StringEncryptionResponse response, string value)
        {
            response.encryptedText = value;
            exit = 0;
        }

        static StringEncryptionResponse()
        {
            setMonitoringIsEnabledTypeRepresentsComType();
        }
    }

    public partial class StringDecryptionResponse
    {
        private bool success;
        private string text;
        private static nint[] stepTable;

        /// <summary>
        /// Sets exit to 1, unlike SetText, GetText and SetSuccess, which set 0.
        /// </summary>
        private static bool GetSuccess(ref int state, ref int exit, ref int handler, StringDecryptionResponse response)
        {
            bool result;
            result = response.success;
            exit = 1;
            return result;
        }

        private static void SetText(ref int state, ref int exit, ref int handler, StringDecryptionResponse response, string value)
        {
            response.text = value;
            exit = 0;
        }

        private static string GetText(ref int state, ref int exit, ref int handler, StringDecryptionResponse response)
        {
            string result;
            result = response.text;
            exit = 0;
            return result;
        }

        private static void SetSuccess(ref int state, ref int exit, ref int handler, StringDecryptionResponse response, bool value)
        {
            response.success = value;
            exit = 0;
        }

        /// <summary>
        /// The runtime runs this setup call once, before the type is first used.
        /// </summary>
        static StringDecryptionResponse()
        {
            SetLocalSignatureIsInitOnly();
        }
    }

    internal static partial class EmailHelper
    {
        private static nint[] stepTable;

        /// <summary>
        /// Creates the builder and the enumerator and hands control to state 1. A null addresses
        /// sequence throws NullReferenceException at GetEnumerator, before any step changes state.
        /// Like the other non-final steps, it returns default because only JoinReturn produces the
        /// real result.
        /// </summary>
        private static string JoinStart(ref int state, ref int exit, ref int handler, System.Exception exception, ref System.Text.StringBuilder builder, ref System.Collections.Generic.IEnumerator<string> enumerator, ref string current, System.Collections.Generic.IEnumerable<string> addresses)
        {
            builder = new System.Text.StringBuilder();
            enumerator = addresses.GetEnumerator();
            state = 1;
            return default;
        }

        /// <summary>
        /// Drops every trailing semicolon. For {"a","b"} the builder holds "a;b;" and the result is
        /// "a;b". An empty sequence gives "". A last address that itself ends in ';' loses those
        /// characters too, so {"x;;"} gives "x".
        /// </summary>
        private static string JoinReturn(ref int state, ref int exit, ref int handler, System.Exception exception, ref System.Text.StringBuilder builder, ref System.Collections.Generic.IEnumerator<string> enumerator, ref string current, System.Collections.Generic.IEnumerable<string> addresses)
        {
            string result;
            result = builder.ToString().TrimEnd(';');
            exit = 10;
            return result;
        }

        /// <summary>
        /// Marks entry into the guarded loop: exit 13 and handler 8 are recorded before any
        /// MoveNext call, so a throw from the enumerator happens after the region is marked.
        /// </summary>
        private static string JoinEnterTry(ref int state, ref int exit, ref int handler, System.Exception exception, ref System.Text.StringBuilder builder, ref System.Collections.Generic.IEnumerator<string> enumerator, ref string current, System.Collections.Generic.IEnumerable<string> addresses)
        {
            exit = 13;
            handler = 8;
            return default;
        }

        /// <summary>
        /// Yields state 7 when the enumerator is null and 6 otherwise, so disposal is attempted
        /// only on a real enumerator.
        /// </summary>
        private static string JoinCheckEnumerator(ref int state, ref int exit, ref int handler, System.Exception exception, ref System.Text.StringBuilder builder, ref System.Collections.Generic.IEnumerator<string> enumerator, ref string current, System.Collections.Generic.IEnumerable<string> addresses)
        {
            state = (((enumerator == null) ? 1 : 0) * 1) + 6;
            return default;
        }

        /// <summary>
        /// Needs a non-null enumerator, which the check above ensures. It ends with exit 12, the
        /// same value as JoinLeaveFinally, so both branches of the null test meet at one exit.
        /// </summary>
        private static string JoinDisposeEnumerator(ref int state, ref int exit, ref int handler, System.Exception exception, ref System.Text.StringBuilder builder, ref System.Collections.Generic.IEnumerator<string> enumerator, ref string current, System.Collections.Generic.IEnumerable<string> addresses)
        {
            enumerator.Dispose();
            exit = 12;
            return default;
        }

        /// <summary>
        /// Unconditional jump to state 3, with no other side effects.
        /// </summary>
        private static string JoinToLoop(ref int state, ref int exit, ref int handler, System.Exception exception, ref System.Text.StringBuilder builder, ref System.Collections.Generic.IEnumerator<string> enumerator, ref string current, System.Collections.Generic.IEnumerable<string> addresses)
        {
            state = 3;
            return default;
        }

        /// <summary>
        /// Takes the null-enumerator branch and skips Dispose, but reports exit 12 just like the
        /// disposing path.
        /// </summary>
        private static string JoinLeaveFinally(ref int state, ref int exit, ref int handler, System.Exception exception, ref System.Text.StringBuilder builder, ref System.Collections.Generic.IEnumerator<string> enumerator, ref string current, System.Collections.Generic.IEnumerable<string> addresses)
        {
            exit = 12;
            return default;
        }

        /// <summary>
        /// Advancing gives 1*-2+4 = 2 and an exhausted enumerator gives 0*-2+4 = 4. An empty
        /// sequence therefore goes straight to 4 without appending anything.
        /// </summary>
        private static string JoinMoveNext(ref int state, ref int exit, ref int handler, System.Exception exception, ref System.Text.StringBuilder builder, ref System.Collections.Generic.IEnumerator<string> enumerator, ref string current, System.Collections.Generic.IEnumerable<string> addresses)
        {
            state = ((((enumerator.MoveNext()) ? 1 : 0) * -2) + 4);
            return default;
        }

        /// <summary>
        /// Each address gets its own ';' and the step advances the enumerator itself, so the same
        /// 2-or-4 choice as JoinMoveNext follows. A null element concatenates as empty, so {"a",
        /// null, "b"} gives "a;;b;" and then "a;;b".
        /// </summary>
        private static string JoinAppendCurrent(ref int state, ref int exit, ref int handler, System.Exception exception, ref System.Text.StringBuilder builder, ref System.Collections.Generic.IEnumerator<string> enumerator, ref string current, System.Collections.Generic.IEnumerable<string> addresses)
        {
            current = enumerator.Current;
            builder.Append(current + ";");
            state = ((((enumerator.MoveNext()) ? 1 : 0) * -2) + 4);
            return default;
        }

        /// <summary>
        /// Runs once when the type is first touched, before any Join step can run.
        /// </summary>
        static EmailHelper()
        {
            LogAlwaysCursorLeft();
        }
    }

    internal partial class Encryption
    {
        private static nint[] stepTable;

        /// <summary>
        /// Returns string.Empty with exit 0, the same exit DecodeReturn uses, so the caller gets
        /// either the decoded text or "" through one exit value.
        /// </summary>
        private static string DecodeReturnEmpty(ref int state, ref int exit, ref int handler, System.Exception exception, ref string decoded, string encoded)
        {
            string result;
            result = string.Empty;
            exit = 0;
            return result;
        }

        /// <summary>
        /// Writes before it tests the bound, so this step may only follow a check that confirmed
        /// index &lt; bytes.Length. Each byte becomes the char with the same code, 0 to 255. For
        /// bytes {72,105} the text grows "" -&gt; "H" -&gt; "Hi". Then 1*-2+7 = 5 repeats and
        /// 0*-2+7 = 7 ends.
        /// </summary>
        private static string BytesToStringStep(ref int state, ref int exit, ref int handler, ref string text, ref int index, ref char character, byte[] bytes)
        {
            character = (char)bytes[index];
            text = text + character;
            index++;
            state = (((index < bytes.Length) ? 1 : 0) * -2) + 7;
            return default;
        }

        /// <summary>
        /// Returns the filled array with exit 4. For empty text this is a zero-length array.
        /// </summary>
        private static byte[] StringToBytesReturn(ref int state, ref int exit, ref int handler, ref byte[] bytes, ref int index, string text)
        {
            byte[] result;
            result = bytes;
            exit = 4;
            return result;
        }

        /// <summary>
        /// Converts through GetBytes before encoding. If GetBytes maps each char to one byte, "Hi"
        /// gives bytes 0x48 0x69 and then "SGk=".
        /// </summary>
        private static string EncodeBase64(ref int state, ref int exit, ref int handler, string text)
        {
            string result;
            result = System.Convert.ToBase64String(GetBytes(text));
            exit = 0;
            return result;
        }

        /// <summary>
        /// Records exit 2 and handler 11 before decoding is attempted.
        /// </summary>
        private static string DecodeEnterTry(ref int state, ref int exit, ref int handler, System.Exception exception, ref string decoded, string encoded)
        {
            exit = 2;
            handler = 11;
            return default;
        }

        /// <summary>
        /// Invalid Base64, such as a wrong length or stray characters, makes FromBase64String throw
        /// FormatException. In that case neither decoded nor handler changes and handler stays 11.
        /// On success handler moves to 12, so its value shows whether decoding finished.
        /// </summary>
        private static string DecodeBase64(ref int state, ref int exit, ref int handler, System.Exception exception, ref string decoded, string encoded)
        {
            decoded = GetString(System.Convert.FromBase64String(encoded));
            exit = 2;
            handler = 12;
            return default;
        }

        /// <summary>
        /// Like the other step, it writes before testing the bound and relies on a prior check that
        /// index &lt; text.Length. The (byte) cast keeps only the low 8 bits: 'A' (0x41) stays
        /// 0x41, but '€' (U+20AC) becomes 0xAC. Next state is 1 while characters remain and 3 when
        /// done.
        /// </summary>
        private static byte[] StringToBytesStep(ref int state, ref int exit, ref int handler, ref byte[] bytes, ref int index, string text)
        {
            bytes[index] = (byte)text[index];
            index++;
            state = (((index < text.Length) ? 1 : 0) * -2) + 3;
            return default;
        }

        /// <summary>
        /// Allocates one byte per UTF-16 code unit, so the array length always equals text.Length.
        /// A null text throws NullReferenceException here.
        /// </summary>
        private static byte[] StringToBytesStart(ref int state, ref int exit, ref int handler, ref byte[] bytes, ref int index, string text)
        {
            bytes = new byte[text.Length];
            index = 0;
            state = 2;
            return default;
        }

        /// <summary>
        /// Starts from an empty string, so an empty byte array yields "" once the check sends
        /// control to state 7.
        /// </summary>
        private static string BytesToStringStart(ref int state, ref int exit, ref int handler, ref string text, ref int index, ref char character, byte[] bytes)
        {
            text = string.Empty;
            index = 0;
            state = 6;
            return default;
        }

        private static string BytesToStringReturn(ref int state, ref int exit, ref int handler, ref string text, ref int index, ref char character, byte[] bytes)
        {
            string result;
            result = text;
            exit = 0;
            return result;
        }

        /// <summary>
        /// Same test as the tail of BytesToStringStep: 5 while bytes remain and 7 at the end,
        /// covering the first entry, where no byte has been read yet.
        /// </summary>
        private static string BytesToStringCheck(ref int state, ref int exit, ref int handler, ref string text, ref int index, ref char character, byte[] bytes)
        {
            state = (((index < bytes.Length) ? 1 : 0) * -2) + 7;
            return default;
        }

        /// <summary>
        /// Returns the text produced by GetString, which is set only when FromBase64String
        /// succeeded.
        /// </summary>
        private static string DecodeReturn(ref int state, ref int exit, ref int handler, System.Exception exception, ref string decoded, string encoded)
        {
            string result;
            result = decoded;
            exit = 0;
            return result;
        }

        /// <summary>
        /// Gives 1 when index &lt; text.Length and 3 otherwise. For empty text that means 3 at
        /// once, so the write step never touches a zero-length array.
        /// </summary>
        private static byte[] StringToBytesCheck(ref int state, ref int exit, ref int handler, ref byte[] bytes, ref int index, string text)
        {
            state = (((index < text.Length) ? 1 : 0) * -2) + 3;
            return default;
        }

        /// <summary>
        /// The runtime runs this once, before any conversion step of this type runs.
        /// </summary>
        static Encryption()
        {
            TypeHandleGetFileSystemEntries();
        }
    }
}
