/*
 * Drives part of a member enrollment flow as small static steps of the async state machine hm.
 * Every step receives the same by-ref locals and the machine. A step picks what runs next by
 * writing nextBlock, or ends the current pass by writing exitBlock and exitCode. The steps resume
 * after awaited tasks, prompt through the on-screen keyboard for last name, first names and
 * birthplace, and show notices about data the ID documents can't supply. They also hand the image
 * analysis response to page.DumpResultData and switch ID type and capture delay. Only machine
 * fields carry values across a suspension: dyu mirrors state, dzb, dzc and dzd hold pending
 * awaiters, dza the analysis response, dzf the keyboard cancellation token and dyw the page.
 */
using Azure.AI.Vision.ImageAnalysis;
using Camera.MAUI;
using CommunityToolkit.Mvvm.Messaging;
using PrinoVex.Enums;
using PrinoVex.ViewModels;
using EASendMail;
using FluentFTP;
using ICSharpCode.SharpZipLib.Zip;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace PrinoVex.Views;

public partial class EnrollMemberIntroduceePage : ContentPage
{
    private partial struct hm : System.Runtime.CompilerServices.IAsyncStateMachine
    {
        /// <summary>
        /// Maps the current state onto the step that handles resuming from it, so one entry point
        /// can reach every suspension point; all states outside 0 to 20 land on a single shared
        /// step.
        /// </summary>
        private static void ResolveResumeBlock(ref int nextBlock, ref int exitBlock, ref int exitCode, System.Exception caughtException, ref int state, ref EnrollMemberIntroduceePage page, ref System.Runtime.CompilerServices.TaskAwaiter awaiter, ref System.Threading.CancellationTokenSource ctsQwerty, ref ImageAnalysisOptions analysisOptions, ref System.Runtime.CompilerServices.TaskAwaiter<Azure.Response<ImageAnalysisResult>> analysisAwaiter, ref Azure.Response<ImageAnalysisResult> analysisResponse, ref System.Runtime.CompilerServices.TaskAwaiter<bool> confirmAwaiter, ref System.Runtime.CompilerServices.TaskAwaiter<CameraResult> cameraAwaiter, ref GlobalDefaults.eIdTypes idType, ref System.Threading.Tasks.TaskCanceledException canceledException, ref System.Exception exception, ref System.Exception innerException, ref hm machine)
        {
            int block = state;
            // The unsigned compare counts -1 and anything above 20 as out of range, and for those
            // the expression collapses to 21 + 127 = 148; in-range states just add 127, so state 9
            // gives 136, state 10 gives 137 and state 16 gives 143.
            block = block - (block - 21) * ((uint)block > 20u ? 1 : 0) + 127;
            nextBlock = block;
        }

        /// <summary>
        /// Ends the dispatch by writing only exitBlock; unlike every other exit step here it leaves
        /// exitCode untouched.
        /// </summary>
        private static void FinishBlock(ref int nextBlock, ref int exitBlock, ref int exitCode, System.Exception caughtException, ref int state, ref EnrollMemberIntroduceePage page, ref System.Runtime.CompilerServices.TaskAwaiter awaiter, ref System.Threading.CancellationTokenSource ctsQwerty, ref ImageAnalysisOptions analysisOptions, ref System.Runtime.CompilerServices.TaskAwaiter<Azure.Response<ImageAnalysisResult>> analysisAwaiter, ref Azure.Response<ImageAnalysisResult> analysisResponse, ref System.Runtime.CompilerServices.TaskAwaiter<bool> confirmAwaiter, ref System.Runtime.CompilerServices.TaskAwaiter<CameraResult> cameraAwaiter, ref GlobalDefaults.eIdTypes idType, ref System.Threading.Tasks.TaskCanceledException canceledException, ref System.Exception exception, ref System.Exception innerException, ref hm machine)
        {
            exitBlock = 160;
        }

