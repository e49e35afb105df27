/*
 * Turns each service announcement, received with its source address and host name, into connection
 * details for subscribers. ProcessAnnounce runs a small state machine that drops null messages,
 * announcements from this station's own address and those whose app version differs from the
 * current one. It then builds one response per offered service in a fixed order: delta sync, live
 * sync, payment processor, and mobile announce on iOS only. Each response goes through
 * ProcessResponse, which raises HostDetected synchronously when the response is valid and did not
 * come from the own address. NetworkHelper supplies the own-address test and an IPv4 subnet
 * comparison.
 */
using CommunityToolkit.Mvvm.Messaging;

using PrinoVex.Communication.Models;
using PrinoVex.Helpers;

using Makaretu.Dns;

using Microsoft.Extensions.Logging;
using Microsoft.Maui.Devices;

using System;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading;

namespace PrinoVex.Communication;

/// <summary>
///     A class to handle all DNS announcement requests. Nothing else.
/// </summary>
internal partial class DnsProcessor
{
    /// <summary>
    ///     Connection and protocol details for problem free communication.
    /// </summary>
    /// <param name="source">
    ///     A reference to this <see cref="DnsProcessor"/> that is constantly listening for announcements, firing
    ///     the event as soon as an announcement is received and processed.
    /// </param>
    /// <param name="ConnectionDetails">
    ///     The connection and protocol details required for communication with the PrinoVex Server.
    /// </param>
    public delegate void HostDetectedHandler(DnsProcessor source, BrivevioDnsServerResponse ConnectionDetails);

    /// <summary>
    /// Raised synchronously inside ProcessAnnounce, on the caller's thread, once per accepted
    /// service response, with this processor as source. Stop sets it back to null.
    /// </summary>
    public event HostDetectedHandler? HostDetected;

    /// <summary>
    ///     <inheritdoc cref="ILogger"/>
    /// </summary>
    private readonly ILogger<DnsProcessor> _Log;

    /// <summary>
    /// Created lazily by Instance on its first read; the private constructor leaves Instance as the
    /// only way to get a processor.
    /// </summary>
    private static DnsProcessor? _Instance;

    /// <summary>
    ///     The one processor every reader hands its announcements to.
    /// </summary>
    public static DnsProcessor Instance => _Instance ??= new DnsProcessor();

    /// <summary>
    /// Private, so every caller goes through Instance and shares the one HostDetected subscriber
    /// list.
    /// </summary>
    private DnsProcessor()
    {
        // Reads App.Engine.LogFactory, so the first read of Instance must come after the engine
        // and its log factory exist.
        _Log = App.Engine.LogFactory.CreateLogger<DnsProcessor>();
    }

    /// <summary>
    /// Shape shared by every step of ProcessAnnounce: a step either writes nextState to choose the
    /// next step or sets exitCode to zero or more to stop the loop.
    /// </summary>
    private delegate void AnnounceStep(ref int nextState, ref int exitCode, ref int spare, ref DefaultInterpolatedStringHandler logMessage, DnsResponderAnnounce message, IPAddress sourceServer, DnsProcessor processor, string hostName);

    /// <summary>
    /// Shape of the single send step that RunResponseStep calls; the step builds the response
    /// through the ref parameter and passes it on to ProcessResponse.
    /// </summary>
    private delegate void ResponseStep(ref int nextState, ref int exitCode, ref int spare, ref BrivevioDnsServerResponse response, DnsResponderAnnounce message, IPAddress sourceServer, string hostName, DnsProcessor processor);

