/*
 * Lets the user pick an e-mail type, stores it as the "eMailType" setting and notifies listeners
 * through two events. At construction the stored value is loaded on the main thread, copied into
 * the editor and the EmailType property, and OnEmailTypeChanged fires. A picker selection updates
 * EmailType, saves it, then fires OnEmailTypeChanged. The save and feedback buttons share one path
 * that saves the current EmailType and fires OnEmailTypeSubmitted.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using PrinoVex.Core;
using PrinoVex.Database.Models;

namespace PrinoVex.ControlsMobile;

public partial class EmailTypeControl : ContentView
{
    /// <summary>
    /// OnEmailTypeChanged fires after a picker selection has been saved and after a stored value
    /// has been loaded; handlers always receive EventArgs.Empty.
    /// </summary>
    public delegate void EmailTypeChangedHandler(EmailTypeControl source, EventArgs args);
    public event EmailTypeChangedHandler OnEmailTypeChanged;

    /// <summary>
    /// OnEmailTypeSubmitted fires only from the button path, after the current EmailType has been
    /// written.
    /// </summary>
    public delegate void EmailTypeSubmittedHandler(EmailTypeControl source, EventArgs args);
    public event EmailTypeSubmittedHandler OnEmailTypeSubmitted;

    /// <summary>
    /// Two-way bindable property whose default is the same label that getUsage falls back to when
    /// the stored value is blank.
    /// </summary>
    public static readonly BindableProperty EmailTypeProperty =
        BindableProperty.Create("EmailType", typeof(string), typeof(EmailTypeControl),
        "iPhone / Android e-mail",
        defaultBindingMode: BindingMode.TwoWay,
        propertyChanged: EmailTypePropertyChanged);

    /// <summary>
    /// The default icon is read from the engine's static FeedbackIcon when the property is
    /// registered.
    /// </summary>
    public static readonly BindableProperty FeedBackIconProperty =
        BindableProperty.Create("FeedBackIcon", typeof(ImageSource), typeof(EmailTypeControl),
        PrinoVex.Core.Engine.FeedbackIcon,
        defaultBindingMode: BindingMode.TwoWay,
        propertyChanged: FeedBackIconPropertyChanged);

    public static readonly BindableProperty ShowFeedbackButtonProperty =
        BindableProperty.Create("ShowFeedbackButton", typeof(bool), typeof(EmailTypeControl),
        true,
        defaultBindingMode: BindingMode.TwoWay,
        propertyChanged: ShowFeedbackButtonChanged);

    public EmailTypeControl()
    {
        this.InitializeComponent();
        // The stored mail type is loaded without waiting, as the SMTP settings control does.
        MainThread.BeginInvokeOnMainThread(() => getUsage());
    }

    /// <summary>
    /// Writes the new value back through EmailType; a null or non-string value becomes an empty
    /// string.
    /// </summary>
    private static void EmailTypePropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is EmailTypeControl control)
        {
            string strProperty = newValue as string ?? string.Empty;
            control.EmailType = strProperty;
        }
    }

    private static void FeedBackIconPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is EmailTypeControl control)
        {
            ImageSource icon = newValue as ImageSource;
            control.FeedBackIcon = icon;
        }
    }

    private static void ShowFeedbackButtonChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is EmailTypeControl control)
        {
            // The cast assumes a bool; the property is declared as typeof(bool), so bound values
            // arrive as bool.
            bool show = (bool)newValue;
            control.ShowFeedbackButton = show;
        }
    }

    public string EmailType
    {
        get => (string)GetValue(EmailTypeProperty);
        set => SetValue(EmailTypeProperty, value);
    }

    public ImageSource FeedBackIcon
    {
        get => (ImageSource)GetValue(FeedBackIconProperty);
        set => SetValue(FeedBackIconProperty, value);
    }

    public bool ShowFeedbackButton
    {
        get => (bool)GetValue(ShowFeedbackButtonProperty);
        set => SetValue(ShowFeedbackButtonProperty, value);
    }

    private async void EditorsEmailType_SelectionChanged(object sender, Syncfusion.Maui.Inputs.SelectionChangedEventArgs e)
    {
        if (e.AddedItems != null && e.AddedItems.Any())
        {
            // Only the first added item is read; an empty AddedItems is skipped.
            EmailType = e.AddedItems.ElementAt(0) as string ?? string.Empty;
            // The choice is saved before OnEmailTypeChanged fires, so handlers that reload the
            // setting see the new value.
            await Save();

            OnEmailTypeChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    private async Task Save()
    {
        // The second argument is passed as false, and the returned setting is not used.
        Setting dbSetting = await App.Engine.Database.SaveSetting(new Setting()
        {
            Key = "eMailType",
            Value = EmailType,
        }, false);
    }

    private async Task getUsage()
    {
        PrinoVex.Database.Models.Setting dbSetting = await App.Engine.Database.LoadSetting("eMailType");

        // An empty RowGuid skips the whole block, so EmailType keeps its current value and no
        // event fires.
        if (Guid.Empty != dbSetting.RowGuid)
        {
            EditorsEmailType.Text = dbSetting.Value;
            EmailType = dbSetting.Value;

            // A blank stored value falls back to the default label, e.g. "" or "  " becomes
            // "iPhone / Android e-mail".
            if (string.IsNullOrWhiteSpace(EmailType))
            {
                EmailType = "iPhone / Android e-mail";
                OnEmailTypeChanged?.Invoke(this, EventArgs.Empty);

                return;
            }

            OnEmailTypeChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    private void ButtonFeedback_Clicked(object sender, EventArgs e)
    {
        // The feedback button reuses the save path, so it also highlights ButtonSave, saves and
        // fires OnEmailTypeSubmitted.
        ButtonSave_Clicked(sender, e);
    }

    private async void ButtonSave_Clicked(object sender, EventArgs e)
    {
        // The button is marked green and bold before the save runs, and nothing here resets that
        // styling.
        ButtonSave.BackgroundColor = Core.Engine.GreenColor;
        ButtonSave.FontAttributes = FontAttributes.Bold;

        await Save();

        OnEmailTypeSubmitted?.Invoke(this, EventArgs.Empty);
    }
}