        /// <summary>
        /// Resumes after the awaiter parked in dzb, then moves the flow from the first ID side to
        /// the back side.
        /// </summary>
        private static void SwitchToIdCardBack(ref int nextBlock, ref int exitBlock, ref int exitCode, System.Exception caughtException, ref int state, ref EnrollMemberIntroduceePage page, ref System.Runtime.CompilerServices.TaskAwaiter awaiter, ref System.Threading.CancellationTokenSource ctsQwerty, ref ImageAnalysisOptions analysisOptions, ref System.Runtime.CompilerServices.TaskAwaiter<Azure.Response<ImageAnalysisResult>> analysisAwaiter, ref Azure.Response<ImageAnalysisResult> analysisResponse, ref System.Runtime.CompilerServices.TaskAwaiter<bool> confirmAwaiter, ref System.Runtime.CompilerServices.TaskAwaiter<CameraResult> cameraAwaiter, ref GlobalDefaults.eIdTypes idType, ref System.Threading.Tasks.TaskCanceledException canceledException, ref System.Exception exception, ref System.Exception innerException, ref hm machine)
        {
            // While suspended the awaiter lives only in the machine field; copying it out and
            // resetting the field to default drops the machine's reference to the finished task.
            awaiter = machine.dzb;
            machine.dzb = default(System.Runtime.CompilerServices.TaskAwaiter);
            // Both the local and the machine copy go to -1 before GetResult, so if GetResult
            // rethrows the awaited task's exception the machine is no longer marked as waiting.
            state = -1;
            machine.dyu = -1;
            awaiter.GetResult();
            page._PageViewModel.GridIdPhotoIsVisible = false;
            // CheckIdCardBack branches on exactly this value, so after this assignment it takes
            // its id_card_back path.
            page._PageViewModel.IdType = GlobalDefaults.eIdTypes.id_card_back;
            // Passes 1000, ten times the value used by DelayCaptureShort and RestartCaptureShort,
            // before the next capture.
            page._CaptureImageCompleted.SetDelay(1000);
            // Exit code 125 is the code the steps in this document set when they finish without
            // registering a continuation.
            exitBlock = 159;
            exitCode = 125;
        }

        /// <summary>
        /// Branches on the ID type the view model currently holds, without resuming any awaiter
        /// first.
        /// </summary>
        private static void CheckIdCardBack(ref int nextBlock, ref int exitBlock, ref int exitCode, System.Exception caughtException, ref int state, ref EnrollMemberIntroduceePage page, ref System.Runtime.CompilerServices.TaskAwaiter awaiter, ref System.Threading.CancellationTokenSource ctsQwerty, ref ImageAnalysisOptions analysisOptions, ref System.Runtime.CompilerServices.TaskAwaiter<Azure.Response<ImageAnalysisResult>> analysisAwaiter, ref Azure.Response<ImageAnalysisResult> analysisResponse, ref System.Runtime.CompilerServices.TaskAwaiter<bool> confirmAwaiter, ref System.Runtime.CompilerServices.TaskAwaiter<CameraResult> cameraAwaiter, ref GlobalDefaults.eIdTypes idType, ref System.Threading.Tasks.TaskCanceledException canceledException, ref System.Exception exception, ref System.Exception innerException, ref hm machine)
        {
            // For id_card_back the factor is (1 - 1) = 0, giving 43; for any other type it is (0 -
            // 1) * -1 * 7 = 7, giving 50.
            int block = (((page._PageViewModel.IdType == GlobalDefaults.eIdTypes.id_card_back) ? 1 : 0) + -1) * -1 * 7 + 43;
            nextBlock = block;
        }

        /// <summary>
        /// Suspends on the bool awaiter in confirmAwaiter under state 9, which ResolveResumeBlock
        /// later maps to 136.
        /// </summary>
        private static void AwaitConfirmation(ref int nextBlock, ref int exitBlock, ref int exitCode, System.Exception caughtException, ref int state, ref EnrollMemberIntroduceePage page, ref System.Runtime.CompilerServices.TaskAwaiter awaiter, ref System.Threading.CancellationTokenSource ctsQwerty, ref ImageAnalysisOptions analysisOptions, ref System.Runtime.CompilerServices.TaskAwaiter<Azure.Response<ImageAnalysisResult>> analysisAwaiter, ref Azure.Response<ImageAnalysisResult> analysisResponse, ref System.Runtime.CompilerServices.TaskAwaiter<bool> confirmAwaiter, ref System.Runtime.CompilerServices.TaskAwaiter<CameraResult> cameraAwaiter, ref GlobalDefaults.eIdTypes idType, ref System.Threading.Tasks.TaskCanceledException canceledException, ref System.Exception exception, ref System.Exception innerException, ref hm machine)
        {
            state = 9;
            machine.dyu = 9;
            // The awaiter goes into dzd so it can be read back from the machine itself after the
            // suspension, not from the by-ref locals.
            machine.dzd = confirmAwaiter;
            // Registers machine as the continuation of the awaiter; state, dyu and dzd must
            // already be set because the machine may resume on another thread before this call
            // returns.
            machine.dyv.AwaitUnsafeOnCompleted(ref confirmAwaiter, ref machine);
            exitBlock = 159;
            // Exit code 126 is the code every suspending step in this document sets after
            // registering a continuation.
            exitCode = 126;
        }

