/*
 * Code-behind for a camera test dialog that binds to a PtpTestViewModel. It starts device
 * discovery on the shared CanonPtpCameraService and exposes commands that wrap the handler
 * methods. Property-change notifications are posted through the dispatcher. Two view-model
 * property names also trigger work here: resizing the dialog and updating the live-view image
 * source.
 */
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using PrinoVex.Shared.Helpers;
using PrinoVex.Shared.Services.Ptp;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace PrinoVex.Platforms.Windows;

public partial class PtpViewerWindows : INotifyPropertyChanged
{
    /// <summary>
    /// Get-only commands, each assigned once at the end of the constructor.
    /// </summary>
    public AsyncRelayCommand GetDeviceInfoCommand { get; }
    public AsyncRelayCommand InitSessionCommand { get; }
    public AsyncRelayCommand CloseSessionCommand { get; }
    /// <summary>
    /// The zoom commands take a uint parameter from the binding.
    /// </summary>
    public AsyncRelayCommand<uint> ZoomInCommand { get; }
    public AsyncRelayCommand<uint> ZoomOutCommand { get; }
    public AsyncRelayCommand GetZoomInfoCommand { get; }
    public AsyncRelayCommand GetAfModeCommand { get; }
    public AsyncRelayCommand GetExposureModeCommand { get; }
    public AsyncRelayCommand GetTemperatureCommand { get; }
    public AsyncRelayCommand GetLiveViewModeCommand { get; }
    public AsyncRelayCommand AutoFocusCommand { get; }
    public AsyncRelayCommand<string> SetExposureModeCommand { get; }
    public AsyncRelayCommand CapturePhotoCommand { get; }
    public AsyncRelayCommand StartMovieCommand { get; }
    public AsyncRelayCommand StopMovieCommand { get; }
    public RelayCommand ShowCameraLogsCommand { get; }
    public AsyncRelayCommand LoadCameraPropertiesCommand { get; }
    /// <summary>
    /// These take a nullable property, so a binding without a selection still passes a value.
    /// </summary>
    public AsyncRelayCommand<PtpCameraProperty?> ToggleCapabilitiesCommand { get; }
    public AsyncRelayCommand<PtpCameraProperty?> SetPropertyCommand { get; }

    /// <summary>
    /// Created with the window and never replaced, so bindings keep the same collection instance.
    /// </summary>
    public ObservableCollection<PtpCameraProperty> CameraProperties { get; } = new();

    protected override void OnPropertyChanged(PropertyChangedEventArgs? e)
    {
        // A null or empty name skips the dispatcher and is raised immediately on the calling
        // thread.
        if (e == null || string.IsNullOrEmpty(e.PropertyName))
        {
            base.OnPropertyChanged(e);
            return;
        }

        // The special handling runs only for names that exist as properties on PtpTestViewModel.
        // Other names still reach the dispatched base call.
        var propInfo = typeof(PtpTestViewModel).GetProperty(e.PropertyName);
        if (propInfo != null)
        {
            if (e.PropertyName == nameof(PtpTestViewModel.ActiveDevice))
            {
                // When active device changes, updating dialog size
                UpdateDialogSize();
            }
            else if (e.PropertyName == nameof(PtpTestViewModel.IsLiveViewRunning))
            {
                // The image element may not exist yet, so the source is copied only when it does.
                if (DesignatedLiveViewImage != null)
                    DesignatedLiveViewImage.Source = ((PtpTestViewModel)_vm).LiveViewImage;
            }
        }

        // This stops the binding binary from blowing its mind
        Dispatcher.Dispatch(() => base.OnPropertyChanged(e));
        return;
    }

    private readonly PtpTestViewModel _vm;
    /// <summary>
    /// This holds the process-wide singleton, so discovery and sessions are shared with any other
    /// user of Instance.
    /// </summary>
    private readonly CanonPtpCameraService? _ptp;

    public PtpViewerWindows(DbService dbService, LogHandler logger)
    {
        // This must run first, so that named elements such as DesignatedLiveViewImage exist before
        // UpdateDialogSize and the bindings use them.
        InitializeComponent();

        // Instead of creating a new DbService
        _vm = new PtpTestViewModel(dbService, logger);
        // Give the dialog a fixed size regardless of Android/Desktop
        DialogPlacement = DialogPlacement.DeviceCenter;
        // The minimum size is 650 by 550, on every platform.
        DialogMinWidth = 650;
        DialogMinHeight = 550;

        BindingContext = _vm;

        _logger = logger;
        // Discovery starts before the commands exist, so the commands stay null until the
        // constructor finishes.
        _ptp = CanonPtpCameraService.Instance;
        _ptp.StartDiscovery();
        UpdateDialogSize();

        // With default options, each AsyncRelayCommand reports CanExecute false while its task
        // runs, so a second press is ignored until the first finishes.
        GetDeviceInfoCommand = new AsyncRelayCommand(HandleGetDeviceInfo);
        InitSessionCommand = new AsyncRelayCommand(HandleInitSession);
        CloseSessionCommand = new AsyncRelayCommand(HandleCloseSession);
        ZoomInCommand = new AsyncRelayCommand<uint>(HandleZoomIn);
        ZoomOutCommand = new AsyncRelayCommand<uint>(HandleZoomOut);
        GetZoomInfoCommand = new AsyncRelayCommand(HandleGetZoomInfo);
        GetAfModeCommand = new AsyncRelayCommand(HandleGetAfMode);
        GetExposureModeCommand = new AsyncRelayCommand(HandleGetExposureMode);
        GetTemperatureCommand = new AsyncRelayCommand(HandleGetTemperature);
        GetLiveViewModeCommand = new AsyncRelayCommand(HandleGetLiveViewMode);
        AutoFocusCommand = new AsyncRelayCommand(HandleAutoFocus);
        SetExposureModeCommand = new AsyncRelayCommand<string>(HandleSetExposureMode);
        CapturePhotoCommand = new AsyncRelayCommand(HandleCapturePhoto);
        StartMovieCommand = new AsyncRelayCommand(StartMovieRecordingAsync);
        StopMovieCommand = new AsyncRelayCommand(StopMovieRecordingAsync);
        ShowCameraLogsCommand = new RelayCommand(ShowCameraLogs);
        LoadCameraPropertiesCommand = new AsyncRelayCommand(LoadCameraPropertiesAsync);
        ToggleCapabilitiesCommand = new AsyncRelayCommand<PtpCameraProperty?>(HandleToggleCapabilitiesAsync);
        SetPropertyCommand = new AsyncRelayCommand<PtpCameraProperty?>(HandleSetPropertyAsync);
    }

    /// <summary>
    /// Shows only localized title and message text; nothing is read from the camera.
    /// </summary>
    private void ShowCameraLogs()
    {
        var logTitle = Localised.Get("LogsTitle");
        var logMessage = Localised.Get("LogsMessage");

        LogMessageHelper.ShowMessageWindow(logTitle, logMessage);
    }
}
