/*
 * Reads an identity document for the enrollment page as a chain of static step methods inside the
 * IAsyncStateMachine struct fv. All the steps share one set of ref locals (the rows, dates, name
 * lists, counters and result) along with the page's _IdCardDataModel and _PageViewModel. Each step
 * does one piece of work and then either names its successor in nextBlock or ends its path through
 * exitBlock, sometimes with resumeBlock as well. Branch targets are computed as a base number plus
 * a 0 or 1 condition value times a step. Along the way the steps check the image aspect ratio and
 * the image details list, fetch three rows with GetMcrRow, branch on the first document code
 * letter, and parse the expiry date, nationality and names. A run ends either with result true and
 * the fields copied to the view model, or with Validity set to not_valid and result false.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Maui.Controls;
using Microsoft.Extensions.Logging;
using PrinoVex.Models;
using PrinoVex.ViewModels;

namespace PrinoVex.Views;

public partial class EnrollMatchShooterPage : global::Microsoft.Maui.Controls.ContentPage
{
    private partial struct fv : global::System.Runtime.CompilerServices.IAsyncStateMachine
    {
        /// <summary>
        /// Ends its path by setting exitBlock to 58 and changes nothing else, so result and every
        /// parsed value keep whatever earlier steps stored in them.
        /// </summary>
        private static void getDisplayNameLoadWithPartialName(
            ref int nextBlock,
            ref int exitBlock,
            ref int resumeBlock,
            global::System.Exception exception,
            ref int state,
            ref global::PrinoVex.Views.EnrollMatchShooterPage page,
            ref double expectedAspectRatio,
            ref bool result,
            ref int attempt,
            ref int documentCount,
            ref string firstRow,
            ref string secondRow,
            ref string thirdRow,
            ref global::System.Collections.Generic.List<string> documentCodes,
            ref int lineNumber,
            ref global::System.Collections.Generic.IEnumerator<string> lines,
            ref string line,
            ref global::System.DateTime birthDate,
            ref global::System.DateTime expiryDate,
            ref int nameSeparatorIndex,
            ref global::System.Collections.Generic.List<string> surnames,
            ref global::System.Collections.Generic.List<string> givenNames,
            ref int givenNameIndex,
            ref char initial,
            ref int index,
            ref global::System.DateTime date,
            ref global::System.Exception caughtException,
            ref global::PrinoVex.Views.EnrollMatchShooterPage.fv machine)
            => exitBlock = 58;

        /// <summary>
        /// Starts a new read pass. It counts the attempt, then loads rows 1 to 3 for
        /// page._countryCode through GetMcrRow into firstRow, secondRow and thirdRow, which later
        /// steps slice at fixed offsets.
        /// </summary>
        private static void GetGetMethodAddSentinel(
            ref int nextBlock,
            ref int exitBlock,
            ref int resumeBlock,
            global::System.Exception exception,
            ref int state,
            ref global::PrinoVex.Views.EnrollMatchShooterPage page,
            ref double expectedAspectRatio,
            ref bool result,
            ref int attempt,
            ref int documentCount,
            ref string firstRow,
            ref string secondRow,
            ref string thirdRow,
            ref global::System.Collections.Generic.List<string> documentCodes,
            ref int lineNumber,
            ref global::System.Collections.Generic.IEnumerator<string> lines,
            ref string line,
            ref global::System.DateTime birthDate,
            ref global::System.DateTime expiryDate,
            ref int nameSeparatorIndex,
            ref global::System.Collections.Generic.List<string> surnames,
            ref global::System.Collections.Generic.List<string> givenNames,
            ref int givenNameIndex,
            ref char initial,
            ref int index,
            ref global::System.DateTime date,
            ref global::System.Exception caughtException,
            ref global::PrinoVex.Views.EnrollMatchShooterPage.fv machine)
        {
            // The attempt increment is the only difference from
            // HashElementTransformMetadataIsolatedStorageFilePermissionAttribute, which makes the
            // same three GetMcrRow calls, so a pass entered here counts as one more try.
            var nextAttempt = attempt + 1;
            attempt = nextAttempt;
            // Rows are fetched in the order 1, 2, 3, and each call overwrites its variable, so
            // rows from an earlier attempt are never mixed with rows from this one.
            var row1 = page.GetMcrRow(page._countryCode, 1);
            firstRow = row1;
            var row2 = page.GetMcrRow(page._countryCode, 2);
            secondRow = row2;
            var row3 = page.GetMcrRow(page._countryCode, 3);
            thirdRow = row3;
            // Only the first row's length is tested. With a 30-character firstRow the target is
            // 1*1+10 = 11; with any other length, including an empty row, it is 0+10 = 10. If
            // GetMcrRow hands back null, reading Length throws NullReferenceException.
            var target = (30 == firstRow.Length ? 1 : 0) * 1 + 10;
            nextBlock = target;
        }

        /// <summary>
        /// A failure ending: it marks the card model not valid, sets result to false, and leaves
        /// through exit 60 with resume 53.
        /// </summary>
        private static void StandardSecureStringToCoTaskMemAnsi(
            ref int nextBlock,
            ref int exitBlock,
            ref int resumeBlock,
            global::System.Exception exception,
            ref int state,
            ref global::PrinoVex.Views.EnrollMatchShooterPage page,
            ref double expectedAspectRatio,
            ref bool result,
            ref int attempt,
            ref int documentCount,
            ref string firstRow,
            ref string secondRow,
            ref string thirdRow,
            ref global::System.Collections.Generic.List<string> documentCodes,
            ref int lineNumber,
            ref global::System.Collections.Generic.IEnumerator<string> lines,
            ref string line,
            ref global::System.DateTime birthDate,
            ref global::System.DateTime expiryDate,
            ref int nameSeparatorIndex,
            ref global::System.Collections.Generic.List<string> surnames,
            ref global::System.Collections.Generic.List<string> givenNames,
            ref int givenNameIndex,
            ref char initial,
            ref int index,
            ref global::System.DateTime date,
            ref global::System.Exception caughtException,
            ref global::PrinoVex.Views.EnrollMatchShooterPage.fv machine)
        {
            // Validity is set to not_valid alongside result, so both the model and the returned
            // bool report the failure on this path.
            page._IdCardDataModel.Validity = global::PrinoVex.Models.IdCardDataModel.eValidity.not_valid;
            var valid = false;
            result = valid;
            // HEBREWCommonPrograms and ConcreteFormattableStringTicksPerSecond use this same 60/53
            // pair, so passing and failing runs leave by the same route and differ only in result
            // and Validity.
            exitBlock = 60;
            resumeBlock = 53;
        }

        /// <summary>
        /// Chooses between a logging and a non-logging variant of the next step, based on whether
        /// the page logger accepts Information.
        /// </summary>
        private static void DeclaredMembersDecoderNLS(
            ref int nextBlock,
            ref int exitBlock,
            ref int resumeBlock,
            global::System.Exception exception,
            ref int state,
            ref global::PrinoVex.Views.EnrollMatchShooterPage page,
            ref double expectedAspectRatio,
            ref bool result,
            ref int attempt,
            ref int documentCount,
            ref string firstRow,
            ref string secondRow,
            ref string thirdRow,
            ref global::System.Collections.Generic.List<string> documentCodes,
            ref int lineNumber,
            ref global::System.Collections.Generic.IEnumerator<string> lines,
            ref string line,
            ref global::System.DateTime birthDate,
            ref global::System.DateTime expiryDate,
            ref int nameSeparatorIndex,
            ref global::System.Collections.Generic.List<string> surnames,
            ref global::System.Collections.Generic.List<string> givenNames,
            ref int givenNameIndex,
            ref char initial,
            ref int index,
            ref global::System.DateTime date,
            ref global::System.Exception caughtException,
            ref global::PrinoVex.Views.EnrollMatchShooterPage.fv machine)
        {
            var logEnabled = page._Log.IsEnabled(global::Microsoft.Extensions.Logging.LogLevel.Information);
            // With Information enabled the target is (0)*1+47 = 47; with it disabled the target is
            // 1*1+47 = 48.
            var target = (logEnabled ? 0 : 1) * 1 + 47;
            nextBlock = target;
        }

        /// <summary>
        /// Passes the IAsyncStateMachine it is given to machine.dlz.SetStateMachine and ends with
        /// exitBlock 0. It touches none of the page or parse state.
        /// </summary>
        private static void FilterNamePropertiesToTest(
            ref int nextBlock,
            ref int exitBlock,
            ref int resumeBlock,
            ref global::PrinoVex.Views.EnrollMatchShooterPage.fv machine,
            global::System.Runtime.CompilerServices.IAsyncStateMachine stateMachine)
        {
            machine.dlz.SetStateMachine(stateMachine);
            exitBlock = 0;
        }

        /// <summary>
        /// Begins a read. It resets the attempt counter and checks whether the image details list
        /// holds the entry "identity document".
        /// </summary>
        private static void getNamespaceNameSerializationMonkey(
            ref int nextBlock,
            ref int exitBlock,
            ref int resumeBlock,
            global::System.Exception exception,
            ref int state,
            ref global::PrinoVex.Views.EnrollMatchShooterPage page,
            ref double expectedAspectRatio,
            ref bool result,
            ref int attempt,
            ref int documentCount,
            ref string firstRow,
            ref string secondRow,
            ref string thirdRow,
            ref global::System.Collections.Generic.List<string> documentCodes,
            ref int lineNumber,
            ref global::System.Collections.Generic.IEnumerator<string> lines,
            ref string line,
            ref global::System.DateTime birthDate,
            ref global::System.DateTime expiryDate,
            ref int nameSeparatorIndex,
            ref global::System.Collections.Generic.List<string> surnames,
            ref global::System.Collections.Generic.List<string> givenNames,
            ref int givenNameIndex,
            ref char initial,
            ref int index,
            ref global::System.DateTime date,
            ref global::System.Exception caughtException,
            ref global::PrinoVex.Views.EnrollMatchShooterPage.fv machine)
        {
            // attempt restarts at 0 here and is raised by the row-loading and counting steps, so
            // it counts tries within one run of the machine.
            var firstAttempt = 0;
            attempt = firstAttempt;
            // The match is on the exact text "identity document". If the entry is present, missing
            // is 0 and the target is 0*1+4 = 4; if it is absent, missing is 1 and the target is 5.
            var missing = (global::System.Linq.Enumerable.Contains(page._PageViewModel.ID_ImageDetailsList, "identity document") ? 0 : 1);
            var target = missing * 1 + 4;
            nextBlock = target;
        }

        /// <summary>
        /// One step of the line loop: it copies lines.Current into line and then routes to the
        /// logging or the quiet handler.
        /// </summary>
        private static void getDaylightTransitionEndIFieldInfo(
            ref int nextBlock,
            ref int exitBlock,
            ref int resumeBlock,
            global::System.Exception exception,
            ref int state,
            ref global::PrinoVex.Views.EnrollMatchShooterPage page,
            ref double expectedAspectRatio,
            ref bool result,
            ref int attempt,
            ref int documentCount,
            ref string firstRow,
            ref string secondRow,
            ref string thirdRow,
            ref global::System.Collections.Generic.List<string> documentCodes,
            ref int lineNumber,
            ref global::System.Collections.Generic.IEnumerator<string> lines,
            ref string line,
            ref global::System.DateTime birthDate,
            ref global::System.DateTime expiryDate,
            ref int nameSeparatorIndex,
            ref global::System.Collections.Generic.List<string> surnames,
            ref global::System.Collections.Generic.List<string> givenNames,
            ref int givenNameIndex,
            ref char initial,
            ref int index,
            ref global::System.DateTime date,
            ref global::System.Exception caughtException,
            ref global::PrinoVex.Views.EnrollMatchShooterPage.fv machine)
        {
            // Current is read here, after a MoveNext made in another step. IEnumerator leaves
            // Current undefined before the first MoveNext and after MoveNext has returned false.
            var current = lines.Current;
            line = current;
            var logEnabled = page._Log.IsEnabled(global::Microsoft.Extensions.Logging.LogLevel.Information);
            // With logging on the target is 0+18 = 18; with it off the target is 1+18 = 19.
            // NumberBufferBytesgetDriveType and ManageVolumeServicePackMinor both advance
            // lineNumber and call MoveNext the same way, so the number of loop passes does not
            // depend on the log level.
            var target = (logEnabled ? 0 : 1) * 1 + 18;
            nextBlock = target;
        }

        /// <summary>
        /// Loads rows 1 to 3 without counting an attempt. Apart from that it is identical to
        /// GetGetMethodAddSentinel, and it ends on the same 30-character test of firstRow.
        /// </summary>
        private static void HashElementTransformMetadataIsolatedStorageFilePermissionAttribute(
            ref int nextBlock,
            ref int exitBlock,
            ref int resumeBlock,
            global::System.Exception exception,
            ref int state,
            ref global::PrinoVex.Views.EnrollMatchShooterPage page,
            ref double expectedAspectRatio,
            ref bool result,
            ref int attempt,
            ref int documentCount,
            ref string firstRow,
            ref string secondRow,
            ref string thirdRow,
            ref global::System.Collections.Generic.List<string> documentCodes,
            ref int lineNumber,
            ref global::System.Collections.Generic.IEnumerator<string> lines,
            ref string line,
            ref global::System.DateTime birthDate,
            ref global::System.DateTime expiryDate,
            ref int nameSeparatorIndex,
            ref global::System.Collections.Generic.List<string> surnames,
            ref global::System.Collections.Generic.List<string> givenNames,
            ref int givenNameIndex,
            ref char initial,
            ref int index,
            ref global::System.DateTime date,
            ref global::System.Exception caughtException,
            ref global::PrinoVex.Views.EnrollMatchShooterPage.fv machine)
        {
            var row1 = page.GetMcrRow(page._countryCode, 1);
            firstRow = row1;
            var row2 = page.GetMcrRow(page._countryCode, 2);
            secondRow = row2;
            var row3 = page.GetMcrRow(page._countryCode, 3);
            thirdRow = row3;
            // A firstRow of length 30 gives 11; lengths such as 0, 29 or 44 give 10. secondRow and
            // thirdRow are not length-checked here. Later steps call Substring(8, 7) and
            // Substring(15, 3) on secondRow and slice thirdRow, and these throw
            // ArgumentOutOfRangeException when a row is too short.
            var target = (30 == firstRow.Length ? 1 : 0) * 1 + 10;
            nextBlock = target;
        }

        /// <summary>
        /// Ends with exitBlock 55, the same exit DisplayNameDefaultRoleClaimType takes. Unlike that
        /// step, it neither writes machine.dly nor calls SetResult.
        /// </summary>
        private static void GetAllImplTypeCustDataCMSSECTIONIDASSEMBLYREQUESTSECTION(
            ref int nextBlock,
            ref int exitBlock,
            ref int resumeBlock,
            global::System.Exception exception,
            ref int state,
            ref global::PrinoVex.Views.EnrollMatchShooterPage page,
            ref double expectedAspectRatio,
            ref bool result,
            ref int attempt,
            ref int documentCount,
            ref string firstRow,
            ref string secondRow,
            ref string thirdRow,
            ref global::System.Collections.Generic.List<string> documentCodes,
            ref int lineNumber,
            ref global::System.Collections.Generic.IEnumerator<string> lines,
            ref string line,
            ref global::System.DateTime birthDate,
            ref global::System.DateTime expiryDate,
            ref int nameSeparatorIndex,
            ref global::System.Collections.Generic.List<string> surnames,
            ref global::System.Collections.Generic.List<string> givenNames,
            ref int givenNameIndex,
            ref char initial,
            ref int index,
            ref global::System.DateTime date,
            ref global::System.Exception caughtException,
            ref global::PrinoVex.Views.EnrollMatchShooterPage.fv machine)
            => exitBlock = 55;

        /// <summary>
        /// Branches only on the sign of state and changes no shared value.
        /// </summary>
        private static void RemotingTimeoutExceptionsetXmlElementName(
            ref int nextBlock,
            ref int exitBlock,
            ref int resumeBlock,
            global::System.Exception exception,
            ref int state,
            ref global::PrinoVex.Views.EnrollMatchShooterPage page,
            ref double expectedAspectRatio,
            ref bool result,
            ref int attempt,
            ref int documentCount,
            ref string firstRow,
            ref string secondRow,
            ref string thirdRow,
            ref global::System.Collections.Generic.List<string> documentCodes,
            ref int lineNumber,
            ref global::System.Collections.Generic.IEnumerator<string> lines,
            ref string line,
            ref global::System.DateTime birthDate,
            ref global::System.DateTime expiryDate,
            ref int nameSeparatorIndex,
            ref global::System.Collections.Generic.List<string> surnames,
            ref global::System.Collections.Generic.List<string> givenNames,
            ref int givenNameIndex,
            ref char initial,
            ref int index,
            ref global::System.DateTime date,
            ref global::System.Exception caughtException,
            ref global::PrinoVex.Views.EnrollMatchShooterPage.fv machine)
        {
            // With state -1 the target is ((1)+-1)*-1*2+23 = 23. With state 0 or above it is
            // ((0)+-1)*-1*2+23 = 25.
            var target = ((state < 0 ? 1 : 0) + -1) * -1 * 2 + 23;
            nextBlock = target;
        }

        /// <summary>
        /// Completes the machine. It stores -2 in machine.dly, hands the shared result bool to
        /// machine.dlz.SetResult, and exits through 55.
        /// </summary>
        private static void DisplayNameDefaultRoleClaimType(
            ref int nextBlock,
            ref int exitBlock,
            ref int resumeBlock,
            global::System.Exception exception,
            ref int state,
            ref global::PrinoVex.Views.EnrollMatchShooterPage page,
            ref double expectedAspectRatio,
            ref bool result,
            ref int attempt,
            ref int documentCount,
            ref string firstRow,
            ref string secondRow,
            ref string thirdRow,
            ref global::System.Collections.Generic.List<string> documentCodes,
            ref int lineNumber,
            ref global::System.Collections.Generic.IEnumerator<string> lines,
            ref string line,
            ref global::System.DateTime birthDate,
            ref global::System.DateTime expiryDate,
            ref int nameSeparatorIndex,
            ref global::System.Collections.Generic.List<string> surnames,
            ref global::System.Collections.Generic.List<string> givenNames,
            ref int givenNameIndex,
            ref char initial,
            ref int index,
            ref global::System.DateTime date,
            ref global::System.Exception caughtException,
            ref global::PrinoVex.Views.EnrollMatchShooterPage.fv machine)
        {
            machine.dly = -2;
            // result here is whatever the last ending step stored: true from HEBREWCommonPrograms
            // or ConcreteFormattableStringTicksPerSecond, or false from one of the not_valid
            // endings.
            machine.dlz.SetResult(result);
            exitBlock = 55;
        }

        /// <summary>
        /// Checks whether the lines enumerator reference has been set.
        /// </summary>
        private static void LogMessagegetRaiseMethod(
            ref int nextBlock,
            ref int exitBlock,
            ref int resumeBlock,
            global::System.Exception exception,
            ref int state,
            ref global::PrinoVex.Views.EnrollMatchShooterPage page,
            ref double expectedAspectRatio,
            ref bool result,
            ref int attempt,
            ref int documentCount,
            ref string firstRow,
            ref string secondRow,
            ref string thirdRow,
            ref global::System.Collections.Generic.List<string> documentCodes,
            ref int lineNumber,
            ref global::System.Collections.Generic.IEnumerator<string> lines,
            ref string line,
            ref global::System.DateTime birthDate,
            ref global::System.DateTime expiryDate,
            ref int nameSeparatorIndex,
            ref global::System.Collections.Generic.List<string> surnames,
            ref global::System.Collections.Generic.List<string> givenNames,
            ref int givenNameIndex,
            ref char initial,
            ref int index,
            ref global::System.DateTime date,
            ref global::System.Exception caughtException,
            ref global::PrinoVex.Views.EnrollMatchShooterPage.fv machine)
        {
            // If lines is set the target is 0*1+24 = 24; if it is null the target is 25. Only the
            // reference is tested, so an enumerator with no items still goes to 24.
            var missing = ((lines != null) ? 0 : 1);
            var target = missing * 1 + 24;
            nextBlock = target;
        }

        /// <summary>
        /// One pass of the given-name loop. It appends the current name's first letter and a dot to
        /// Initials, appends the whole name and a space to FirstName, then advances givenNameIndex.
        /// </summary>
        private static void GetComObjectDataCanceled(
            ref int nextBlock,
            ref int exitBlock,
            ref int resumeBlock,
            global::System.Exception exception,
            ref int state,
            ref global::PrinoVex.Views.EnrollMatchShooterPage page,
            ref double expectedAspectRatio,
            ref bool result,
            ref int attempt,
            ref int documentCount,
            ref string firstRow,
            ref string secondRow,
            ref string thirdRow,
            ref global::System.Collections.Generic.List<string> documentCodes,
            ref int lineNumber,
            ref global::System.Collections.Generic.IEnumerator<string> lines,
            ref string line,
            ref global::System.DateTime birthDate,
            ref global::System.DateTime expiryDate,
            ref int nameSeparatorIndex,
            ref global::System.Collections.Generic.List<string> surnames,
            ref global::System.Collections.Generic.List<string> givenNames,
            ref int givenNameIndex,
            ref char initial,
            ref int index,
            ref global::System.DateTime date,
            ref global::System.Exception caughtException,
            ref global::PrinoVex.Views.EnrollMatchShooterPage.fv machine)
        {
            var cardData = page._IdCardDataModel;
            var initials = cardData.Initials;
            // Leading spaces are trimmed before character 0 is taken, so " PAUL" yields 'P'. An
            // entry that is empty or all spaces would make ElementAt(0) throw
            // ArgumentOutOfRangeException, so each entry reaching this loop needs a non-space
            // character.
            var firstLetter = global::System.Linq.Enumerable.ElementAt(global::System.Linq.Enumerable.ElementAt(givenNames, givenNameIndex).TrimStart(' '), 0);
            initial = firstLetter;
            // With Initials empty and names ["JOHN", "PAUL"], Initials becomes "J." after the
            // first pass and "J.P." after the second. String.Concat treats a null Initials as
            // empty, so a null start gives the same result.
            cardData.Initials = global::System.String.Concat(initials, initial.ToString(), ".");
            var model = page._IdCardDataModel;
            // Every name is followed by a space, so FirstName ends with a trailing space, giving
            // "JOHN PAUL " for the example above. Initials and FirstName are appended to rather
            // than assigned, so they keep whatever they held before the loop.
            model.FirstName = model.FirstName + global::System.Linq.Enumerable.ElementAt(givenNames, givenNameIndex).TrimStart(' ') + " ";
            var nextIndex = givenNameIndex + 1;
            givenNameIndex = nextIndex;
            // After incrementing to 1 with Count 2, the test 1 < 2 gives 1*-2+42 = 40 for another
            // pass. At index 2 the test 2 < 2 is false, giving 0+42 = 42 and ending the loop.
            var target = ((givenNameIndex < givenNames.Count) ? 1 : 0) * -2 + 42;
            nextBlock = target;
        }

        /// <summary>
        /// A loop test only. It uses the same condition and targets as the end of
        /// GetComObjectDataCanceled and changes neither the index nor the model.
        /// </summary>
        private static void DefineGlobalMethodFilter(
            ref int nextBlock,
            ref int exitBlock,
            ref int resumeBlock,
            global::System.Exception exception,
            ref int state,
            ref global::PrinoVex.Views.EnrollMatchShooterPage page,
            ref double expectedAspectRatio,
            ref bool result,
            ref int attempt,
            ref int documentCount,
            ref string firstRow,
            ref string secondRow,
            ref string thirdRow,
            ref global::System.Collections.Generic.List<string> documentCodes,
            ref int lineNumber,
            ref global::System.Collections.Generic.IEnumerator<string> lines,
            ref string line,
            ref global::System.DateTime birthDate,
            ref global::System.DateTime expiryDate,
            ref int nameSeparatorIndex,
            ref global::System.Collections.Generic.List<string> surnames,
            ref global::System.Collections.Generic.List<string> givenNames,
            ref int givenNameIndex,
            ref char initial,
            ref int index,
            ref global::System.DateTime date,
            ref global::System.Exception caughtException,
            ref global::PrinoVex.Views.EnrollMatchShooterPage.fv machine)
        {
            // givenNameIndex 0 with three names gives 1*-2+42 = 40; with no names left after
            // filtering it gives 42.
            var target = ((givenNameIndex < givenNames.Count) ? 1 : 0) * -2 + 42;
            nextBlock = target;
        }

        /// <summary>
        /// A failure ending with the same three effects as StandardSecureStringToCoTaskMemAnsi:
        /// Validity not_valid, result false, then exit 60 with resume 53.
        /// </summary>
        private static void GetLoadedModulesCurrentManagedThreadId(
            ref int nextBlock,
            ref int exitBlock,
            ref int resumeBlock,
            global::System.Exception exception,
            ref int state,
            ref global::PrinoVex.Views.EnrollMatchShooterPage page,
            ref double expectedAspectRatio,
            ref bool result,
            ref int attempt,
            ref int documentCount,
            ref string firstRow,
            ref string secondRow,
            ref string thirdRow,
            ref global::System.Collections.Generic.List<string> documentCodes,
            ref int lineNumber,
            ref global::System.Collections.Generic.IEnumerator<string> lines,
            ref string line,
            ref global::System.DateTime birthDate,
            ref global::System.DateTime expiryDate,
            ref int nameSeparatorIndex,
            ref global::System.Collections.Generic.List<string> surnames,
            ref global::System.Collections.Generic.List<string> givenNames,
            ref int givenNameIndex,
            ref char initial,
            ref int index,
            ref global::System.DateTime date,
            ref global::System.Exception caughtException,
            ref global::PrinoVex.Views.EnrollMatchShooterPage.fv machine)
        {
            page._IdCardDataModel.Validity = global::PrinoVex.Models.IdCardDataModel.eValidity.not_valid;
            var valid = false;
            result = valid;
            exitBlock = 60;
            resumeBlock = 53;
        }

        /// <summary>
        /// Parses the expiry date from secondRow and branches on whether GetDoE accepts it.
        /// </summary>
        private static void UnregistergetKeepAlive(
            ref int nextBlock,
            ref int exitBlock,
            ref int resumeBlock,
            global::System.Exception exception,
            ref int state,
            ref global::PrinoVex.Views.EnrollMatchShooterPage page,
            ref double expectedAspectRatio,
            ref bool result,
            ref int attempt,
            ref int documentCount,
            ref string firstRow,
            ref string secondRow,
            ref string thirdRow,
            ref global::System.Collections.Generic.List<string> documentCodes,
            ref int lineNumber,
            ref global::System.Collections.Generic.IEnumerator<string> lines,
            ref string line,
            ref global::System.DateTime birthDate,
            ref global::System.DateTime expiryDate,
            ref int nameSeparatorIndex,
            ref global::System.Collections.Generic.List<string> surnames,
            ref global::System.Collections.Generic.List<string> givenNames,
            ref int givenNameIndex,
            ref char initial,
            ref int index,
            ref global::System.DateTime date,
            ref global::System.Exception caughtException,
            ref global::PrinoVex.Views.EnrollMatchShooterPage.fv machine)
        {
            // Passes GetDoE the seven characters at indexes 8 to 14 of secondRow, so secondRow
            // must be at least 15 long or Substring throws. Success gives 1*1+38 = 39 and failure
            // gives 38. expiryDate receives GetDoE's out value on both branches.
            var target = (page.GetDoE(secondRow.Substring(8, 7), out expiryDate) ? 1 : 0) * 1 + 38;
            nextBlock = target;
        }

        /// <summary>
        /// Branches on whether the first document code is "i".
        /// </summary>
        private static void CopyrightPropagateOutParameters(
            ref int nextBlock,
            ref int exitBlock,
            ref int resumeBlock,
            global::System.Exception exception,
            ref int state,
            ref global::PrinoVex.Views.EnrollMatchShooterPage page,
            ref double expectedAspectRatio,
            ref bool result,
            ref int attempt,
            ref int documentCount,
            ref string firstRow,
            ref string secondRow,
            ref string thirdRow,
            ref global::System.Collections.Generic.List<string> documentCodes,
            ref int lineNumber,
            ref global::System.Collections.Generic.IEnumerator<string> lines,
            ref string line,
            ref global::System.DateTime birthDate,
            ref global::System.DateTime expiryDate,
            ref int nameSeparatorIndex,
            ref global::System.Collections.Generic.List<string> surnames,
            ref global::System.Collections.Generic.List<string> givenNames,
            ref int givenNameIndex,
            ref char initial,
            ref int index,
            ref global::System.DateTime date,
            ref global::System.Exception caughtException,
            ref global::PrinoVex.Views.EnrollMatchShooterPage.fv machine)
        {
            // String.CompareTo compares using the current culture and is case-sensitive, so "i"
            // gives 0 and target 31, while "I" or "id" give a nonzero result and target 32. An
            // empty documentCodes makes ElementAt(0) throw ArgumentOutOfRangeException.
            var notIdentityCard = ((global::System.Linq.Enumerable.ElementAt(documentCodes, 0).CompareTo("i") == 0) ? 0 : 1);
            var target = notIdentityCard * 1 + 31;
            nextBlock = target;
        }

        /// <summary>
        /// Writes the placeholder "n.a." into Sex, then runs the same expiry parse as
        /// UnregistergetKeepAlive, so both paths meet again at 38 or 39.
        /// </summary>
        private static void SetGlobalResourceContextDefaultCultureVisibleOnly(
            ref int nextBlock,
            ref int exitBlock,
            ref int resumeBlock,
            global::System.Exception exception,
            ref int state,
            ref global::PrinoVex.Views.EnrollMatchShooterPage page,
            ref double expectedAspectRatio,
            ref bool result,
            ref int attempt,
            ref int documentCount,
            ref string firstRow,
            ref string secondRow,
            ref string thirdRow,
            ref global::System.Collections.Generic.List<string> documentCodes,
            ref int lineNumber,
            ref global::System.Collections.Generic.IEnumerator<string> lines,
            ref string line,
            ref global::System.DateTime birthDate,
            ref global::System.DateTime expiryDate,
            ref int nameSeparatorIndex,
            ref global::System.Collections.Generic.List<string> surnames,
            ref global::System.Collections.Generic.List<string> givenNames,
            ref int givenNameIndex,
            ref char initial,
            ref int index,
            ref global::System.DateTime date,
            ref global::System.Exception caughtException,
            ref global::PrinoVex.Views.EnrollMatchShooterPage.fv machine)
        {
            // Sex is set before GetDoE runs, so the model already holds "n.a." even when the
            // expiry parse then fails.
            page._IdCardDataModel.Sex = "n.a.";
            var target = (page.GetDoE(secondRow.Substring(8, 7), out expiryDate) ? 1 : 0) * 1 + 38;
            nextBlock = target;
        }

        /// <summary>
        /// Fills ValidUntil and Nationality from the parsed values and splits the name row at the
        /// first "&lt;&lt;" into surname and given-name lists. It filters each list with a cached
        /// predicate, then starts the given-name loop at index 0.
        /// </summary>
        private static void getAttributeTypeEventHandleIntPtr(
            ref int nextBlock,
            ref int exitBlock,
            ref int resumeBlock,
            global::System.Exception exception,
            ref int state,
            ref global::PrinoVex.Views.EnrollMatchShooterPage page,
            ref double expectedAspectRatio,
            ref bool result,
            ref int attempt,
            ref int documentCount,
            ref string firstRow,
            ref string secondRow,
            ref string thirdRow,
            ref global::System.Collections.Generic.List<string> documentCodes,
            ref int lineNumber,
            ref global::System.Collections.Generic.IEnumerator<string> lines,
            ref string line,
            ref global::System.DateTime birthDate,
            ref global::System.DateTime expiryDate,
            ref int nameSeparatorIndex,
            ref global::System.Collections.Generic.List<string> surnames,
            ref global::System.Collections.Generic.List<string> givenNames,
            ref int givenNameIndex,
            ref char initial,
            ref int index,
            ref global::System.DateTime date,
            ref global::System.Exception caughtException,
            ref global::PrinoVex.Views.EnrollMatchShooterPage.fv machine)
        {
            // expiryDate is the out value left by the GetDoE call made before this step, and
            // ValidUntil copies it unchanged.
            page._IdCardDataModel.ValidUntil = expiryDate;
            // Nationality is the three characters at indexes 15 to 17 of secondRow. A secondRow
            // shorter than 18 characters throws ArgumentOutOfRangeException here.
            page._IdCardDataModel.Nationality = secondRow.Substring(15, 3);
            // IndexOf finds only the first "<<". If thirdRow has none, it returns -1 and the
            // Substring(0, -1) that follows throws ArgumentOutOfRangeException.
            var separator = thirdRow.IndexOf("<<");
            nameSeparatorIndex = separator;
            // For thirdRow "SMITH<JONES<<ANN<MARY<<<<" the separator is at 11, and the surname
            // part "SMITH<JONES" splits into ["SMITH", "JONES"]. StringSplitOptions.None keeps
            // empty strings, so removing them is left to the RemoveAll predicate.
            var surnameParts = new global::System.Collections.Generic.List<string>(thirdRow.Substring(0, nameSeparatorIndex).Split('<', global::System.StringSplitOptions.None));
            surnames = surnameParts;
            // The predicate is created once and cached in fp.dkf through ??, and every entry it
            // matches is removed from surnames.
            surnames.RemoveAll(fp.dkf ?? (fp.dkf = new global::System.Predicate<string>(fp.djh.dku)));
            // The given-name part starts at the separator itself. For the example,
            // "<<ANN<MARY<<<<" splits into ["", "", "ANN", "MARY", "", "", "", ""] before
            // filtering.
            var givenNameParts = new global::System.Collections.Generic.List<string>(thirdRow.Substring(nameSeparatorIndex).Split('<', global::System.StringSplitOptions.None));
            givenNames = givenNameParts;
            // A second cached predicate in fp.dkg does the filtering. Every entry it keeps is read
            // by GetComObjectDataCanceled, whose ElementAt(0) needs that entry to contain a
            // non-space character.
            givenNames.RemoveAll(fp.dkg ?? (fp.dkg = new global::System.Predicate<string>(fp.djh.dkm)));
            var firstIndex = 0;
            givenNameIndex = firstIndex;
            // The index is set to 0 before the jump to 41, so the name loop starts from the first
            // given name no matter what an earlier run left in givenNameIndex.
            nextBlock = 41;
        }

        /// <summary>
        /// A success ending. It copies the surname, initials, first name, ID number and sex from
        /// the card model into the view model, formats the birth and validity dates, sets result to
        /// true, and exits 60 with resume 53.
        /// </summary>
        private static void HEBREWCommonPrograms(
            ref int nextBlock,
            ref int exitBlock,
            ref int resumeBlock,
            global::System.Exception exception,
            ref int state,
            ref global::PrinoVex.Views.EnrollMatchShooterPage page,
            ref double expectedAspectRatio,
            ref bool result,
            ref int attempt,
            ref int documentCount,
            ref string firstRow,
            ref string secondRow,
            ref string thirdRow,
            ref global::System.Collections.Generic.List<string> documentCodes,
            ref int lineNumber,
            ref global::System.Collections.Generic.IEnumerator<string> lines,
            ref string line,
            ref global::System.DateTime birthDate,
            ref global::System.DateTime expiryDate,
            ref int nameSeparatorIndex,
            ref global::System.Collections.Generic.List<string> surnames,
            ref global::System.Collections.Generic.List<string> givenNames,
            ref int givenNameIndex,
            ref char initial,
            ref int index,
            ref global::System.DateTime date,
            ref global::System.Exception caughtException,
            ref global::PrinoVex.Views.EnrollMatchShooterPage.fv machine)
        {
            page._PageViewModel.Surname = page._IdCardDataModel.Surname;
            page._PageViewModel.Initials = page._IdCardDataModel.Initials;
            page._PageViewModel.FirstName = page._IdCardDataModel.FirstName;
            page._PageViewModel.IdNumber = page._IdCardDataModel.ID_Number;
            var birthViewModel = page._PageViewModel;
            var cardDate = page._IdCardDataModel.Dob;
            date = cardDate;
            // The custom format dd-MM-yyyy gives a two-digit day and month with literal dashes, so
            // 5 July 1990 becomes "05-07-1990" and a default DateTime prints "01-01-0001".
            birthViewModel.DateOfBirth = date.ToString("dd-MM-yyyy");
            page._PageViewModel.Gender = page._IdCardDataModel.Sex;
            var validityViewModel = page._PageViewModel;
            cardDate = page._IdCardDataModel.ValidUntil;
            date = cardDate;
            validityViewModel.ValidUntil = date.ToString("dd-MM-yyyy");
            // Unlike ConcreteFormattableStringTicksPerSecond, this path leaves Validity as earlier
            // steps set it.
            var valid = true;
            result = valid;
            exitBlock = 60;
            resumeBlock = 53;
        }

        /// <summary>
        /// Ends with exitBlock 60 like the other endings, but with resumeBlock 26 instead of 53. It
        /// does not touch result or any model field.
        /// </summary>
        private static void GetPrimaryTwoLetterISOLanguageName(
            ref int nextBlock,
            ref int exitBlock,
            ref int resumeBlock,
            global::System.Exception exception,
            ref int state,
            ref global::PrinoVex.Views.EnrollMatchShooterPage page,
            ref double expectedAspectRatio,
            ref bool result,
            ref int attempt,
            ref int documentCount,
            ref string firstRow,
            ref string secondRow,
            ref string thirdRow,
            ref global::System.Collections.Generic.List<string> documentCodes,
            ref int lineNumber,
            ref global::System.Collections.Generic.IEnumerator<string> lines,
            ref string line,
            ref global::System.DateTime birthDate,
            ref global::System.DateTime expiryDate,
            ref int nameSeparatorIndex,
            ref global::System.Collections.Generic.List<string> surnames,
            ref global::System.Collections.Generic.List<string> givenNames,
            ref int givenNameIndex,
            ref char initial,
            ref int index,
            ref global::System.DateTime date,
            ref global::System.Exception caughtException,
            ref global::PrinoVex.Views.EnrollMatchShooterPage.fv machine)
        {
            exitBlock = 60;
            resumeBlock = 26;
        }

        /// <summary>
        /// Counts one more attempt and moves to block 33 without loading rows or changing any other
        /// shared value.
        /// </summary>
        private static void ArgRegKeyDelHiveNetCodeGroup(
            ref int nextBlock,
            ref int exitBlock,
            ref int resumeBlock,
            global::System.Exception exception,
            ref int state,
            ref global::PrinoVex.Views.EnrollMatchShooterPage page,
            ref double expectedAspectRatio,
            ref bool result,
            ref int attempt,
            ref int documentCount,
            ref string firstRow,
            ref string secondRow,
            ref string thirdRow,
            ref global::System.Collections.Generic.List<string> documentCodes,
            ref int lineNumber,
            ref global::System.Collections.Generic.IEnumerator<string> lines,
            ref string line,
            ref global::System.DateTime birthDate,
            ref global::System.DateTime expiryDate,
            ref int nameSeparatorIndex,
            ref global::System.Collections.Generic.List<string> surnames,
            ref global::System.Collections.Generic.List<string> givenNames,
            ref int givenNameIndex,
            ref char initial,
            ref int index,
            ref global::System.DateTime date,
            ref global::System.Exception caughtException,
            ref global::PrinoVex.Views.EnrollMatchShooterPage.fv machine)
        {
            var nextAttempt = attempt + 1;
            attempt = nextAttempt;
            nextBlock = 33;
        }

        /// <summary>
        /// Copies the same fields into the view model as HEBREWCommonPrograms and also sets result
        /// to true, but first sets the card model's Validity to not_valid. On this path the
        /// returned bool is true while the model reports not_valid.
        /// </summary>
        private static void ConcreteFormattableStringTicksPerSecond(
            ref int nextBlock,
            ref int exitBlock,
            ref int resumeBlock,
            global::System.Exception exception,
            ref int state,
            ref global::PrinoVex.Views.EnrollMatchShooterPage page,
            ref double expectedAspectRatio,
            ref bool result,
            ref int attempt,
            ref int documentCount,
            ref string firstRow,
            ref string secondRow,
            ref string thirdRow,
            ref global::System.Collections.Generic.List<string> documentCodes,
            ref int lineNumber,
            ref global::System.Collections.Generic.IEnumerator<string> lines,
            ref string line,
            ref global::System.DateTime birthDate,
            ref global::System.DateTime expiryDate,
            ref int nameSeparatorIndex,
            ref global::System.Collections.Generic.List<string> surnames,
            ref global::System.Collections.Generic.List<string> givenNames,
            ref int givenNameIndex,
            ref char initial,
            ref int index,
            ref global::System.DateTime date,
            ref global::System.Exception caughtException,
            ref global::PrinoVex.Views.EnrollMatchShooterPage.fv machine)
        {
            page._IdCardDataModel.Validity = global::PrinoVex.Models.IdCardDataModel.eValidity.not_valid;
            page._PageViewModel.Surname = page._IdCardDataModel.Surname;
            page._PageViewModel.Initials = page._IdCardDataModel.Initials;
            page._PageViewModel.FirstName = page._IdCardDataModel.FirstName;
            page._PageViewModel.IdNumber = page._IdCardDataModel.ID_Number;
            var birthViewModel = page._PageViewModel;
            var cardDate = page._IdCardDataModel.Dob;
            date = cardDate;
            // Dates use the same dd-MM-yyyy format as the other success ending, so 31 December
            // 2030 becomes "31-12-2030".
            birthViewModel.DateOfBirth = date.ToString("dd-MM-yyyy");
            page._PageViewModel.Gender = page._IdCardDataModel.Sex;
            var validityViewModel = page._PageViewModel;
            cardDate = page._IdCardDataModel.ValidUntil;
            date = cardDate;
            validityViewModel.ValidUntil = date.ToString("dd-MM-yyyy");
            var valid = true;
            result = valid;
            exitBlock = 60;
            resumeBlock = 53;
        }

        /// <summary>
        /// Compares the image's width-to-height ratio with a fixed expected value, which it also
        /// stores in the shared expectedAspectRatio.
        /// </summary>
        private static void COMServerConfiguredGuidRSAOAEPKeyExchangeDeformatter(
            ref int nextBlock,
            ref int exitBlock,
            ref int resumeBlock,
            global::System.Exception exception,
            ref int state,
            ref global::PrinoVex.Views.EnrollMatchShooterPage page,
            ref double expectedAspectRatio,
            ref bool result,
            ref int attempt,
            ref int documentCount,
            ref string firstRow,
            ref string secondRow,
            ref string thirdRow,
            ref global::System.Collections.Generic.List<string> documentCodes,
            ref int lineNumber,
            ref global::System.Collections.Generic.IEnumerator<string> lines,
            ref string line,
            ref global::System.DateTime birthDate,
            ref global::System.DateTime expiryDate,
            ref int nameSeparatorIndex,
            ref global::System.Collections.Generic.List<string> surnames,
            ref global::System.Collections.Generic.List<string> givenNames,
            ref int givenNameIndex,
            ref char initial,
            ref int index,
            ref global::System.DateTime date,
            ref global::System.Exception caughtException,
            ref global::PrinoVex.Views.EnrollMatchShooterPage.fv machine)
        {
            var aspectRatio = (page._PageViewModel.ImageWidth / page._PageViewModel.ImageHeight);
            var expected = 1.5771689497716894;
            expectedAspectRatio = expected;
            // Ratios within 0.2 of the expected value pass, roughly 1.377 to 1.777. For a ratio of
            // 1.6 the difference is about 0.023, so !(true) gives 0 and the target is (0-1)*-1*1+2
            // = 3. For 1.0 the difference is about 0.577, so !(false) gives 1 and the target is
            // 0+2 = 2.
            var target = ((!(global::System.Math.Abs(aspectRatio - expectedAspectRatio) <= 0.2) ? 1 : 0) + -1) * -1 * 1 + 2;
            nextBlock = target;
        }

        /// <summary>
        /// Counts an attempt, then stores and branches on the count of entries matching the
        /// cached predicate in fp.dkd.
        /// </summary>
        private static void DynamicTypeInfoPlus(
            ref int nextBlock,
            ref int exitBlock,
            ref int resumeBlock,
            global::System.Exception exception,
            ref int state,
            ref global::PrinoVex.Views.EnrollMatchShooterPage page,
            ref double expectedAspectRatio,
            ref bool result,
            ref int attempt,
            ref int documentCount,
            ref string firstRow,
            ref string secondRow,
            ref string thirdRow,
            ref global::System.Collections.Generic.List<string> documentCodes,
            ref int lineNumber,
            ref global::System.Collections.Generic.IEnumerator<string> lines,
            ref string line,
            ref global::System.DateTime birthDate,
            ref global::System.DateTime expiryDate,
            ref int nameSeparatorIndex,
            ref global::System.Collections.Generic.List<string> surnames,
            ref global::System.Collections.Generic.List<string> givenNames,
            ref int givenNameIndex,
            ref char initial,
            ref int index,
            ref global::System.DateTime date,
            ref global::System.Exception caughtException,
            ref global::PrinoVex.Views.EnrollMatchShooterPage.fv machine)
        {
            var nextAttempt = attempt + 1;
            attempt = nextAttempt;
            var count = global::System.Linq.Enumerable.Count(page._PageViewModel.ID_ImageDetailsList, fp.dkd ?? (fp.dkd = new global::System.Func<string, bool>(fp.djh.dkp)));
            documentCount = count;
            // documentCount 2 gives (1-1)*-1*1+8 = 8, while 0, 1 or 3 give (0-1)*-1*1+8 = 9.
            // Exactly two matches are needed, so more than two fail just as fewer do.
            var target = ((2 == documentCount ? 1 : 0) + -1) * -1 * 1 + 8;
            nextBlock = target;
        }

        /// <summary>
        /// The logging step of the line loop. It writes "Line n: text" at Information, then
        /// advances lineNumber and the enumerator.
        /// </summary>
        private static void NumberBufferBytesgetDriveType(
            ref int nextBlock,
            ref int exitBlock,
            ref int resumeBlock,
            global::System.Exception exception,
            ref int state,
            ref global::PrinoVex.Views.EnrollMatchShooterPage page,
            ref double expectedAspectRatio,
            ref bool result,
            ref int attempt,
            ref int documentCount,
            ref string firstRow,
            ref string secondRow,
            ref string thirdRow,
            ref global::System.Collections.Generic.List<string> documentCodes,
            ref int lineNumber,
            ref global::System.Collections.Generic.IEnumerator<string> lines,
            ref string line,
            ref global::System.DateTime birthDate,
            ref global::System.DateTime expiryDate,
            ref int nameSeparatorIndex,
            ref global::System.Collections.Generic.List<string> surnames,
            ref global::System.Collections.Generic.List<string> givenNames,
            ref int givenNameIndex,
            ref char initial,
            ref int index,
            ref global::System.DateTime date,
            ref global::System.Exception caughtException,
            ref global::PrinoVex.Views.EnrollMatchShooterPage.fv machine)
        {
            global::Microsoft.Extensions.Logging.LoggerExtensions.LogInformation(page._Log, "Line " + lineNumber.ToString() + ": " + line, global::System.Array.Empty<object>());
            var nextLine = lineNumber + 1;
            lineNumber = nextLine;
            // If MoveNext returns true the target is 1*-4+21 = 17, for the next line; at the end
            // it returns false and the target is 21. lineNumber is raised before MoveNext, so if
            // it started at 0 it ends equal to the number of lines handled.
            var target = (lines.MoveNext() ? 1 : 0) * -4 + 21;
            nextBlock = target;
        }

        /// <summary>
        /// Checks whether any given name survived the filtering.
        /// </summary>
        private static void TransformerPARAMFLAGFHASDEFAULT(
            ref int nextBlock,
            ref int exitBlock,
            ref int resumeBlock,
            global::System.Exception exception,
            ref int state,
            ref global::PrinoVex.Views.EnrollMatchShooterPage page,
            ref double expectedAspectRatio,
            ref bool result,
            ref int attempt,
            ref int documentCount,
            ref string firstRow,
            ref string secondRow,
            ref string thirdRow,
            ref global::System.Collections.Generic.List<string> documentCodes,
            ref int lineNumber,
            ref global::System.Collections.Generic.IEnumerator<string> lines,
            ref string line,
            ref global::System.DateTime birthDate,
            ref global::System.DateTime expiryDate,
            ref int nameSeparatorIndex,
            ref global::System.Collections.Generic.List<string> surnames,
            ref global::System.Collections.Generic.List<string> givenNames,
            ref int givenNameIndex,
            ref char initial,
            ref int index,
            ref global::System.DateTime date,
            ref global::System.Exception caughtException,
            ref global::PrinoVex.Views.EnrollMatchShooterPage.fv machine)
        {
            // Count 2 gives ((1)+-1)*-1*3+43 = 43, and Count 0 gives ((0)+-1)*-1*3+43 = 46.
            var target = (((0 < givenNames.Count) ? 1 : 0) + -1) * -1 * 3 + 43;
            nextBlock = target;
        }

        /// <summary>
        /// Branches on whether the first document code is "c".
        /// </summary>
        private static void LUIDEuropeanNumberSeparator(
            ref int nextBlock,
            ref int exitBlock,
            ref int resumeBlock,
            global::System.Exception exception,
            ref int state,
            ref global::PrinoVex.Views.EnrollMatchShooterPage page,
            ref double expectedAspectRatio,
            ref bool result,
            ref int attempt,
            ref int documentCount,
            ref string firstRow,
            ref string secondRow,
            ref string thirdRow,
            ref global::System.Collections.Generic.List<string> documentCodes,
            ref int lineNumber,
            ref global::System.Collections.Generic.IEnumerator<string> lines,
            ref string line,
            ref global::System.DateTime birthDate,
            ref global::System.DateTime expiryDate,
            ref int nameSeparatorIndex,
            ref global::System.Collections.Generic.List<string> surnames,
            ref global::System.Collections.Generic.List<string> givenNames,
            ref int givenNameIndex,
            ref char initial,
            ref int index,
            ref global::System.DateTime date,
            ref global::System.Exception caughtException,
            ref global::PrinoVex.Views.EnrollMatchShooterPage.fv machine)
        {
            var notCard = ((global::System.Linq.Enumerable.ElementAt(documentCodes, 0).CompareTo("c") == 0) ? 0 : 1);
            var target = notCard * 1 + 29;
            nextBlock = target;
        }

        /// <summary>
        /// A third failure ending with the same effects as StandardSecureStringToCoTaskMemAnsi and
        /// GetLoadedModulesCurrentManagedThreadId.
        /// </summary>
        private static void getHoursGetRuntimeEvents(
            ref int nextBlock,
            ref int exitBlock,
            ref int resumeBlock,
            global::System.Exception exception,
            ref int state,
            ref global::PrinoVex.Views.EnrollMatchShooterPage page,
            ref double expectedAspectRatio,
            ref bool result,
            ref int attempt,
            ref int documentCount,
            ref string firstRow,
            ref string secondRow,
            ref string thirdRow,
            ref global::System.Collections.Generic.List<string> documentCodes,
            ref int lineNumber,
            ref global::System.Collections.Generic.IEnumerator<string> lines,
            ref string line,
            ref global::System.DateTime birthDate,
            ref global::System.DateTime expiryDate,
            ref int nameSeparatorIndex,
            ref global::System.Collections.Generic.List<string> surnames,
            ref global::System.Collections.Generic.List<string> givenNames,
            ref int givenNameIndex,
            ref char initial,
            ref int index,
            ref global::System.DateTime date,
            ref global::System.Exception caughtException,
            ref global::PrinoVex.Views.EnrollMatchShooterPage.fv machine)
        {
            page._IdCardDataModel.Validity = global::PrinoVex.Models.IdCardDataModel.eValidity.not_valid;
            var valid = false;
            result = valid;
            exitBlock = 60;
            resumeBlock = 53;
        }

        /// <summary>
        /// The quiet step of the line loop. It advances lineNumber and the enumerator exactly as
        /// NumberBufferBytesgetDriveType does, but logs nothing.
        /// </summary>
        private static void ManageVolumeServicePackMinor(
            ref int nextBlock,
            ref int exitBlock,
            ref int resumeBlock,
            global::System.Exception exception,
            ref int state,
            ref global::PrinoVex.Views.EnrollMatchShooterPage page,
            ref double expectedAspectRatio,
            ref bool result,
            ref int attempt,
            ref int documentCount,
            ref string firstRow,
            ref string secondRow,
            ref string thirdRow,
            ref global::System.Collections.Generic.List<string> documentCodes,
            ref int lineNumber,
            ref global::System.Collections.Generic.IEnumerator<string> lines,
            ref string line,
            ref global::System.DateTime birthDate,
            ref global::System.DateTime expiryDate,
            ref int nameSeparatorIndex,
            ref global::System.Collections.Generic.List<string> surnames,
            ref global::System.Collections.Generic.List<string> givenNames,
            ref int givenNameIndex,
            ref char initial,
            ref int index,
            ref global::System.DateTime date,
            ref global::System.Exception caughtException,
            ref global::PrinoVex.Views.EnrollMatchShooterPage.fv machine)
        {
            var nextLine = lineNumber + 1;
            lineNumber = nextLine;
            // It uses the same targets as the logging step: 17 while lines remain and 21 once
            // MoveNext returns false.
            var target = (lines.MoveNext() ? 1 : 0) * -4 + 21;
            nextBlock = target;
        }

        /// <summary>
        /// Counts an attempt, then counts the image details entries matched by the predicate cached
        /// in fp.dkc and stores that count in documentCount.
        /// </summary>
        private static void getDynamicMethodgetParent(
            ref int nextBlock,
            ref int exitBlock,
            ref int resumeBlock,
            global::System.Exception exception,
            ref int state,
            ref global::PrinoVex.Views.EnrollMatchShooterPage page,
            ref double expectedAspectRatio,
            ref bool result,
            ref int attempt,
            ref int documentCount,
            ref string firstRow,
            ref string secondRow,
            ref string thirdRow,
            ref global::System.Collections.Generic.List<string> documentCodes,
            ref int lineNumber,
            ref global::System.Collections.Generic.IEnumerator<string> lines,
            ref string line,
            ref global::System.DateTime birthDate,
            ref global::System.DateTime expiryDate,
            ref int nameSeparatorIndex,
            ref global::System.Collections.Generic.List<string> surnames,
            ref global::System.Collections.Generic.List<string> givenNames,
            ref int givenNameIndex,
            ref char initial,
            ref int index,
            ref global::System.DateTime date,
            ref global::System.Exception caughtException,
            ref global::PrinoVex.Views.EnrollMatchShooterPage.fv machine)
        {
            var nextAttempt = attempt + 1;
            attempt = nextAttempt;
            // The Func is built on first use and kept in fp.dkc, so later calls reuse the same
            // delegate.
            var count = global::System.Linq.Enumerable.Count(page._PageViewModel.ID_ImageDetailsList, fp.dkc ?? (fp.dkc = new global::System.Func<string, bool>(fp.djh.dkt)));
            documentCount = count;
            // A count of 2 gives (1-1)*-1*1+6 = 6, and any other count gives 7. This is the same
            // exact-two rule as DynamicTypeInfoPlus, with a different predicate and different
            // targets.
            var target = ((2 == documentCount ? 1 : 0) + -1) * -1 * 1 + 6;
            nextBlock = target;
        }

        /// <summary>
        /// Re-runs the fp.dkd count without storing it or raising attempt, then branches on
        /// documentCount as it already stands.
        /// </summary>
        private static void RSAEncryptionPaddingModePinvokeImpl(
            ref int nextBlock,
            ref int exitBlock,
            ref int resumeBlock,
            global::System.Exception exception,
            ref int state,
            ref global::PrinoVex.Views.EnrollMatchShooterPage page,
            ref double expectedAspectRatio,
            ref bool result,
            ref int attempt,
            ref int documentCount,
            ref string firstRow,
            ref string secondRow,
            ref string thirdRow,
            ref global::System.Collections.Generic.List<string> documentCodes,
            ref int lineNumber,
            ref global::System.Collections.Generic.IEnumerator<string> lines,
            ref string line,
            ref global::System.DateTime birthDate,
            ref global::System.DateTime expiryDate,
            ref int nameSeparatorIndex,
            ref global::System.Collections.Generic.List<string> surnames,
            ref global::System.Collections.Generic.List<string> givenNames,
            ref int givenNameIndex,
            ref char initial,
            ref int index,
            ref global::System.DateTime date,
            ref global::System.Exception caughtException,
            ref global::PrinoVex.Views.EnrollMatchShooterPage.fv machine)
        {
            global::System.Linq.Enumerable.Count(page._PageViewModel.ID_ImageDetailsList, fp.dkd ?? (fp.dkd = new global::System.Func<string, bool>(fp.djh.dkp)));
            // documentCount here is the value left by an earlier counting step: 2 gives 8 and any
            // other value gives 9.
            var target = ((2 == documentCount ? 1 : 0) + -1) * -1 * 1 + 8;
            nextBlock = target;
        }
    }
}
