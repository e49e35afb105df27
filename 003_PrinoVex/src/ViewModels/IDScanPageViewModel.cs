using System;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using CommunityToolkit.Mvvm.ComponentModel;
using PrinoVex.Models;
using System.Collections.ObjectModel;
using PrinoVex.Enums;

namespace PrinoVex.ViewModels;

public partial class IDScanPageViewModel : ObservableObject
{
    public ObservableCollection<CameraModel> CameraInputs { get; set; } = new();
    [ObservableProperty]
    private bool cameraCountIsVisible;
    [ObservableProperty]
    private bool registerMemberCtrlIsVisible;
    [ObservableProperty]
    private bool memberOverviewCtrlIsVisible;
    [ObservableProperty]
    private bool gridStatusMessageIsVisible;
    [ObservableProperty]
    private bool gridGetGuestDetailsIsVisible;
    [ObservableProperty]
    private bool gridKnsaNumberReaderIsVisible;
    [ObservableProperty]
    private bool buttonRegisterGuestIsVisible;
    [ObservableProperty]
    private MemberData memberData;
    [ObservableProperty]
    private string statusMessage;
    [ObservableProperty]
    private string firstName;
    [ObservableProperty]
    private Color statusMessageColor;
    [ObservableProperty]
    private DateTime date;
    [ObservableProperty]
    private string guestName;
    [ObservableProperty]
    private string cityOfResidence;
    [ObservableProperty]
    private GlobalDefaults.eIdTypes idType;
    [ObservableProperty]
    private string idTypeString;
    [ObservableProperty]
    private string idNumber;
    [ObservableProperty]
    private uint knsaNumber;
    [ObservableProperty]
    private bool isPasportChecked;
    [ObservableProperty]
    private bool isIdCardChecked;
    [ObservableProperty]
    private bool isDodCardChecked;
    [ObservableProperty]
    private bool idCardSelectorCtrlIsVisible;
    [ObservableProperty]
    private string keyboardTitle;
    [ObservableProperty]
    private bool qwertyKeyboardCtrlIsVisible;
    [ObservableProperty]
    private bool capturedImageIsVisible;
    [ObservableProperty]
    private bool labelPassportDataIsVisible;
    [ObservableProperty]
    private ImageSource idCardImage;
    [ObservableProperty]
    private bool imageProcessingRunning;
    [ObservableProperty]
    private string imageBase64;
    [ObservableProperty]
    private string surname;
    [ObservableProperty]
    private string initials;
    [ObservableProperty]
    private string dateOfBirth;
    [ObservableProperty]
    private string gender;
    [ObservableProperty]
    private string validUntil;
    [ObservableProperty]
    private bool isBusy;
    [ObservableProperty]
    private double imageEditorHeight;
    [ObservableProperty]
    private double busyInidicatorHeight;
    [ObservableProperty]
    private double busyInidicatorWidth;
    public string RegistryNumber { get; set; }
    public string TotalHours { get; set; }
    public string ResultString { get; set; }
    public string GuestResult { get; set; }
    [ObservableProperty]
    private bool gridIdPhotoIsVisible;
    [ObservableProperty]
    private ImageSource idPhotoImage;
    internal ObservableCollection<string> ID_DetailsList;
    internal ObservableCollection<string> ID_ImageDetailsList;
    [ObservableProperty]
    private double imageHeight;
    [ObservableProperty]
    private double imageWidth;

    /// <summary>
    /// Shared by both validators so every missing field shows the same red message.
    /// </summary>
    private void SetDataValidError()
    {
        StatusMessage = "Please fill in all fields.";
        StatusMessageColor = Colors.Red;
    }

    /// <summary>
    /// The default enum value counts as no ID type chosen, so that member must stay the "none"
    /// value of eIdTypes.
    /// </summary>
    private bool IsGuestDataValid()
    {
        if (string.IsNullOrWhiteSpace(GuestName)
            || string.IsNullOrWhiteSpace(CityOfResidence)
            || IdType == default
            || string.IsNullOrWhiteSpace(IdNumber))
        {
            SetDataValidError();
            return false;
        }
        return true;
    }

    /// <summary>
    /// Members are checked on IdTypeString rather than IdType, so any type that set a text passes.
    /// Checks run in order and stop at the first failure.
    /// </summary>
    private bool IsMemberDataValid()
    {
        if (string.IsNullOrWhiteSpace(GuestName))
        {
            SetDataValidError();
            return false;
        }
        if (string.IsNullOrWhiteSpace(CityOfResidence))
        {
            SetDataValidError();
            return false;
        }
        if (string.IsNullOrWhiteSpace(IdTypeString))
        {
            SetDataValidError();
            return false;
        }
        if (string.IsNullOrWhiteSpace(IdNumber))
        {
            SetDataValidError();
            return false;
        }
        // A KNSA number must have at least four digits, so 0 to 999 are rejected.
        if (KnsaNumber <= 999)
        {
            SetDataValidError();
            return false;
        }
        return true;
    }

    /// <summary>
    /// Member data is cleared before the register control is shown, so the form opens empty; the
    /// overview is hidden so only one of the two controls is visible.
    /// </summary>
    public async Task ShowRegisterMemberCtrl()
    {
        await MemberData.Clear();
        RegisterMemberCtrlIsVisible = true;
        MemberOverviewCtrlIsVisible = false;
    }
}