    /// <summary>
    ///     Turns one announcement into a response per service it offers (delta sync, live sync,
    ///     payment processor, mobile announce), unless it is our own or of another app version.
    /// </summary>
    public void ProcessAnnounce(DnsResponderAnnounce message, IPAddress sourceServer, string hostName)
    {
        // nextState starts at the null check (0); exitCode stays negative for as long as the loop
        // should keep running.
        int nextState = 0, exitCode = -1, spare = 0;
        var logMessage = new DefaultInterpolatedStringHandler();
        while (exitCode < 0)
        {
            // Maps each state to its step. Trace for a non-null message from another address, on
            // the same version, with debug off, offering only live sync: 0→8→10→12→14→16→17 (live
            // sync sent, no payment)→20 (no mobile)→22. State 22 falls to the default step, which
            // stops. States 13 and 14 share one step, so the debug line below can depend on the
            // state alone.
            AnnounceStep step = nextState switch
            {
                0 => CheckMessagePresent,
                7 => ExitAnnouncementEarly,
                8 => CheckOwnAddress,
                9 => ExitAnnouncementSkipped,
                10 => CheckAppVersion,
                11 => ExitAnnouncementLate,
                12 => CheckDebugLogging,
                13 or 14 => CheckDeltaSyncServer,
                15 => AnnounceDeltaSyncAndCheckLiveSync,
                16 => CheckLiveSyncServer,
                17 => AnnounceLiveSyncAndCheckPayment,
                18 => CheckPaymentProcessor,
                19 => AnnouncePaymentAndCheckMobileAnnounce,
                20 => CheckMobileAnnounceProcessor,
                21 => AnnounceMobileAnnounceAndFinish,
                _ => ExitAnnouncementCompleted,
            };
            // State 13 is reached only when debug logging is on, so the feature list is logged
            // once per accepted announcement, just before the service checks begin.
            if (nextState == 13)
                _Log.LogDebug("Announcement of {hostName} ({ip}): {features}", hostName, sourceServer, message.Features);
            // The steps are static and reach the logger and the announce helpers through the
            // processor passed here.
            step(ref nextState, ref exitCode, ref spare, ref logMessage, message, sourceServer, this, hostName);
        }
    }

    /// <summary>
    /// The three fixed-service helpers differ only in which send step they hand to RunResponseStep.
    /// </summary>
    private void AnnounceDeltaSyncServer(DnsResponderAnnounce message, IPAddress sourceServer, string hostName) => RunResponseStep(SendDeltaSyncResponse, message, sourceServer, hostName);

    private void AnnounceLiveSyncServer(DnsResponderAnnounce message, IPAddress sourceServer, string hostName) => RunResponseStep(SendLiveSyncResponse, message, sourceServer, hostName);

    private void AnnouncePaymentProcessor(DnsResponderAnnounce message, IPAddress sourceServer, string hostName) => RunResponseStep(SendPaymentProcessorResponse, message, sourceServer, hostName);

    /// <summary>
    /// Runs one send step once, with no loop. Each send step finishes in a single call: it builds
    /// its response and passes it to ProcessResponse before it sets exitCode.
    /// </summary>
    private void RunResponseStep(ResponseStep step, DnsResponderAnnounce message, IPAddress sourceServer, string hostName)
    {
        int nextState = 0, exitCode = -1, spare = 0;
        // Placeholder value; the step replaces it with a fully filled response before that
        // response is used.
        var response = new BrivevioDnsServerResponse();
        step(ref nextState, ref exitCode, ref spare, ref response, message, sourceServer, hostName, this);
    }

