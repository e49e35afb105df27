/*
 * Alert data whose fields each get a generated public property that raises change notifications
 * when set: the message, start and end credit, total price, colour and payment type.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using PrinoVex.Models;
using Microsoft.Maui.Graphics;

namespace PrinoVex.Communication.Models;

public partial class DisplayAlertMessage : ObservableObject
{
    [ObservableProperty]
    private string _message;

    [ObservableProperty]
    private double _startCredit;

    [ObservableProperty]
    private double _endCredit;

    [ObservableProperty]
    private double _totalPrice;

    [ObservableProperty]
    private Color _color;

    [ObservableProperty]
    private EnumPaymentType _paymentType;
}