        /// <summary>
        /// Same suspension pattern as AwaitConfirmation, but for the plain TaskAwaiter kept in dzb,
        /// under state 10, which ResolveResumeBlock maps to 137.
        /// </summary>
        private static void AwaitTaskInState10(ref int nextBlock, ref int exitBlock, ref int exitCode, System.Exception caughtException, ref int state, ref EnrollMemberIntroduceePage page, ref System.Runtime.CompilerServices.TaskAwaiter awaiter, ref System.Threading.CancellationTokenSource ctsQwerty, ref ImageAnalysisOptions analysisOptions, ref System.Runtime.CompilerServices.TaskAwaiter<Azure.Response<ImageAnalysisResult>> analysisAwaiter, ref Azure.Response<ImageAnalysisResult> analysisResponse, ref System.Runtime.CompilerServices.TaskAwaiter<bool> confirmAwaiter, ref System.Runtime.CompilerServices.TaskAwaiter<CameraResult> cameraAwaiter, ref GlobalDefaults.eIdTypes idType, ref System.Threading.Tasks.TaskCanceledException canceledException, ref System.Exception exception, ref System.Exception innerException, ref hm machine)
        {
            state = 10;
            machine.dyu = 10;
            machine.dzb = awaiter;
            machine.dyv.AwaitUnsafeOnCompleted(ref awaiter, ref machine);
            exitBlock = 159;
            exitCode = 126;
        }

        private static void GoToBlock6(ref int nextBlock, ref int exitBlock, ref int exitCode, System.Exception caughtException, ref int state, ref EnrollMemberIntroduceePage page, ref System.Runtime.CompilerServices.TaskAwaiter awaiter, ref System.Threading.CancellationTokenSource ctsQwerty, ref ImageAnalysisOptions analysisOptions, ref System.Runtime.CompilerServices.TaskAwaiter<Azure.Response<ImageAnalysisResult>> analysisAwaiter, ref Azure.Response<ImageAnalysisResult> analysisResponse, ref System.Runtime.CompilerServices.TaskAwaiter<bool> confirmAwaiter, ref System.Runtime.CompilerServices.TaskAwaiter<CameraResult> cameraAwaiter, ref GlobalDefaults.eIdTypes idType, ref System.Threading.Tasks.TaskCanceledException canceledException, ref System.Exception exception, ref System.Exception innerException, ref hm machine)
        {
            nextBlock = 6;
        }

        /// <summary>
        /// Completes the awaited alert, then opens the on-screen keyboard asking for the birthplace
        /// and continues at 115.
        /// </summary>
        private static void AskBirthPlace(ref int nextBlock, ref int exitBlock, ref int exitCode, System.Exception caughtException, ref int state, ref EnrollMemberIntroduceePage page, ref System.Runtime.CompilerServices.TaskAwaiter awaiter, ref System.Threading.CancellationTokenSource ctsQwerty, ref ImageAnalysisOptions analysisOptions, ref System.Runtime.CompilerServices.TaskAwaiter<Azure.Response<ImageAnalysisResult>> analysisAwaiter, ref Azure.Response<ImageAnalysisResult> analysisResponse, ref System.Runtime.CompilerServices.TaskAwaiter<bool> confirmAwaiter, ref System.Runtime.CompilerServices.TaskAwaiter<CameraResult> cameraAwaiter, ref GlobalDefaults.eIdTypes idType, ref System.Threading.Tasks.TaskCanceledException canceledException, ref System.Exception exception, ref System.Exception innerException, ref hm machine)
        {
            // Rethrows any failure of the alert task before the keyboard is shown.
            awaiter.GetResult();
            page._PageViewModel.KeyboardTitle = "Vul de geboorteplaats in:";
            page._PageViewModel.QwertyKeyboardCtrlIsVisible = true;
            page.QwertyKeyboardCtrl.SetFocus();
            // Unlike AskLastName and AskFirstNames this step doesn't refresh dzf, so the
            // cancellation checks keep testing whatever token is already stored there.
            nextBlock = 115;
        }