    /// <summary>
    /// Mobile announce path. State 23 checks the platform, and 24 logs and stops on anything but
    /// iOS. State 27 checks debug logging, and 25 logs and carries on into 26, which sends the
    /// response and stops. On iOS with debug off the path is 23→27→26.
    /// </summary>
    private void AnnounceMobileAnnounceProcessor(DnsResponderAnnounce message, IPAddress sourceServer, string hostName)
    {
        int nextState = 23, exitCode = -1, spare = 0;
        var response = new BrivevioDnsServerResponse();
        // Loops until a step sets exitCode; both stopping steps, 24 and 26, set it to zero.
        while (exitCode < 0)
        {
            switch (nextState)
            {
                case 23: CheckIosPlatform(ref nextState, ref exitCode, ref spare, ref response, this, message, sourceServer, hostName); break;
                case 24: LogMobileAnnounceUnsupported(ref nextState, ref exitCode, ref spare, ref response, this, message, sourceServer, hostName); break;
                case 27: CheckDebugLoggingForMobileAnnounce(ref nextState, ref exitCode, ref spare, ref response, this, message, sourceServer, hostName); break;
                case 25:
                    _Log.LogDebug("Mobile announce processor {hostName} ({ip}).", hostName, sourceServer);
                    // goto case 26 carries on to the send, so the debug line only adds logging and
                    // the response is still sent.
                    goto case 26;
                case 26: SendMobileAnnounceResponse(ref nextState, ref exitCode, ref spare, ref response, this, message, sourceServer, hostName); break;
                default: ExitMobileAnnounce(ref nextState, ref exitCode, ref spare, ref response, this, message, sourceServer, hostName); break;
            }
        }
    }

    /// <summary>
    ///     Raises HostDetected for a response with valid connection details that is not our own.
    /// </summary>
    private void ProcessResponse(BrivevioDnsServerResponse response, IPAddress sourceServer)
    {
        // State 31 checks validity, 33 checks the source address, and 35, through the default,
        // raises the event. States 32 and 34 stop without raising, so an invalid response, or one
        // from this station's address, never reaches subscribers.
        int nextState = 31, exitCode = -1, spare = 0;
        while (exitCode < 0)
        {
            switch (nextState)
            {
                case 31: CheckConnectionDetails(ref nextState, ref exitCode, ref spare, response, sourceServer, this); break;
                case 32: ExitResponseInvalid(ref nextState, ref exitCode, ref spare, response, sourceServer, this); break;
                case 33: CheckResponseFromOwnAddress(ref nextState, ref exitCode, ref spare, response, sourceServer, this); break;
                case 34: ExitResponseOwnAddress(ref nextState, ref exitCode, ref spare, response, sourceServer, this); break;
                default: RaiseHostDetected(ref nextState, ref exitCode, ref spare, response, sourceServer, this); break;
            }
        }
    }

    /// <summary>
    ///     Drops every listener; a reader that starts later subscribes again.
    /// </summary>
    public void Stop() => HostDetected = null;

    private static void CheckLiveSyncServer(ref int nextState, ref int exitCode, ref int spare, ref DefaultInterpolatedStringHandler logMessage, DnsResponderAnnounce message, IPAddress sourceServer, DnsProcessor processor, string hostName)
    {
        // Same 17-or-18 choice as the other branches, written arithmetically: live sync gives
        // 0*1+17 = 17, and no live sync gives 1*1+17 = 18.
        nextState = (message.IsLiveSyncServer() ? 0 : 1) * 1 + 17;
    }

    private static void CheckDeltaSyncServer(ref int nextState, ref int exitCode, ref int spare, ref DefaultInterpolatedStringHandler logMessage, DnsResponderAnnounce message, IPAddress sourceServer, DnsProcessor processor, string hostName)
    {
        // Delta sync goes to 15, which sends and then checks live sync; otherwise 16 checks live
        // sync only.
        nextState = message.IsDeltaSyncServer() ? 15 : 16;
    }

    private static void CheckAppVersion(ref int nextState, ref int exitCode, ref int spare, ref DefaultInterpolatedStringHandler logMessage, DnsResponderAnnounce message, IPAddress sourceServer, DnsProcessor processor, string hostName)
    {
        // Any difference, older or newer, sends the announcement to state 11 and ends it, so
        // responses come only from stations on exactly the current version.
        nextState = App.Engine.CurrentVersion.CompareTo(message.AppVersion) != 0 ? 11 : 12;
    }

    private static void CheckMobileAnnounceProcessor(ref int nextState, ref int exitCode, ref int spare, ref DefaultInterpolatedStringHandler logMessage, DnsResponderAnnounce message, IPAddress sourceServer, DnsProcessor processor, string hostName)
    {
        // State 21 hands off to the mobile announce path; 22 falls to the default step and ends
        // the announcement.
        nextState = message.IsMobileAnnounceProcessor() ? 21 : 22;
    }

