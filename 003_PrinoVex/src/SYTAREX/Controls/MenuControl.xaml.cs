/*
 * A menu view that turns button clicks into events for its host and relays keypad input. Each of
 * the three menu buttons raises OnMenuClicked with its own EnumSytarexMenuItems value, the close
 * button raises OnClose, and NumericControl backspace and key events are raised again as
 * OnBackSpace and OnKeyPressed with this control as source. Highlighting is driven separately: the
 * host sets MenuItemHighlight, directly or through MemberLogin, and its change callback recolors
 * the buttons.
 */
using PrinoVex.Controls;
using PrinoVex.Helpers;
using PrinoVex.Models;
using Microsoft.Extensions.Logging;
using System;

namespace PrinoVex.SYTAREX.Controls
{
    public partial class MenuControl : ContentView
    {
        #region Fields

        readonly ILogger<MenuControl> _Log;

        #endregion Fields

        #region Delegates

        public delegate void CloseHandler(MenuControl source, EventArgs args);

        public delegate void OnBackSpaceHandler(MenuControl source, EventArgs eventArgs);

        public delegate void OnKeyPressedHandler(MenuControl source, int number);

        public delegate void OnMenuClickedHandler(MenuControl source, EnumSytarexMenuItems menuItem);

        #endregion Delegates

        #region Events

        public event OnMenuClickedHandler OnMenuClicked;

        public event CloseHandler OnClose;

        public event OnKeyPressedHandler OnKeyPressed;

        public event OnBackSpaceHandler OnBackSpace;

        #endregion Events

        #region Bindable Properties

        /// <summary>
        /// Two-way bindable value with no change callback, like FullMenu and WeaponsManager below,
        /// so setting it changes nothing else in this class.
        /// </summary>
        public static readonly BindableProperty MembersRegisteredProperty =
           BindableProperty.Create(nameof(MembersRegistered), typeof(string), typeof(MenuControl), string.Empty, BindingMode.TwoWay);

        public static readonly BindableProperty FullMenuProperty =
           BindableProperty.Create(nameof(FullMenu), typeof(bool), typeof(MenuControl), false, BindingMode.TwoWay);

        public static readonly BindableProperty WeaponsManagerProperty =
          BindableProperty.Create(nameof(WeaponsManager), typeof(bool), typeof(MenuControl), false, BindingMode.TwoWay);

        /// <summary>
        /// Defaults to not_set, so no button is highlighted until a value is set; the callback runs
        /// only when the stored value actually changes.
        /// </summary>
        public static readonly BindableProperty MenuItemHighlightProperty =
          BindableProperty.Create(nameof(MenuItemHighlight), typeof(EnumSytarexMenuItems), typeof(MenuControl), EnumSytarexMenuItems.not_set, BindingMode.TwoWay, propertyChanged: MenuItemHighlightPropertyChanged);
        #endregion Bindable Properties

        #region Properties

        public string MembersRegistered
        {
            get => (string)GetValue(MembersRegisteredProperty);
            set => SetValue(MembersRegisteredProperty, value);
        }

        public bool FullMenu
        {
            get => (bool)GetValue(FullMenuProperty);
            set => SetValue(FullMenuProperty, value);
        }

        public bool WeaponsManager
        {
            get => (bool)GetValue(WeaponsManagerProperty);
            set => SetValue(WeaponsManagerProperty, value);
        }

        public EnumSytarexMenuItems MenuItemHighlight
        {
            get => (EnumSytarexMenuItems)GetValue(MenuItemHighlightProperty);
            set => SetValue(MenuItemHighlightProperty, value);
        }

        #endregion Properties

        #region Constructors

        public MenuControl()
        {
            // Must run first, because it creates the named buttons used on the following lines.
            InitializeComponent();

            _Log = App.Engine.LogFactory.CreateLogger<MenuControl>();

            // Gives all three buttons the default color up front, since the highlight callback
            // does not run for the initial not_set value.
            ColorHelper.SetDefaultButtonColor(ButtonMemberLogin);
            ColorHelper.SetDefaultButtonColor(ButtonSubmit);
            ColorHelper.SetDefaultButtonColor(ButtonSelectSYTAREXType);
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Resets all three buttons before highlighting, so at most one stays highlighted: going
        /// from member_login to submit first clears the login button, then highlights Submit.
        /// not_set, or any other value, leaves all three in the default color.
        /// </summary>
        private static void MenuItemHighlightPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // Static callback shared by every instance; the pattern match picks out the instance
            // whose property changed.
            if (bindable is MenuControl menuControl)
            {
                var menuItem = (EnumSytarexMenuItems)newValue;
                ColorHelper.SetDefaultButtonColor(menuControl.ButtonMemberLogin);
                ColorHelper.SetDefaultButtonColor(menuControl.ButtonSubmit);
                ColorHelper.SetDefaultButtonColor(menuControl.ButtonSelectSYTAREXType);
                switch (menuItem)
                {
                    case EnumSytarexMenuItems.member_login:
                        ColorHelper.SetHighlightButtonColor(menuControl.ButtonMemberLogin);
                        break;

                    case EnumSytarexMenuItems.select_sytarex_type:
                        ColorHelper.SetHighlightButtonColor(menuControl.ButtonSelectSYTAREXType);
                        break;

                    case EnumSytarexMenuItems.submit:
                        ColorHelper.SetHighlightButtonColor(menuControl.ButtonSubmit);
                        break;
                }
            }
        }

        /// <summary>
        /// Only raises the event; the button's highlight changes only when the host sets
        /// MenuItemHighlight, for example through MemberLogin.
        /// </summary>
        private void ButtonMemberLogin_Clicked(object sender, EventArgs e) => OnMenuClicked?.Invoke(this, EnumSytarexMenuItems.member_login);

        /// <summary>
        /// Raises select_sytarex_type by way of UpdateAttendance.
        /// </summary>
        private void ButtonSelectSYTAREXType_Clicked(object sender, EventArgs e) => UpdateAttendance();

        private void ButtonSubmit_Clicked(object sender, EventArgs e) => Submit();

        /// <summary>
        /// Only notifies the host; closing or popping the page is left to the OnClose subscriber.
        /// </summary>
        private async void ButtonPopPage_Clicked(object sender, EventArgs e)
        {
            OnClose?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The host's return to the login step: the login button is highlighted.
        /// </summary>
        public void MemberLogin() => MenuItemHighlight = EnumSytarexMenuItems.member_login;

        private void Submit() => OnMenuClicked?.Invoke(this, EnumSytarexMenuItems.submit);

        private void UpdateAttendance() => OnMenuClicked?.Invoke(this, EnumSytarexMenuItems.select_sytarex_type);

        /// <summary>
        /// Raises the keypad event again with this MenuControl as source, so subscribers never see
        /// the NumericControl.
        /// </summary>
        private void NumericCtrl_OnBackSpace(NumericControl source, EventArgs args) => OnBackSpace?.Invoke(this, args);

        /// <summary>
        /// Passes the pressed number through unchanged.
        /// </summary>
        private void NumericCtrl_OnKeyPressed(NumericControl source, int number) => OnKeyPressed?.Invoke(this, number);

        #endregion Methods
    }
}