        /// <summary>
        /// Resume step for a dzb suspension that then branches on whether the document is a
        /// passport.
        /// </summary>
        private static void ResumeAndCheckPassport(ref int nextBlock, ref int exitBlock, ref int exitCode, System.Exception caughtException, ref int state, ref EnrollMemberIntroduceePage page, ref System.Runtime.CompilerServices.TaskAwaiter awaiter, ref System.Threading.CancellationTokenSource ctsQwerty, ref ImageAnalysisOptions analysisOptions, ref System.Runtime.CompilerServices.TaskAwaiter<Azure.Response<ImageAnalysisResult>> analysisAwaiter, ref Azure.Response<ImageAnalysisResult> analysisResponse, ref System.Runtime.CompilerServices.TaskAwaiter<bool> confirmAwaiter, ref System.Runtime.CompilerServices.TaskAwaiter<CameraResult> cameraAwaiter, ref GlobalDefaults.eIdTypes idType, ref System.Threading.Tasks.TaskCanceledException canceledException, ref System.Exception exception, ref System.Exception innerException, ref hm machine)
        {
            awaiter = machine.dzb;
            machine.dzb = default(System.Runtime.CompilerServices.TaskAwaiter);
            state = -1;
            machine.dyu = -1;
            awaiter.GetResult();
            // pasport gives (1 - 1) * -1 * 9 + 23 = 23; any other type gives (0 - 1) * -1 * 9 + 23
            // = 32. CheckPassport uses the same formula on the path where no suspension happened.
            int block = (((page._PageViewModel.IdType == GlobalDefaults.eIdTypes.pasport) ? 1 : 0) + -1) * -1 * 9 + 23;
            nextBlock = block;
        }

        /// <summary>
        /// Reloads state and page from the machine fields into the by-ref locals every step reads,
        /// then continues at 1.
        /// </summary>
        private static void LoadMachineState(ref int nextBlock, ref int exitBlock, ref int exitCode, System.Exception caughtException, ref int state, ref EnrollMemberIntroduceePage page, ref System.Runtime.CompilerServices.TaskAwaiter awaiter, ref System.Threading.CancellationTokenSource ctsQwerty, ref ImageAnalysisOptions analysisOptions, ref System.Runtime.CompilerServices.TaskAwaiter<Azure.Response<ImageAnalysisResult>> analysisAwaiter, ref Azure.Response<ImageAnalysisResult> analysisResponse, ref System.Runtime.CompilerServices.TaskAwaiter<bool> confirmAwaiter, ref System.Runtime.CompilerServices.TaskAwaiter<CameraResult> cameraAwaiter, ref GlobalDefaults.eIdTypes idType, ref System.Threading.Tasks.TaskCanceledException canceledException, ref System.Exception exception, ref System.Exception innerException, ref hm machine)
        {
            // Steps branch on the local state and act through the local page, so these copies have
            // to be current before any of them runs.
            state = machine.dyu;
            page = machine.dyw;
            nextBlock = 1;
        }

        /// <summary>
        /// Starts the last-name prompt with a fresh cancellation source and continues at 109 to
        /// wait for input.
        /// </summary>
        private static void AskLastName(ref int nextBlock, ref int exitBlock, ref int exitCode, System.Exception caughtException, ref int state, ref EnrollMemberIntroduceePage page, ref System.Runtime.CompilerServices.TaskAwaiter awaiter, ref System.Threading.CancellationTokenSource ctsQwerty, ref ImageAnalysisOptions analysisOptions, ref System.Runtime.CompilerServices.TaskAwaiter<Azure.Response<ImageAnalysisResult>> analysisAwaiter, ref Azure.Response<ImageAnalysisResult> analysisResponse, ref System.Runtime.CompilerServices.TaskAwaiter<bool> confirmAwaiter, ref System.Runtime.CompilerServices.TaskAwaiter<CameraResult> cameraAwaiter, ref GlobalDefaults.eIdTypes idType, ref System.Threading.Tasks.TaskCanceledException canceledException, ref System.Exception exception, ref System.Exception innerException, ref hm machine)
        {
            EnrollMemberIntroduceePage enrollMemberIntroduceePage = page;
            // The new source replaces whatever page._CtsQwerty held before, so a cancellation
            // requested on an earlier source doesn't affect this prompt.
            enrollMemberIntroduceePage._CtsQwerty = new CancellationTokenSource();
            // The title asks the user to enter their last name.
            page._PageViewModel.KeyboardTitle = "Vul uw achternaam in:";
            page._PageViewModel.QwertyKeyboardCtrlIsVisible = true;
            page.QwertyKeyboardCtrl.SetFocus();
            // The token is copied into dzf because CheckCancellation and
            // ResumeAndCheckCancellation read machine.dzf, not the page field.
            machine.dzf = page._CtsQwerty.Token;
            nextBlock = 109;
        }

