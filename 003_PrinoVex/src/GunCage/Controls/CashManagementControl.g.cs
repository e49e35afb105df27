#pragma warning disable CS0108
#pragma warning disable CS0162
#pragma warning disable CS0219
#pragma warning disable CS0414
#pragma warning disable IL2026
using System.CodeDom.Compiler;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace PrinoVex.GunCage.Controls
{
    [XamlFilePath("GunCage\\Controls\\CashManagementControl.xaml")]
    public partial class CashManagementControl : global::Microsoft.Maui.Controls.ContentView
    {
        private void InitializeComponent()
        {
            global::Microsoft.Maui.Controls.Xaml.Extensions.LoadFromXaml(this, typeof(CashManagementControl));
            CashManagementCtrl = global::Microsoft.Maui.Controls.NameScopeExtensions.FindByName<global::Microsoft.Maui.Controls.ContentView>(this, "CashManagementCtrl");
            GridMaster = global::Microsoft.Maui.Controls.NameScopeExtensions.FindByName<global::Microsoft.Maui.Controls.Grid>(this, "GridMaster");
            GridPageSeparator = global::Microsoft.Maui.Controls.NameScopeExtensions.FindByName<global::Microsoft.Maui.Controls.Grid>(this, "GridPageSeparator");
            CashManagementGrid = global::Microsoft.Maui.Controls.NameScopeExtensions.FindByName<global::Microsoft.Maui.Controls.Grid>(this, "CashManagementGrid");
            GridDetails = global::Microsoft.Maui.Controls.NameScopeExtensions.FindByName<global::Microsoft.Maui.Controls.Grid>(this, "GridDetails");
            BrivevioEntryCashCorrectionAfterCount = global::Microsoft.Maui.Controls.NameScopeExtensions.FindByName<global::PrinoVex.CustomControls.BrivevioEntry>(this, "BrivevioEntryCashCorrectionAfterCount");
            ButtonCorrectCashAfterCount = global::Microsoft.Maui.Controls.NameScopeExtensions.FindByName<global::Microsoft.Maui.Controls.Button>(this, "ButtonCorrectCashAfterCount");
            BrivevioEntryCashSkimmed = global::Microsoft.Maui.Controls.NameScopeExtensions.FindByName<global::PrinoVex.CustomControls.BrivevioEntry>(this, "BrivevioEntryCashSkimmed");
            ButtonCashSkimmed = global::Microsoft.Maui.Controls.NameScopeExtensions.FindByName<global::Microsoft.Maui.Controls.Button>(this, "ButtonCashSkimmed");
            BrivevioEntryCashCorrectionAfterCountEOD = global::Microsoft.Maui.Controls.NameScopeExtensions.FindByName<global::PrinoVex.CustomControls.BrivevioEntry>(this, "BrivevioEntryCashCorrectionAfterCountEOD");
            ButtonCorrectCashAfterCountEOD = global::Microsoft.Maui.Controls.NameScopeExtensions.FindByName<global::Microsoft.Maui.Controls.Button>(this, "ButtonCorrectCashAfterCountEOD");
            NumericCtrl = global::Microsoft.Maui.Controls.NameScopeExtensions.FindByName<global::PrinoVex.Controls.NumericControl>(this, "NumericCtrl");
        }
    }
}