    private static void CheckIosPlatform(ref int nextState, ref int exitCode, ref int spare, ref BrivevioDnsServerResponse response, DnsProcessor processor, DnsResponderAnnounce message, IPAddress sourceServer, string hostName)
    {
        // Only iOS continues toward the send (27); every other platform goes to 24, which logs and
        // stops.
        nextState = DeviceInfo.Platform != DevicePlatform.iOS ? 24 : 27;
    }

    private static void CheckOwnAddress(ref int nextState, ref int exitCode, ref int spare, ref DefaultInterpolatedStringHandler logMessage, DnsResponderAnnounce message, IPAddress sourceServer, DnsProcessor processor, string hostName)
    {
        // A station's own announcement is dropped at state 9, before any version check or
        // response.
        nextState = NetworkHelper.IsOwnIP(sourceServer) ? 9 : 10;
    }

    private static void RaiseHostDetected(ref int nextState, ref int exitCode, ref int spare, BrivevioDnsServerResponse response, IPAddress sourceServer, DnsProcessor processor)
    {
        // ?.Invoke reads the field once, so a Stop racing with this line cannot turn the call into
        // one on null; with no subscribers nothing is raised.
        processor.HostDetected?.Invoke(processor, response);
        // Ends the ProcessResponse loop; this is its only exit that delivers a response.
        exitCode = 0;
    }

    private static void AnnounceLiveSyncAndCheckPayment(ref int nextState, ref int exitCode, ref int spare, ref DefaultInterpolatedStringHandler logMessage, DnsResponderAnnounce message, IPAddress sourceServer, DnsProcessor processor, string hostName)
    {
        // Live sync is sent before payment is checked, which keeps the fixed order delta, live,
        // payment, mobile.
        processor.AnnounceLiveSyncServer(message, sourceServer, hostName);
        nextState = message.IsPaymentProcessor() ? 19 : 20;
    }

    private static void ExitAnnouncementEarly(ref int nextState, ref int exitCode, ref int spare, ref DefaultInterpolatedStringHandler logMessage, DnsResponderAnnounce message, IPAddress sourceServer, DnsProcessor processor, string hostName)
    {
        // State 7: a null message ends processing with nothing logged or sent.
        exitCode = 0;
    }

    private static void ExitAnnouncementSkipped(ref int nextState, ref int exitCode, ref int spare, ref DefaultInterpolatedStringHandler logMessage, DnsResponderAnnounce message, IPAddress sourceServer, DnsProcessor processor, string hostName)
    {
        // State 9: the announcement came from this station's own address.
        exitCode = 0;
    }

    private static void ExitStep(ref int nextState, ref int exitCode, ref int spare)
    {
        exitCode = 0;
    }

    private static void ExitAnnouncementLate(ref int nextState, ref int exitCode, ref int spare, ref DefaultInterpolatedStringHandler logMessage, DnsResponderAnnounce message, IPAddress sourceServer, DnsProcessor processor, string hostName)
    {
        // State 11: the announcement's app version differs from the current one.
        exitCode = 0;
    }

    private static void RetryAddHandler(ref int nextState, ref int exitCode, ref int spare, ref HostDetectedHandler observed, ref HostDetectedHandler expected, ref HostDetectedHandler combined, DnsProcessor processor, HostDetectedHandler handler)
    {
        expected = observed;
        combined = (HostDetectedHandler)Delegate.Combine(expected, handler);
        observed = Interlocked.CompareExchange(ref processor.HostDetected, combined, expected);
        nextState = observed == expected ? 2 : 1;
    }

    private static void CheckPaymentProcessor(ref int nextState, ref int exitCode, ref int spare, ref DefaultInterpolatedStringHandler logMessage, DnsResponderAnnounce message, IPAddress sourceServer, DnsProcessor processor, string hostName)
    {
        // Reached from 18 when there was no live sync; makes the same 19-or-20 choice as
        // AnnounceLiveSyncAndCheckPayment.
        nextState = message.IsPaymentProcessor() ? 19 : 20;
    }