        /// <summary>
        /// Resumes after a dzb suspension, then applies the same cancellation branch as
        /// CheckCancellation.
        /// </summary>
        private static void ResumeAndCheckCancellation(ref int nextBlock, ref int exitBlock, ref int exitCode, System.Exception caughtException, ref int state, ref EnrollMemberIntroduceePage page, ref System.Runtime.CompilerServices.TaskAwaiter awaiter, ref System.Threading.CancellationTokenSource ctsQwerty, ref ImageAnalysisOptions analysisOptions, ref System.Runtime.CompilerServices.TaskAwaiter<Azure.Response<ImageAnalysisResult>> analysisAwaiter, ref Azure.Response<ImageAnalysisResult> analysisResponse, ref System.Runtime.CompilerServices.TaskAwaiter<bool> confirmAwaiter, ref System.Runtime.CompilerServices.TaskAwaiter<CameraResult> cameraAwaiter, ref GlobalDefaults.eIdTypes idType, ref System.Threading.Tasks.TaskCanceledException canceledException, ref System.Exception exception, ref System.Exception innerException, ref hm machine)
        {
            awaiter = machine.dzb;
            machine.dzb = default(System.Runtime.CompilerServices.TaskAwaiter);
            state = -1;
            machine.dyu = -1;
            awaiter.GetResult();
            // A cancelled token gives 0 * -5 + 104 = 104; otherwise 1 * -5 + 104 = 99.
            int block = (machine.dzf.IsCancellationRequested ? 0 : 1) * -5 + 104;
            nextBlock = block;
        }

        /// <summary>
        /// Shows an alert saying the birthplace has to be typed in, because ID documents only show
        /// the place of issue, then picks between continuing at once and suspending.
        /// </summary>
        private static void ShowBirthPlaceNotice(ref int nextBlock, ref int exitBlock, ref int exitCode, System.Exception caughtException, ref int state, ref EnrollMemberIntroduceePage page, ref System.Runtime.CompilerServices.TaskAwaiter awaiter, ref System.Threading.CancellationTokenSource ctsQwerty, ref ImageAnalysisOptions analysisOptions, ref System.Runtime.CompilerServices.TaskAwaiter<Azure.Response<ImageAnalysisResult>> analysisAwaiter, ref Azure.Response<ImageAnalysisResult> analysisResponse, ref System.Runtime.CompilerServices.TaskAwaiter<bool> confirmAwaiter, ref System.Runtime.CompilerServices.TaskAwaiter<CameraResult> cameraAwaiter, ref GlobalDefaults.eIdTypes idType, ref System.Threading.Tasks.TaskCanceledException canceledException, ref System.Exception exception, ref System.Exception innerException, ref hm machine)
        {
            awaiter = page.DisplayAlertAsync("Vul de volgende gegevens in...", "Geboorteplaats dient handmatig ingevoerd te worden, aangezien ID documenten alleen de plaats van afgifte toont.", "okay").GetAwaiter();
            // A completed awaiter gives 1 * 2 + 112 = 114 and skips the suspension; an incomplete
            // one gives 112.
            int block = (awaiter.IsCompleted ? 1 : 0) * 2 + 112;
            nextBlock = block;
        }

        /// <summary>
        /// Passport branch for the path where the awaiter was already complete, so nothing is
        /// reloaded from dzb and state is left as it is.
        /// </summary>
        private static void CheckPassport(ref int nextBlock, ref int exitBlock, ref int exitCode, System.Exception caughtException, ref int state, ref EnrollMemberIntroduceePage page, ref System.Runtime.CompilerServices.TaskAwaiter awaiter, ref System.Threading.CancellationTokenSource ctsQwerty, ref ImageAnalysisOptions analysisOptions, ref System.Runtime.CompilerServices.TaskAwaiter<Azure.Response<ImageAnalysisResult>> analysisAwaiter, ref Azure.Response<ImageAnalysisResult> analysisResponse, ref System.Runtime.CompilerServices.TaskAwaiter<bool> confirmAwaiter, ref System.Runtime.CompilerServices.TaskAwaiter<CameraResult> cameraAwaiter, ref GlobalDefaults.eIdTypes idType, ref System.Threading.Tasks.TaskCanceledException canceledException, ref System.Exception exception, ref System.Exception innerException, ref hm machine)
        {
            // GetResult on a completed awaiter still rethrows a failure of the awaited task.
            awaiter.GetResult();
            int block = (((page._PageViewModel.IdType == GlobalDefaults.eIdTypes.pasport) ? 1 : 0) + -1) * -1 * 9 + 23;
            nextBlock = block;
        }

