using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.ComponentModel.__Internals;
using PrinoVex.Database.Models;
using System;
using System.Collections.Generic;
#if WINDOWS
using WinRT;
#endif

namespace PrinoVex.Models;

#if WINDOWS
[WinRTRuntimeClassName("Microsoft.UI.Xaml.Data.INotifyPropertyChanged")]
[WinRTExposedType(typeof(global::WinRT.PrinoVexVtableClasses.PrinoVex_GunCage_Controls_WeaponHandInControlWinRTTypeDetails))]
#endif
public partial class TargetModel : ObservableObject
{
    private string targetName;

    private Guid rowGuid;

    private Guid caliberRowGuid;

    private uint amount;

    private string barcode;

    private string description;

    private double price;

    private string receiptDetails;

    private static IntPtr[] methodTable;

    static TargetModel() => InitializeMethodTable();

    private static string GetDescription(ref int a, ref int b, ref int c, TargetModel d)
    {
        string result = d.description;
        b = 0;
        return result;
    }

    /// <summary>
    /// The result in a is 10 plus 1 if the current caliber guid equals the new value. Equal gives
    /// 11 and different gives 10, so a caller can skip an unchanged set.
    /// </summary>
    private static void CompareCaliberRowGuid(ref int a, ref int b, ref int c, TargetModel d, Guid value)
    {
        int num = ((EqualityComparer<Guid>.Default.Equals(d.caliberRowGuid, value) ? 1 : 0) * 1 + 10) * 1;
        a = num;
    }

    /// <summary>
    /// These step helpers only clear b. They ignore the instance and the value passed in.
    /// </summary>
    private static void PriceStep(ref int a, ref int b, ref int c, TargetModel d, double value)
    {
        b = 0;
    }

    private static void GuidStepA(ref int a, ref int b, ref int c, TargetModel d, Guid value)
    {
        b = 0;
    }

    private static string GetReceiptDetails(ref int a, ref int b, ref int c, TargetModel d)
    {
        string result = d.receiptDetails;
        b = 0;
        return result;
    }

    private static void SetCaliberRowGuid(ref int a, ref int b, ref int c, TargetModel d, Guid value)
    {
        d.OnPropertyChanging(__KnownINotifyPropertyChangingArgs.CaliberRowGuid);
        d.caliberRowGuid = value;
        d.OnPropertyChanged(__KnownINotifyPropertyChangedArgs.CaliberRowGuid);
        b = 0;
    }

    private static void StringStepA(ref int a, ref int b, ref int c, TargetModel d, string value)
    {
        b = 0;
    }

    private static void StringStepB(ref int a, ref int b, ref int c, TargetModel d, string value)
    {
        b = 0;
    }

    /// <summary>
    /// Same scheme with base 18: an equal barcode yields 19 and a different one yields 18. Two null
    /// strings count as equal.
    /// </summary>
    private static void CompareBarcode(ref int a, ref int b, ref int c, TargetModel d, string value)
    {
        int num = ((EqualityComparer<string>.Default.Equals(d.barcode, value) ? 1 : 0) * 1 + 18) * 1;
        a = num;
    }

    private static double GetPrice(ref int a, ref int b, ref int c, TargetModel d)
    {
        double result = d.price;
        b = 0;
        return result;
    }

    /// <summary>
    /// Base 30: 31 when the receipt text is unchanged, 30 otherwise.
    /// </summary>
    private static void CompareReceiptDetails(ref int a, ref int b, ref int c, TargetModel d, string value)
    {
        int num = ((EqualityComparer<string>.Default.Equals(d.receiptDetails, value) ? 1 : 0) * 1 + 30) * 1;
        a = num;
    }

    private static void StringStepC(ref int a, ref int b, ref int c, TargetModel d, string value)
    {
        b = 0;
    }

    private static void SetDescription(ref int a, ref int b, ref int c, TargetModel d, string value)
    {
        d.OnPropertyChanging(__KnownINotifyPropertyChangingArgs.Description);
        d.description = value;
        d.OnPropertyChanged(__KnownINotifyPropertyChangedArgs.Description);
        b = 0;
    }

    /// <summary>
    /// This goes through the ReceiptDetails property, so the change is announced. Whatever was in
    /// the receipt text before is overwritten by the name.
    /// </summary>
    private static void CopyTargetNameToReceipt(ref int a, ref int b, ref int c, TargetModel d)
    {
        d.ReceiptDetails = d.TargetName;
        b = 0;
    }

    private static Guid GetRowGuid(ref int a, ref int b, ref int c, TargetModel d)
    {
        Guid result = d.rowGuid;
        b = 0;
        return result;
    }

    private static void AmountStep(ref int a, ref int b, ref int c, TargetModel d, uint value)
    {
        b = 0;
    }

    /// <summary>
    /// The changing event fires before the store and the changed event after it. OnAmountChanged
    /// sits between them, so it already sees the new amount, and listeners of PropertyChanged see
    /// the state it leaves.
    /// </summary>
    private static void SetAmount(ref int a, ref int b, ref int c, TargetModel d, uint value)
    {
        d.OnPropertyChanging(__KnownINotifyPropertyChangingArgs.Amount);
        d.amount = value;
        d.OnAmountChanged(value);
        d.OnPropertyChanged(__KnownINotifyPropertyChangedArgs.Amount);
        b = 0;
    }

    /// <summary>
    /// Base 14: 15 when the amount is unchanged, 14 otherwise.
    /// </summary>
    private static void CompareAmount(ref int a, ref int b, ref int c, TargetModel d, uint value)
    {
        int num = ((EqualityComparer<uint>.Default.Equals(d.amount, value) ? 1 : 0) * 1 + 14) * 1;
        a = num;
    }