    private static void ExitResponseInvalid(ref int nextState, ref int exitCode, ref int spare, BrivevioDnsServerResponse response, IPAddress sourceServer, DnsProcessor processor)
    {
        // State 32: the response failed IsValid, so no event is raised.
        exitCode = 0;
    }

    private static void ExitAnnouncementCompleted(ref int nextState, ref int exitCode, ref int spare, ref DefaultInterpolatedStringHandler logMessage, DnsResponderAnnounce message, IPAddress sourceServer, DnsProcessor processor, string hostName)
    {
        // Default step, reached at state 22 when no mobile announce is offered; ends a completed
        // announcement.
        exitCode = 0;
    }

    private static void ExitHandlerUpdate(ref int nextState, ref int exitCode, ref int spare, ref HostDetectedHandler observed, ref HostDetectedHandler expected, ref HostDetectedHandler combined, DnsProcessor processor, HostDetectedHandler handler)
    {
        exitCode = 0;
    }

    private static void ExitMobileAnnounce(ref int nextState, ref int exitCode, ref int spare, ref BrivevioDnsServerResponse response, DnsProcessor processor, DnsResponderAnnounce message, IPAddress sourceServer, string hostName)
    {
        exitCode = 0;
    }

    private static void SendDeltaSyncResponse(ref int nextState, ref int exitCode, ref int spare, ref BrivevioDnsServerResponse response, DnsResponderAnnounce message, IPAddress sourceServer, string hostName, DnsProcessor processor)
    {
        // Version is this station's current version, not the announcer's. The port comes from the
        // announcement, FingerPrint takes its CID, and ClientIP and HostName record where it came
        // from.
        response = new BrivevioDnsServerResponse()
        {
            Version = App.Engine.CurrentVersion,
            MessageType = DnsResponderAnnounce.eMessageType.delta_sync_port,
            Port = message.GetDeltaSyncPort(),
            FingerPrint = message.CID,
            ClientIP = sourceServer,
            HostName = hostName
        };
        // Runs synchronously, so HostDetected handlers for the delta sync response finish before
        // the live sync branch is chosen.
        processor.ProcessResponse(response, sourceServer);
        exitCode = 0;
    }

    private static void AnnounceDeltaSyncAndCheckLiveSync(ref int nextState, ref int exitCode, ref int spare, ref DefaultInterpolatedStringHandler logMessage, DnsResponderAnnounce message, IPAddress sourceServer, DnsProcessor processor, string hostName)
    {
        // The delta sync response and its handlers have already run by the time this branch picks
        // 17 or 18.
        processor.AnnounceDeltaSyncServer(message, sourceServer, hostName);
        nextState = message.IsLiveSyncServer() ? 17 : 18;
    }

    private static void SendMobileAnnounceResponse(ref int nextState, ref int exitCode, ref int spare, ref BrivevioDnsServerResponse response, DnsProcessor processor, DnsResponderAnnounce message, IPAddress sourceServer, string hostName)
    {
        // Same fields as the other send steps, with the mobile announce port and message type.
        response = new BrivevioDnsServerResponse()
        {
            Version = App.Engine.CurrentVersion,
            MessageType = DnsResponderAnnounce.eMessageType.mobile_announce_port,
            Port = message.GetMobileAnnouncePort(),
            FingerPrint = message.CID,
            ClientIP = sourceServer,
            HostName = hostName
        };
        processor.ProcessResponse(response, sourceServer);
        exitCode = 0;
    }