        /// <summary>
        /// Sets the capture delay to 100 and ends this pass with exit block 159 and code 125.
        /// </summary>
        private static void DelayCaptureShort(ref int nextBlock, ref int exitBlock, ref int exitCode, System.Exception caughtException, ref int state, ref EnrollMemberIntroduceePage page, ref System.Runtime.CompilerServices.TaskAwaiter awaiter, ref System.Threading.CancellationTokenSource ctsQwerty, ref ImageAnalysisOptions analysisOptions, ref System.Runtime.CompilerServices.TaskAwaiter<Azure.Response<ImageAnalysisResult>> analysisAwaiter, ref Azure.Response<ImageAnalysisResult> analysisResponse, ref System.Runtime.CompilerServices.TaskAwaiter<bool> confirmAwaiter, ref System.Runtime.CompilerServices.TaskAwaiter<CameraResult> cameraAwaiter, ref GlobalDefaults.eIdTypes idType, ref System.Threading.Tasks.TaskCanceledException canceledException, ref System.Exception exception, ref System.Exception innerException, ref hm machine)
        {
            page._CaptureImageCompleted.SetDelay(100);
            exitBlock = 159;
            exitCode = 125;
        }

        /// <summary>
        /// Ends the pass with exit block 159 and code 125 and does nothing else, the same pair the
        /// delay steps write after their one call.
        /// </summary>
        private static void LeaveBlock(ref int nextBlock, ref int exitBlock, ref int exitCode, System.Exception caughtException, ref int state, ref EnrollMemberIntroduceePage page, ref System.Runtime.CompilerServices.TaskAwaiter awaiter, ref System.Threading.CancellationTokenSource ctsQwerty, ref ImageAnalysisOptions analysisOptions, ref System.Runtime.CompilerServices.TaskAwaiter<Azure.Response<ImageAnalysisResult>> analysisAwaiter, ref Azure.Response<ImageAnalysisResult> analysisResponse, ref System.Runtime.CompilerServices.TaskAwaiter<bool> confirmAwaiter, ref System.Runtime.CompilerServices.TaskAwaiter<CameraResult> cameraAwaiter, ref GlobalDefaults.eIdTypes idType, ref System.Threading.Tasks.TaskCanceledException canceledException, ref System.Exception exception, ref System.Exception innerException, ref hm machine)
        {
            exitBlock = 159;
            exitCode = 125;
        }

        /// <summary>
        /// Prompts for first names but reuses the source already in page._CtsQwerty instead of
        /// creating one, so a cancellation requested on that source is also seen by this prompt's
        /// checks.
        /// </summary>
        private static void AskFirstNames(ref int nextBlock, ref int exitBlock, ref int exitCode, System.Exception caughtException, ref int state, ref EnrollMemberIntroduceePage page, ref System.Runtime.CompilerServices.TaskAwaiter awaiter, ref System.Threading.CancellationTokenSource ctsQwerty, ref ImageAnalysisOptions analysisOptions, ref System.Runtime.CompilerServices.TaskAwaiter<Azure.Response<ImageAnalysisResult>> analysisAwaiter, ref Azure.Response<ImageAnalysisResult> analysisResponse, ref System.Runtime.CompilerServices.TaskAwaiter<bool> confirmAwaiter, ref System.Runtime.CompilerServices.TaskAwaiter<CameraResult> cameraAwaiter, ref GlobalDefaults.eIdTypes idType, ref System.Threading.Tasks.TaskCanceledException canceledException, ref System.Exception exception, ref System.Exception innerException, ref hm machine)
        {
            awaiter.GetResult();
            page._PageViewModel.KeyboardTitle = "Vul uw voornamen in:";
            page._PageViewModel.QwertyKeyboardCtrlIsVisible = true;
            page.QwertyKeyboardCtrl.SetFocus();
            // Refreshes dzf from the page so the cancellation checks test this prompt's token
            // rather than an older one.
            machine.dzf = page._CtsQwerty.Token;
            nextBlock = 103;
        }

