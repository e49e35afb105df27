/*
 * Declares the callback signatures for this menu view's notifications: a chosen menu item, a
 * number key, a backspace, and starting or stopping a titled busy indicator, each passing the view
 * as sender.
 */
using System;
using System.Runtime.CompilerServices;
using Microsoft.Maui.Controls;
using PrinoVex.Models;

namespace PrinoVex.TrainingRegister.Controls;

public partial class MenuControl : ContentView
{
    public delegate void OnMenuClickedHandler(MenuControl source, EnumTrainingMenuItems menuItem);

    public delegate void OnKeyPressedHandler(MenuControl source, int number);

    public delegate void OnBackSpaceHandler(MenuControl source, EventArgs eventArgs);

    /// <summary>
    /// Start and stop share one shape: the sender plus a title string.
    /// </summary>
    public delegate void OnStartBusyIndicatorHandler(MenuControl source, string title);

    public delegate void OnStopBusyIndicatorHandler(MenuControl source, string title);
}