    /// <summary>
    /// Base 6: 7 for the same row guid, 6 for a different one.
    /// </summary>
    private static void CompareRowGuid(ref int a, ref int b, ref int c, TargetModel d, Guid value)
    {
        int num = ((EqualityComparer<Guid>.Default.Equals(d.rowGuid, value) ? 1 : 0) * 1 + 6) * 1;
        a = num;
    }

    /// <summary>
    /// Base 22: 23 for the same description, 22 otherwise.
    /// </summary>
    private static void CompareDescription(ref int a, ref int b, ref int c, TargetModel d, string value)
    {
        int num = ((EqualityComparer<string>.Default.Equals(d.description, value) ? 1 : 0) * 1 + 22) * 1;
        a = num;
    }

    private static Guid GetCaliberRowGuid(ref int a, ref int b, ref int c, TargetModel d)
    {
        Guid result = d.caliberRowGuid;
        b = 0;
        return result;
    }

    private static void SetReceiptDetails(ref int a, ref int b, ref int c, TargetModel d, string value)
    {
        d.OnPropertyChanging(__KnownINotifyPropertyChangingArgs.ReceiptDetails);
        d.receiptDetails = value;
        d.OnPropertyChanged(__KnownINotifyPropertyChangedArgs.ReceiptDetails);
        b = 0;
    }

    private static void SetTargetName(ref int a, ref int b, ref int c, TargetModel d, string value)
    {
        d.OnPropertyChanging(nameof(TargetName));
        d.targetName = value;
        d.OnPropertyChanged(nameof(TargetName));
        b = 0;
    }

    /// <summary>
    /// The order matches SetAmount: OnPriceChanged runs after the field holds the new price and
    /// before PropertyChanged is raised.
    /// </summary>
    private static void SetPrice(ref int a, ref int b, ref int c, TargetModel d, double value)
    {
        d.OnPropertyChanging(__KnownINotifyPropertyChangingArgs.Price);
        d.price = value;
        d.OnPriceChanged(value);
        d.OnPropertyChanged(__KnownINotifyPropertyChangedArgs.Price);
        b = 0;
    }

    private static void GuidStepB(ref int a, ref int b, ref int c, TargetModel d, Guid value)
    {
        b = 0;
    }

    /// <summary>
    /// Base 26 with double equality: 27 when equal. NaN compared with NaN counts as equal under
    /// EqualityComparer&lt;double&gt;.
    /// </summary>
    private static void ComparePrice(ref int a, ref int b, ref int c, TargetModel d, double value)
    {
        int num = ((EqualityComparer<double>.Default.Equals(d.price, value) ? 1 : 0) * 1 + 26) * 1;
        a = num;
    }

    private static uint GetAmount(ref int a, ref int b, ref int c, TargetModel d)
    {
        uint result = d.amount;
        b = 0;
        return result;
    }

    /// <summary>
    /// Both receipt refresh helpers only delegate to UpdateReceipt and leave 0 in b.
    /// </summary>
    private static void RefreshReceipt(ref int a, ref int b, ref int c, TargetModel d)
    {
        d.UpdateReceipt();
        b = 0;
    }

    /// <summary>
    /// Base 2: 3 when the target name is unchanged, 2 otherwise.
    /// </summary>
    private static void CompareTargetName(ref int a, ref int b, ref int c, TargetModel d, string value)
    {
        int num = ((EqualityComparer<string>.Default.Equals(d.targetName, value) ? 1 : 0) * 1 + 2) * 1;
        a = num;
    }

    private static void SetRowGuid(ref int a, ref int b, ref int c, TargetModel d, Guid value)
    {
        d.OnPropertyChanging(__KnownINotifyPropertyChangingArgs.RowGuid);
        d.rowGuid = value;
        d.OnPropertyChanged(__KnownINotifyPropertyChangedArgs.RowGuid);
        b = 0;
    }

    /// <summary>
    /// This is the only accessor in TargetModel that writes 1 to b.
    /// </summary>
    private static string GetTargetName(ref int a, ref int b, ref int c, TargetModel d)
    {
        string result = d.targetName;
        b = 1;
        return result;
    }

    private static void StringStepD(ref int a, ref int b, ref int c, TargetModel d, string value)
    {
        b = 0;
    }

    private static void SetBarcode(ref int a, ref int b, ref int c, TargetModel d, string value)
    {
        d.OnPropertyChanging(__KnownINotifyPropertyChangingArgs.Barcode);
        d.barcode = value;
        d.OnPropertyChanged(__KnownINotifyPropertyChangedArgs.Barcode);
        b = 0;
    }

    private static string GetBarcode(ref int a, ref int b, ref int c, TargetModel d)
    {
        string result = d.barcode;
        b = 0;
        return result;
    }

    /// <summary>
    /// Each field is assigned through its property, so notifications and the amount and price hooks
    /// run during the copy. The receipt text is not copied from the Target and keeps its default
    /// until set separately.
    /// </summary>
    private static TargetModel FromTarget(ref int a, ref int b, ref int c, Target target)
    {
        TargetModel result = new TargetModel();
        result.TargetName = target.TargetName;
        result.RowGuid = target.RowGuid;
        result.CaliberRowGuid = target.CaliberRowGuid;
        result.Amount = (uint)target.Amount;
        result.Barcode = target.Barcode;
        result.Description = target.Description;
        result.Price = target.Price;
        b = 0;
        return result;
    }

    private static void RefreshReceiptOnChange(ref int a, ref int b, ref int c, TargetModel d)
    {
        d.UpdateReceipt();
        b = 0;
    }
}