    private static void SendLiveSyncResponse(ref int nextState, ref int exitCode, ref int spare, ref BrivevioDnsServerResponse response, DnsResponderAnnounce message, IPAddress sourceServer, string hostName, DnsProcessor processor)
    {
        // Mirrors SendDeltaSyncResponse, with the live sync port and message type.
        response = new BrivevioDnsServerResponse()
        {
            Version = App.Engine.CurrentVersion,
            MessageType = DnsResponderAnnounce.eMessageType.live_sync_port,
            Port = message.GetLiveSyncPort(),
            FingerPrint = message.CID,
            ClientIP = sourceServer,
            HostName = hostName
        };
        processor.ProcessResponse(response, sourceServer);
        exitCode = 0;
    }

    private static void CheckMessagePresent(ref int nextState, ref int exitCode, ref int spare, ref DefaultInterpolatedStringHandler logMessage, DnsResponderAnnounce message, IPAddress sourceServer, DnsProcessor processor, string hostName)
    {
        // Every later step calls members on message, so they all rely on this check running first.
        nextState = message == null ? 7 : 8;
    }

    private static void AnnouncePaymentAndCheckMobileAnnounce(ref int nextState, ref int exitCode, ref int spare, ref DefaultInterpolatedStringHandler logMessage, DnsResponderAnnounce message, IPAddress sourceServer, DnsProcessor processor, string hostName)
    {
        processor.AnnouncePaymentProcessor(message, sourceServer, hostName);
        // After payment, state 21 runs the mobile path and 22 ends the announcement.
        nextState = message.IsMobileAnnounceProcessor() ? 21 : 22;
    }

    private static void CheckConnectionDetails(ref int nextState, ref int exitCode, ref int spare, BrivevioDnsServerResponse response, IPAddress sourceServer, DnsProcessor processor)
    {
        // IsValid alone decides whether the response may go on to the address check; an invalid
        // response stops at 32.
        nextState = response.IsValid() ? 33 : 32;
    }

    private static void AnnounceMobileAnnounceAndFinish(ref int nextState, ref int exitCode, ref int spare, ref DefaultInterpolatedStringHandler logMessage, DnsResponderAnnounce message, IPAddress sourceServer, DnsProcessor processor, string hostName)
    {
        // The mobile path runs its own loop to completion inside this call.
        processor.AnnounceMobileAnnounceProcessor(message, sourceServer, hostName);
        // The announcement ends here, not through the default step.
        exitCode = 0;
    }

    private static void BeginAddHandler(ref int nextState, ref int exitCode, ref int spare, ref HostDetectedHandler observed, ref HostDetectedHandler expected, ref HostDetectedHandler combined, DnsProcessor processor, HostDetectedHandler handler)
    {
        observed = processor.HostDetected;
        expected = observed;
        combined = (HostDetectedHandler)Delegate.Combine(expected, handler);
        observed = Interlocked.CompareExchange(ref processor.HostDetected, combined, expected);
        nextState = observed == expected ? 2 : 1;
    }

    private static void ExitResponseOwnAddress(ref int nextState, ref int exitCode, ref int spare, BrivevioDnsServerResponse response, IPAddress sourceServer, DnsProcessor processor)
    {
        // State 34: the response came from this station's own address.
        exitCode = 0;
    }

    private static void BeginRemoveHandler(ref int nextState, ref int exitCode, ref int spare, ref HostDetectedHandler observed, ref HostDetectedHandler expected, ref HostDetectedHandler remaining, DnsProcessor processor, HostDetectedHandler handler)
    {
        observed = processor.HostDetected;
        expected = observed;
        remaining = (HostDetectedHandler)Delegate.Remove(expected, handler);
        observed = Interlocked.CompareExchange(ref processor.HostDetected, remaining, expected);
        nextState = observed == expected ? 5 : 4;
    }

    private static void RetryRemoveHandler(ref int nextState, ref int exitCode, ref int spare, ref HostDetectedHandler observed, ref HostDetectedHandler expected, ref HostDetectedHandler remaining, DnsProcessor processor, HostDetectedHandler handler)
    {
        expected = observed;
        remaining = (HostDetectedHandler)Delegate.Remove(expected, handler);
        observed = Interlocked.CompareExchange(ref processor.HostDetected, remaining, expected);
        nextState = observed == expected ? 5 : 4;
    }