        /// <summary>
        /// Suspends on the dzb awaiter under state 16, which ResolveResumeBlock maps to 143.
        /// </summary>
        private static void AwaitTaskInState16(ref int nextBlock, ref int exitBlock, ref int exitCode, System.Exception caughtException, ref int state, ref EnrollMemberIntroduceePage page, ref System.Runtime.CompilerServices.TaskAwaiter awaiter, ref System.Threading.CancellationTokenSource ctsQwerty, ref ImageAnalysisOptions analysisOptions, ref System.Runtime.CompilerServices.TaskAwaiter<Azure.Response<ImageAnalysisResult>> analysisAwaiter, ref Azure.Response<ImageAnalysisResult> analysisResponse, ref System.Runtime.CompilerServices.TaskAwaiter<bool> confirmAwaiter, ref System.Runtime.CompilerServices.TaskAwaiter<CameraResult> cameraAwaiter, ref GlobalDefaults.eIdTypes idType, ref System.Threading.Tasks.TaskCanceledException canceledException, ref System.Exception exception, ref System.Exception innerException, ref hm machine)
        {
            state = 16;
            machine.dyu = 16;
            machine.dzb = awaiter;
            machine.dyv.AwaitUnsafeOnCompleted(ref awaiter, ref machine);
            exitBlock = 159;
            exitCode = 126;
        }

        /// <summary>
        /// Has the same effect as DelayCaptureShort as shown: delay 100, exit block 159, code 125.
        /// </summary>
        private static void RestartCaptureShort(ref int nextBlock, ref int exitBlock, ref int exitCode, System.Exception caughtException, ref int state, ref EnrollMemberIntroduceePage page, ref System.Runtime.CompilerServices.TaskAwaiter awaiter, ref System.Threading.CancellationTokenSource ctsQwerty, ref ImageAnalysisOptions analysisOptions, ref System.Runtime.CompilerServices.TaskAwaiter<Azure.Response<ImageAnalysisResult>> analysisAwaiter, ref Azure.Response<ImageAnalysisResult> analysisResponse, ref System.Runtime.CompilerServices.TaskAwaiter<bool> confirmAwaiter, ref System.Runtime.CompilerServices.TaskAwaiter<CameraResult> cameraAwaiter, ref GlobalDefaults.eIdTypes idType, ref System.Threading.Tasks.TaskCanceledException canceledException, ref System.Exception exception, ref System.Exception innerException, ref hm machine)
        {
            page._CaptureImageCompleted.SetDelay(100);
            exitBlock = 159;
            exitCode = 125;
        }

        /// <summary>
        /// Shows the driving-licence alert: first names, last name and birthplace must be typed in
        /// because the licence carries too little information.
        /// </summary>
        private static void ShowDrivingLicenceNotice(ref int nextBlock, ref int exitBlock, ref int exitCode, System.Exception caughtException, ref int state, ref EnrollMemberIntroduceePage page, ref System.Runtime.CompilerServices.TaskAwaiter awaiter, ref System.Threading.CancellationTokenSource ctsQwerty, ref ImageAnalysisOptions analysisOptions, ref System.Runtime.CompilerServices.TaskAwaiter<Azure.Response<ImageAnalysisResult>> analysisAwaiter, ref Azure.Response<ImageAnalysisResult> analysisResponse, ref System.Runtime.CompilerServices.TaskAwaiter<bool> confirmAwaiter, ref System.Runtime.CompilerServices.TaskAwaiter<CameraResult> cameraAwaiter, ref GlobalDefaults.eIdTypes idType, ref System.Threading.Tasks.TaskCanceledException canceledException, ref System.Exception exception, ref System.Exception innerException, ref hm machine)
        {
            awaiter = page.DisplayAlertAsync("Vul de volgende gegevens in...", "Naam, achternaam en geboorteplaats dient handmatig ingevoerd te worden, aangezien het rijbewijs onvoldoende informatie heeft.", "okay").GetAwaiter();
            // A completed awaiter gives 1 * 2 + 96 = 98; an incomplete one gives 96, the
            // suspension path.
            int block = (awaiter.IsCompleted ? 1 : 0) * 2 + 96;
            nextBlock = block;
        }

