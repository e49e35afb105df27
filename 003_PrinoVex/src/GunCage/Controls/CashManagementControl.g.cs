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
        public event SalesChanged SalesChangedEvent;
        
        public static readonly global::Microsoft.Maui.Controls.BindableProperty SalesTotalProperty = global::Microsoft.Maui.Controls.BindableProperty.Create("SalesTotal", typeof(double), typeof(CashManagementControl), 0.0);
        public static readonly global::Microsoft.Maui.Controls.BindableProperty IdealSalesTotalProperty = global::Microsoft.Maui.Controls.BindableProperty.Create("IdealSalesTotal", typeof(double), typeof(CashManagementControl), 0.0);
        public static readonly global::Microsoft.Maui.Controls.BindableProperty CreditSalesTotalProperty = global::Microsoft.Maui.Controls.BindableProperty.Create("CreditSalesTotal", typeof(double), typeof(CashManagementControl), 0.0);
        public static readonly global::Microsoft.Maui.Controls.BindableProperty StartAmountProperty = global::Microsoft.Maui.Controls.BindableProperty.Create("StartAmount", typeof(double), typeof(CashManagementControl), 0.0);
        public static readonly global::Microsoft.Maui.Controls.BindableProperty StartAmountPreviousReportProperty = global::Microsoft.Maui.Controls.BindableProperty.Create("StartAmountPreviousReport", typeof(double), typeof(CashManagementControl), 0.0);
        public static readonly global::Microsoft.Maui.Controls.BindableProperty CashCorrectionSOBProperty = global::Microsoft.Maui.Controls.BindableProperty.Create("CashCorrectionSOB", typeof(double), typeof(CashManagementControl), 0.0);
        public static readonly global::Microsoft.Maui.Controls.BindableProperty CashCorrectionEOBProperty = global::Microsoft.Maui.Controls.BindableProperty.Create("CashCorrectionEOB", typeof(double), typeof(CashManagementControl), 0.0);
        public static readonly global::Microsoft.Maui.Controls.BindableProperty TotalCashInRegisterProperty = global::Microsoft.Maui.Controls.BindableProperty.Create("TotalCashInRegister", typeof(double), typeof(CashManagementControl), 0.0);
        public static readonly global::Microsoft.Maui.Controls.BindableProperty CashCorrectionAfterCountProperty = global::Microsoft.Maui.Controls.BindableProperty.Create("CashCorrectionAfterCount", typeof(string), typeof(CashManagementControl), string.Empty);
        public static readonly global::Microsoft.Maui.Controls.BindableProperty CashCorrectionAfterCountEODProperty = global::Microsoft.Maui.Controls.BindableProperty.Create("CashCorrectionAfterCountEOD", typeof(string), typeof(CashManagementControl), string.Empty);
        public static readonly global::Microsoft.Maui.Controls.BindableProperty CashSkimmedProperty = global::Microsoft.Maui.Controls.BindableProperty.Create("CashSkimmed", typeof(string), typeof(CashManagementControl), string.Empty);
        public static readonly global::Microsoft.Maui.Controls.BindableProperty MemberRowGuidProperty = global::Microsoft.Maui.Controls.BindableProperty.Create("MemberRowGuid", typeof(global::System.Guid), typeof(CashManagementControl), global::System.Guid.Empty);
        [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Maui.Controls.SourceGen", "1.0.0.0")]
        private global::Microsoft.Maui.Controls.ContentView CashManagementCtrl;
        
        [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Maui.Controls.SourceGen", "1.0.0.0")]
        private global::Microsoft.Maui.Controls.Grid GridMaster;
        
        [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Maui.Controls.SourceGen", "1.0.0.0")]
        private global::Microsoft.Maui.Controls.Grid GridPageSeparator;
        
        [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Maui.Controls.SourceGen", "1.0.0.0")]
        private global::Microsoft.Maui.Controls.Grid CashManagementGrid;
        
        [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Maui.Controls.SourceGen", "1.0.0.0")]
        private global::Microsoft.Maui.Controls.Grid GridDetails;
        
        [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Maui.Controls.SourceGen", "1.0.0.0")]
        private global::PrinoVex.CustomControls.BrivevioEntry BrivevioEntryCashCorrectionAfterCount;
        
        [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Maui.Controls.SourceGen", "1.0.0.0")]
        private global::Microsoft.Maui.Controls.Button ButtonCorrectCashAfterCount;
        
        [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Maui.Controls.SourceGen", "1.0.0.0")]
        private global::PrinoVex.CustomControls.BrivevioEntry BrivevioEntryCashSkimmed;
        
        [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Maui.Controls.SourceGen", "1.0.0.0")]
        private global::Microsoft.Maui.Controls.Button ButtonCashSkimmed;
        
        [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Maui.Controls.SourceGen", "1.0.0.0")]
        private global::PrinoVex.CustomControls.BrivevioEntry BrivevioEntryCashCorrectionAfterCountEOD;
        
        [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Maui.Controls.SourceGen", "1.0.0.0")]
        private global::Microsoft.Maui.Controls.Button ButtonCorrectCashAfterCountEOD;
        
        [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Maui.Controls.SourceGen", "1.0.0.0")]
        private global::PrinoVex.Controls.NumericControl NumericCtrl;

        public double SalesTotal
        {
            get => (double)GetValue(SalesTotalProperty);
            set => SetValue(SalesTotalProperty, value);
        }

        public double IdealSalesTotal
        {
            get => (double)GetValue(IdealSalesTotalProperty);
            set => SetValue(IdealSalesTotalProperty, value);
        }

        public double CreditSalesTotal
        {
            get => (double)GetValue(CreditSalesTotalProperty);
            set => SetValue(CreditSalesTotalProperty, value);
        }

        public double StartAmount
        {
            get => (double)GetValue(StartAmountProperty);
            set => SetValue(StartAmountProperty, value);
        }

        public double StartAmountPreviousReport
        {
            get => (double)GetValue(StartAmountPreviousReportProperty);
            set => SetValue(StartAmountPreviousReportProperty, value);
        }

        public double CashCorrectionSOB
        {
            get => (double)GetValue(CashCorrectionSOBProperty);
            set => SetValue(CashCorrectionSOBProperty, value);
        }

        public double CashCorrectionEOB
        {
            get => (double)GetValue(CashCorrectionEOBProperty);
            set => SetValue(CashCorrectionEOBProperty, value);
        }

        public double TotalCashInRegister
        {
            get => (double)GetValue(TotalCashInRegisterProperty);
            set => SetValue(TotalCashInRegisterProperty, value);
        }

        public string CashCorrectionAfterCount
        {
            get => (string)GetValue(CashCorrectionAfterCountProperty);
            set => SetValue(CashCorrectionAfterCountProperty, value);
        }

        public string CashCorrectionAfterCountEOD
        {
            get => (string)GetValue(CashCorrectionAfterCountEODProperty);
            set => SetValue(CashCorrectionAfterCountEODProperty, value);
        }

        public string CashSkimmed
        {
            get => (string)GetValue(CashSkimmedProperty);
            set => SetValue(CashSkimmedProperty, value);
        }

        public global::System.Guid MemberRowGuid
        {
            get => (global::System.Guid)GetValue(MemberRowGuidProperty);
            set => SetValue(MemberRowGuidProperty, value);
        }

        [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Maui.Controls.SourceGen", "1.0.0.0")]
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