    private static void CheckResponseFromOwnAddress(ref int nextState, ref int exitCode, ref int spare, BrivevioDnsServerResponse response, IPAddress sourceServer, DnsProcessor processor)
    {
        // Same test as CheckOwnAddress, applied again at the point where the event would be
        // raised.
        nextState = NetworkHelper.IsOwnIP(sourceServer) ? 34 : 35;
    }

    private static void SendPaymentProcessorResponse(ref int nextState, ref int exitCode, ref int spare, ref BrivevioDnsServerResponse response, DnsResponderAnnounce message, IPAddress sourceServer, string hostName, DnsProcessor processor)
    {
        // Mirrors SendDeltaSyncResponse, with the payment processor port and message type.
        response = new BrivevioDnsServerResponse()
        {
            Version = App.Engine.CurrentVersion,
            MessageType = DnsResponderAnnounce.eMessageType.payment_processor_port,
            Port = message.GetPaymentProcessorPort(),
            FingerPrint = message.CID,
            ClientIP = sourceServer,
            HostName = hostName
        };
        processor.ProcessResponse(response, sourceServer);
        exitCode = 0;
    }

    private static void CheckDebugLoggingForMobileAnnounce(ref int nextState, ref int exitCode, ref int spare, ref BrivevioDnsServerResponse response, DnsProcessor processor, DnsResponderAnnounce message, IPAddress sourceServer, string hostName)
    {
        // With debug on, the path goes through 25 to log before sending; with debug off it goes
        // straight to 26.
        nextState = processor._Log.IsEnabled(LogLevel.Debug) ? 25 : 26;
    }

    private static void CheckDebugLogging(ref int nextState, ref int exitCode, ref int spare, ref DefaultInterpolatedStringHandler logMessage, DnsResponderAnnounce message, IPAddress sourceServer, DnsProcessor processor, string hostName)
    {
        // Chooses 13 (log features, then check delta sync) or 14 (check delta sync only).
        nextState = processor._Log.IsEnabled(LogLevel.Debug) ? 13 : 14;
    }

    private static void ExitHandlerUpdateWithCode(ref int nextState, ref int exitCode, ref int spare, ref HostDetectedHandler observed, ref HostDetectedHandler expected, ref HostDetectedHandler combined, DnsProcessor processor, HostDetectedHandler handler)
    {
        exitCode = 3;
    }

    private static void LogMobileAnnounceUnsupported(ref int nextState, ref int exitCode, ref int spare, ref BrivevioDnsServerResponse response, DnsProcessor processor, DnsResponderAnnounce message, IPAddress sourceServer, string hostName)
    {
        // Stops the mobile path only; the fixed services of the same announcement were already
        // sent before this path started.
        processor._Log.LogDebug("Mobile announce processor is ONLY supported on Apple iOS devices. Skipping.");
        exitCode = 0;
    }
}

/// <summary>
/// Address checks for the discovery of the other stations.
/// </summary>
internal static class NetworkHelper
{
    /// <summary>
    /// True when the address is this station's own sync address (its setting), so that the
    /// station does not take its own announcement for another one.
    /// </summary>
    public static bool IsOwnIP(IPAddress address) => address.Equals(App.Engine.LocalIP);

    /// <summary>
    /// True when both IPv4 addresses lie in the subnet that the mask gives the first one.
    /// </summary>
    public static bool IsInSubnet(IPAddress address, IPAddress mask, IPAddress other)
    {
        // GetAddressBytes gives 4 bytes for IPv4 and 16 for IPv6.
        byte[] a = address.GetAddressBytes(), m = mask.GetAddressBytes(), o = other.GetAddressBytes();
        // Any IPv6 input gives false rather than a comparison.
        if (a.Length != 4 || m.Length != 4 || o.Length != 4)
            return false;
        for (var i = 0; i < 4; i++)
        {
            if ((a[i] & m[i]) != (o[i] & m[i]))
                return false;
        }
        return true;
    }
}
