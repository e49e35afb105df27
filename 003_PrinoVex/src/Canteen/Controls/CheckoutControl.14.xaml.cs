/*
 * Defines, within the partial CheckoutControl view, a handler signature that takes the control
 * itself and EventArgs.
 */
using System;
using Microsoft.Maui.Controls;
using PrinoVex.Services;
using PrinoVex.Models;

namespace PrinoVex.Canteen.Controls;

public partial class CheckoutControl : ContentView
{
    public delegate void FinishedHandler(CheckoutControl source, EventArgs args);
}