        /// <summary>
        /// Cancellation branch used when no awaiter has to be resumed first; it reads dzf, the
        /// token stored by the last prompt step that set it.
        /// </summary>
        private static void CheckCancellation(ref int nextBlock, ref int exitBlock, ref int exitCode, System.Exception caughtException, ref int state, ref EnrollMemberIntroduceePage page, ref System.Runtime.CompilerServices.TaskAwaiter awaiter, ref System.Threading.CancellationTokenSource ctsQwerty, ref ImageAnalysisOptions analysisOptions, ref System.Runtime.CompilerServices.TaskAwaiter<Azure.Response<ImageAnalysisResult>> analysisAwaiter, ref Azure.Response<ImageAnalysisResult> analysisResponse, ref System.Runtime.CompilerServices.TaskAwaiter<bool> confirmAwaiter, ref System.Runtime.CompilerServices.TaskAwaiter<CameraResult> cameraAwaiter, ref GlobalDefaults.eIdTypes idType, ref System.Threading.Tasks.TaskCanceledException canceledException, ref System.Exception exception, ref System.Exception innerException, ref hm machine)
        {
            // A requested cancellation gives 104; otherwise 99, the same targets as
            // ResumeAndCheckCancellation.
            int block = (machine.dzf.IsCancellationRequested ? 0 : 1) * -5 + 104;
            nextBlock = block;
        }

        /// <summary>
        /// Resumes after the image analysis, keeps the response and starts page.DumpResultData on
        /// it.
        /// </summary>
        private static void ResumeAfterAnalysis(ref int nextBlock, ref int exitBlock, ref int exitCode, System.Exception caughtException, ref int state, ref EnrollMemberIntroduceePage page, ref System.Runtime.CompilerServices.TaskAwaiter awaiter, ref System.Threading.CancellationTokenSource ctsQwerty, ref ImageAnalysisOptions analysisOptions, ref System.Runtime.CompilerServices.TaskAwaiter<Azure.Response<ImageAnalysisResult>> analysisAwaiter, ref Azure.Response<ImageAnalysisResult> analysisResponse, ref System.Runtime.CompilerServices.TaskAwaiter<bool> confirmAwaiter, ref System.Runtime.CompilerServices.TaskAwaiter<CameraResult> cameraAwaiter, ref GlobalDefaults.eIdTypes idType, ref System.Threading.Tasks.TaskCanceledException canceledException, ref System.Exception exception, ref System.Exception innerException, ref hm machine)
        {
            analysisAwaiter = machine.dzc;
            // Resetting dzc releases the completed analysis awaiter before its result is taken.
            machine.dzc = default(System.Runtime.CompilerServices.TaskAwaiter<Azure.Response<ImageAnalysisResult>>);
            state = -1;
            machine.dyu = -1;
            // GetResult returns the Azure.Response, or rethrows the analysis failure with state
            // already at -1.
            analysisResponse = analysisAwaiter.GetResult();
            // The response goes into dza so it stays reachable from the machine if DumpResultData
            // has to be awaited across a suspension.
            machine.dza = analysisResponse;
            awaiter = page.DumpResultData(machine.dza).GetAwaiter();
            // A completed awaiter gives 1 * 2 + 20 = 22; an incomplete one gives 20, where the
            // suspension would be set up.
            int block = (awaiter.IsCompleted ? 1 : 0) * 2 + 20;
            nextBlock = block;
        }

        /// <summary>
        /// Sets the capture delay to 500, between the 100 of the short steps and the 1000 set when
        /// switching to the back of an ID card.
        /// </summary>
        private static void DelayCaptureMedium(ref int nextBlock, ref int exitBlock, ref int exitCode, System.Exception caughtException, ref int state, ref EnrollMemberIntroduceePage page, ref System.Runtime.CompilerServices.TaskAwaiter awaiter, ref System.Threading.CancellationTokenSource ctsQwerty, ref ImageAnalysisOptions analysisOptions, ref System.Runtime.CompilerServices.TaskAwaiter<Azure.Response<ImageAnalysisResult>> analysisAwaiter, ref Azure.Response<ImageAnalysisResult> analysisResponse, ref System.Runtime.CompilerServices.TaskAwaiter<bool> confirmAwaiter, ref System.Runtime.CompilerServices.TaskAwaiter<CameraResult> cameraAwaiter, ref GlobalDefaults.eIdTypes idType, ref System.Threading.Tasks.TaskCanceledException canceledException, ref System.Exception exception, ref System.Exception innerException, ref hm machine)
        {
            page._CaptureImageCompleted.SetDelay(500);
            exitBlock = 159;
            exitCode = 125;
        }
    }
}
