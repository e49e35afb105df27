/*
 * Validates a trailing check digit on a string and strips diacritics from text, with each routine
 * split into small step methods that share state through ref parameters. Every step writes the
 * next step number into a, so the order of calls is set by the number each step leaves behind. b
 * and c carry completion codes, and setting b to 0 alongside a return value marks that value as
 * final. The character-value and position-weight lookups follow the same convention, and the
 * check-digit steps combine them into a weighted sum that is compared with the string's last
 * digit.
 */
using System.Diagnostics;
namespace PrinoVex.Helpers;
public partial class IDCheckHelper
{
   /// <summary>
   /// Filled once by the static constructor, so it is ready before any step is looked up.
   /// </summary>
   private static nint[] stepTable;
   static IDCheckHelper() => InitializeStepTable();
   private static int TargetTypeFReplaceable(ref int a, ref int b, ref int c, ref byte d, char e) {
      int next;
      // '<' leads to step 22 and any other character to step 23, because the inner term is 0 for
      // '<' and 1 otherwise.
      next = ((e == '<' ? 1 : 0) + -1) * -1 * 1 + 22;
      a = next;
      int _ = default;
      return _;
   }
   private static int SystemXStandardName(ref int a, ref int b, ref int c, ref int d, int e) {
      int result;
      result = 0;
      b = 0;
      return result;
   }
   private static int getCodebaseBeginInvoke(ref int a, ref int b, ref int c, ref int d, int e) {
      int next, remainder, value;
      // C# keeps the sign of e, so a negative position gives a negative remainder.
      remainder = e % 3;
      d = remainder;
      value = d;
      // Remainders 0, 1 and 2 map to steps 30, 31 and 32. A negative remainder is huge as uint, so
      // the correction cancels value and yields 33.
      next = value - (value - 3) * ((uint)value > 2u ? 1 : 0) + 30;
      a = next;
      int _ = default;
      return _;
   }
   private static int MemberGetAt(ref int a, ref int b, ref int c, ref byte d, char e) {
      int next;
      // Code points below 'a' (97) are rejected via step 21; the rest go to step 19 for the upper
      // bound.
      next = (d < 97 ? 1 : 0) * 2 + 19;
      a = next;
      int _ = default;
      return _;
   }
   private static int IsControlsetYearMonthPattern(ref int a, ref int b, ref int c, ref byte d, char e) {
      int result;
      result = 0;
      b = 0;
      return result;
   }
   private static int RecursiveSafeLsaMemoryHandle(ref int a, ref int b, ref int c, ref byte d, char e) {
      int next;
      // Code points above '9' (57) go on to the letter checks at step 18, and digits reach step
      // 17.
      next = (d > 57 ? 1 : 0) * 1 + 17;
      a = next;
      int _ = default;
      return _;
   }
   private static int TYPEFLAGFHIDDENToLocalTime(ref int a, ref int b, ref int c, ref int d, int e) {
      int result;
      result = 7;
      b = 0;
      return result;
   }
   private static string DangerousGetHandleIsNewCapture(ref int a, ref int b, ref int c, System.Exception d, ref int e, ref int f, ref int g, ref int i, ref string k, ref char n, ref int p, ref int q, ref int s, string t, ref bool u) {
      // On a failed check, the message is traced and the result is marked false. Codes 3/13 set
      // this apart from the normal finish (3/14).
      Trace.WriteLine(d.Message);
      u = false;
      b = 3;
      c = 13;
      return default;
   }
   private static int IsInheritedTypeName(ref int a, ref int b, ref int c, ref byte d, char e) {
      int result;
      // -1 marks a character that is neither a digit nor a lowercase letter.
      result = -1;
      b = 0;
      return result;
   }
   private static string SorterObjectArrayStreamWriterBufferedDataLost(ref int a, ref int b, ref int c, System.Exception d, ref int e, ref int f, ref int g, ref int i, ref string k, ref char n, ref int p, ref int q, ref int s, string t, ref bool u) {
      // The last character is the expected check digit, and int.Parse throws FormatException if it
      // is not a digit.
      n = t[t.Length - 1];
      p = int.Parse(n.ToString());
      // q and s split the sum into tens and units, so s is its last digit: a sum of 47 gives q = 4
      // and s = 7, and a trailing '7' sets u to true.
      q = f / 10;
      s = f - q * 10;
      u = p == s;
      // k keeps the payload without its check digit.
      k = t.Substring(0, t.Length - 1);
      b = 3;
      c = 14;
      return default;
   }
   private static int getOptionalCalendarsIsPathRooted(ref int a, ref int b, ref int c, ref int d, int e) {
      int result;
      result = 1;
      b = 0;
      return result;
   }
   private static string OpCodeValuesgetPrivateBinPathProbe(ref int a, ref int b, ref int c, System.Exception d, ref int e, ref int f, ref int g, ref int i, ref string k, ref char n, ref int p, ref int q, ref int s, string t, ref bool u) {
      // On the invalid-character path the check fails and no payload is kept.
      u = false;
      k = string.Empty;
      b = 3;
      c = 14;
      return default;
   }
   private static string ProcessingExclusiveTaskChannel(ref int a, ref int b, ref int c, ref System.Text.StringBuilder d, ref char[] e, ref int f, ref char g, string i) {
      d.Append(g);
      f++;
      // Loops back to step 1 while characters remain, otherwise goes to step 5.
      a = (f < e.Length ? 1 : 0) * -4 + 5;
      return default;
   }
   private static string MiddayInTypeCustomCountFlag(ref int a, ref int b, ref int c, ref System.Text.StringBuilder d, ref char[] e, ref int f, ref char g, string i) {
      a = (f < e.Length ? 1 : 0) * -4 + 5;
      return default;
   }
   private static string TypeNameGetView(ref int a, ref int b, ref int c, System.Exception d, ref int e, ref int f, ref int g, ref int i, ref string k, ref char n, ref int p, ref int q, ref int s, string t, ref bool u) {
      // A value of -1 routes to step 8, and any valid value to step 9.
      i = GetCheckInt(t[g]);
      a = ((-1 == i ? 1 : 0) + -1) * -1 * 1 + 8;
      return default;
   }
   private static string CopyToBinaryReader(ref int a, ref int b, ref int c, System.Exception d, ref int e, ref int f, ref int g, ref int i, ref string k, ref char n, ref int p, ref int q, ref int s, string t, ref bool u) {
      // Adds the value times the weight for the running position, then advances both the position
      // and the index.
      f += i * GetCheckWeight(e);
      e++;
      g++;
      // Continues at step 7 while g is before the last character, which is left out of the sum;
      // otherwise goes to step 11.
      a = (g < t.Length - 1 ? 1 : 0) * -4 + 11;
      return default;
   }
   private static int AssemblyBuilderDataReadOnlyDictionary(ref int a, ref int b, ref int c, ref byte d, char e) {
      int result;
      // Lowercase letters map after the digits: 'a' gives 10, 'c' gives 12 and 'z' gives 35.
      result = d - 97 + 10;
      b = 0;
      return result;
   }
   private static int getEndOffsetChangeId(ref int a, ref int b, ref int c, ref int d, int e) {
      int result;
      result = 3;
      b = 0;
      return result;
   }
   private static string OriginPortIReference(ref int a, ref int b, ref int c, System.Exception d, ref int e, ref int f, ref int g, ref int i, ref string k, ref char n, ref int p, ref int q, ref int s, string t, ref bool u) {
      // The weight position starts at 1, while the sum and index start at 0.
      e = 1;
      f = 0;
      g = 0;
      a = 10;
      return default;
   }
   private static string getElementIndexReadLineAsync(ref int a, ref int b, ref int c, System.Exception d, ref int e, ref int f, ref int g, ref int i, ref string k, ref char n, ref int p, ref int q, ref int s, string t, ref bool u) {
      b = 0;
      return string.Empty;
   }
   private static string SetMethodBodygetWrappedException(ref int a, ref int b, ref int c, ref System.Text.StringBuilder d, ref char[] e, ref int f, ref char g, string i) {
      // Skips the current character without appending it.
      f++;
      a = (f < e.Length ? 1 : 0) * -4 + 5;
      return default;
   }
   private static int SafeArrayWINFINDDATA(ref int a, ref int b, ref int c, ref int d, int e) {
      a = 29;
      return default;
   }
   private static int ClaimsPrincipalCLSCompliantAttribute(ref int a, ref int b, ref int c, ref byte d, char e) {
      int next;
      // Code points above 'z' (122) are rejected via step 21; otherwise step 20 converts the
      // letter.
      next = (d > 122 ? 1 : 0) * 1 + 20;
      a = next;
      int _ = default;
      return _;
   }
   private static string KeySpecpermissionSetID(ref int a, ref int b, ref int c, System.Exception d, ref int e, ref int f, ref int g, ref int i, ref string k, ref char n, ref int p, ref int q, ref int s, string t, ref bool u) {
      a = (g < t.Length - 1 ? 1 : 0) * -4 + 11;
      return default;
   }
   private static string RegularsetCurrentDirectory(ref int a, ref int b, ref int c, ref System.Text.StringBuilder d, ref char[] e, ref int f, ref char g, string i) {
      // Umlaut handling runs first. FormD then splits the remaining accented letters into a base
      // letter and a combining mark, e.g. 'é' into 'e' and U+0301.
      string text = new UmlautConverter(i).RemoveDiacritics();
      d = new System.Text.StringBuilder();
      e = text.Normalize(System.Text.NormalizationForm.FormD).ToCharArray();
      f = 0;
      a = 4;
      return default;
   }
   private static string SuppressChangeTypeSTOREASSEMBLYFILESTATUSFLAGS(ref int a, ref int b, ref int c, System.Exception d, ref int e, ref int f, ref int g, ref int i, ref string k, ref char n, ref int p, ref int q, ref int s, string t, ref bool u) {
      // Returns k as final, which holds the stripped payload, or empty after an invalid character.
      b = 0;
      return k;
   }
   private static int IIteratorgetIsSystemAclCanonical(ref int a, ref int b, ref int c, ref byte d, char e) {
      int result;
      // '0' to '9' map to 0 to 9, e.g. '7' (55) gives 7.
      result = d - 48;
      b = 0;
      return result;
   }
   private static string GetILAsByteArraygetProperty(ref int a, ref int b, ref int c, ref System.Text.StringBuilder d, ref char[] e, ref int f, ref char g, string i) {
      g = e[f];
      // Nonspacing marks go to step 3 and other characters to step 2.
      a = (System.Globalization.CharUnicodeInfo.GetUnicodeCategory(g) == System.Globalization.UnicodeCategory.NonSpacingMark ? 1 : 0) * 1 + 2;
      return default;
   }
   private static int IMessageSinkIServerChannelSink(ref int a, ref int b, ref int c, ref byte d, char e) {
      d = (byte)e;
      // Stores the code point in d for the range checks. Anything below '0' (48) goes to step 18,
      // and the rest to step 16.
      a = (d < 48 ? 1 : 0) * 2 + 16;
      int _ = default;
      return _;
   }
   private static string SoapTimeCopy(ref int a, ref int b, ref int c, ref System.Text.StringBuilder d, ref char[] e, ref int f, ref char g, string i) {
      // No recomposition is done, so the text stays decomposed, minus its marks.
      string text = d.ToString();
      b = 6;
      return text;
   }
}
