/*
 * Holds the state of one payment as an observable object for binding. Each [ObservableProperty]
 * partial property gets a generated implementation that raises change notifications, so bound
 * views update when the status, flags, message, price or color change.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using PrinoVex.PaymentProcessor;
using Microsoft.Maui.Graphics;

namespace PrinoVex.Communication.Models;

public partial class MolliePaymentUpdate : ObservableObject
{
    [ObservableProperty]
    public partial string Mollie_iDealBarcode { get; set; } = "";

    [ObservableProperty]
    public partial EnumPaymentStatus Status { get; set; }

    [ObservableProperty]
    public partial bool PaymentCompleted { get; set; }

    [ObservableProperty]
    public partial bool Terminated { get; set; }

    [ObservableProperty]
    public partial bool Processing { get; set; } = false;

    [ObservableProperty]
    public partial string Message { get; set; } = "";

    [ObservableProperty]
    public partial double TotalPrice { get; set; }

    [ObservableProperty]
    public partial Color Color { get; set; } = new Color();
}
