/*
 * Shows a cash register summary and three input rows for counting and skimming cash, with the
 * whole view tree built in code. The constructor calls InitializeComponent, which creates every
 * child view and binds it to this control's own bindable properties. The amount properties appear
 * in right-aligned labels through a shared currency converter. The three string properties are
 * bound to entry fields, so typed text flows back into them, and each entry's button is wired to a
 * Clicked handler. A numeric control sits to the right of the cash grids.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using PrinoVex.Converters;
using PrinoVex.CustomControls;
using Microsoft.Maui;
using Microsoft.Maui.Controls;

namespace PrinoVex.GunCage.Controls
{
    public partial class CashManagementControl : ContentView
    {
        /// <summary>
        /// The control itself is passed as the source, so subscribers get a typed reference rather
        /// than an object sender.
        /// </summary>
        public delegate void SalesChanged(CashManagementControl source, EventArgs args);
        public event SalesChanged SalesChangedEvent;

        /// <summary>
        /// Values set after construction still reach the labels, because every binding uses this
        /// control as its source.
        /// </summary>
        public CashManagementControl() => InitializeComponent();
        
        /// <summary>
        /// The name strings given to Create are the same strings used as binding paths in
        /// InitializeComponent. Renaming a property therefore means updating those paths too, or
        /// the binding fails without throwing. All double amounts default to 0.0.
        /// </summary>
        public static readonly global::Microsoft.Maui.Controls.BindableProperty SalesTotalProperty = global::Microsoft.Maui.Controls.BindableProperty.Create("SalesTotal", typeof(double), typeof(CashManagementControl), 0.0);
        public static readonly global::Microsoft.Maui.Controls.BindableProperty IdealSalesTotalProperty = global::Microsoft.Maui.Controls.BindableProperty.Create("IdealSalesTotal", typeof(double), typeof(CashManagementControl), 0.0);
        public static readonly global::Microsoft.Maui.Controls.BindableProperty CreditSalesTotalProperty = global::Microsoft.Maui.Controls.BindableProperty.Create("CreditSalesTotal", typeof(double), typeof(CashManagementControl), 0.0);
        public static readonly global::Microsoft.Maui.Controls.BindableProperty StartAmountProperty = global::Microsoft.Maui.Controls.BindableProperty.Create("StartAmount", typeof(double), typeof(CashManagementControl), 0.0);
        public static readonly global::Microsoft.Maui.Controls.BindableProperty StartAmountPreviousReportProperty = global::Microsoft.Maui.Controls.BindableProperty.Create("StartAmountPreviousReport", typeof(double), typeof(CashManagementControl), 0.0);
        public static readonly global::Microsoft.Maui.Controls.BindableProperty CashCorrectionSOBProperty = global::Microsoft.Maui.Controls.BindableProperty.Create("CashCorrectionSOB", typeof(double), typeof(CashManagementControl), 0.0);
        public static readonly global::Microsoft.Maui.Controls.BindableProperty CashCorrectionEOBProperty = global::Microsoft.Maui.Controls.BindableProperty.Create("CashCorrectionEOB", typeof(double), typeof(CashManagementControl), 0.0);
        public static readonly global::Microsoft.Maui.Controls.BindableProperty TotalCashInRegisterProperty = global::Microsoft.Maui.Controls.BindableProperty.Create("TotalCashInRegister", typeof(double), typeof(CashManagementControl), 0.0);
        /// <summary>
        /// These three hold raw entry text, bound without the currency converter, so they may
        /// contain empty or non-numeric text that any reader must handle.
        /// </summary>
        public static readonly global::Microsoft.Maui.Controls.BindableProperty CashCorrectionAfterCountProperty = global::Microsoft.Maui.Controls.BindableProperty.Create("CashCorrectionAfterCount", typeof(string), typeof(CashManagementControl), string.Empty);
        public static readonly global::Microsoft.Maui.Controls.BindableProperty CashCorrectionAfterCountEODProperty = global::Microsoft.Maui.Controls.BindableProperty.Create("CashCorrectionAfterCountEOD", typeof(string), typeof(CashManagementControl), string.Empty);
        public static readonly global::Microsoft.Maui.Controls.BindableProperty CashSkimmedProperty = global::Microsoft.Maui.Controls.BindableProperty.Create("CashSkimmed", typeof(string), typeof(CashManagementControl), string.Empty);
        public static readonly global::Microsoft.Maui.Controls.BindableProperty MemberRowGuidProperty = global::Microsoft.Maui.Controls.BindableProperty.Create("MemberRowGuid", typeof(global::System.Guid), typeof(CashManagementControl), global::System.Guid.Empty);
        /// <summary>
        /// Every view field below is assigned in InitializeComponent, and its MemberNotNull
        /// attributes let nullable analysis treat them as set once the constructor returns.
        /// CashManagementCtrl is simply another reference to this control.
        /// </summary>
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
        
        /// <summary>
        /// Each entry is paired with the button declared after it and placed in one action row: row
        /// 0 is the count correction, row 1 the skimmed amount, row 2 the end-of-day count
        /// correction.
        /// </summary>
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
        
        /// <summary>
        /// Placed in the Auto-sized column 1 of the separator grid, so it keeps its natural width
        /// while the cash grids fill the Star column.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Maui.Controls.SourceGen", "1.0.0.0")]
        private global::PrinoVex.Controls.NumericControl NumericCtrl;

        /// <summary>
        /// Each wrapper goes through GetValue and SetValue so changes notify the bound labels;
        /// logic added to a setter would be bypassed by bindings, which set the bindable property
        /// directly.
        /// </summary>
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

        /// <summary>
        /// Shown in row 3, under the sum line beneath StartAmountPreviousReport and
        /// CashCorrectionSOB, but displayed as given rather than derived from those two.
        /// </summary>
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

        /// <summary>
        /// Shown in row 9 under the second sum line; the control does not compute it from the rows
        /// above, so whatever sets it decides the total.
        /// </summary>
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

        /// <summary>
        /// Builds the tree inside out: a ten-row details grid filled by AddAmountRow, with
        /// AddSumLine dashes at rows 2 and 8; a three-row action grid of label, entry and button;
        /// CashManagementGrid stacking details over actions; the separator grid placing that beside
        /// NumericCtrl; and GridMaster as Content. Grid.SetRow and SetColumn run before each Add
        /// that has no coordinates, so the positions are kept. StyleId uses ??= so an existing
        /// value is kept.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Maui.Controls.SourceGen", "1.0.0.0")]
        [MemberNotNull("CashManagementCtrl")]
        [MemberNotNull("GridMaster")]
        [MemberNotNull("GridPageSeparator")]
        [MemberNotNull("CashManagementGrid")]
        [MemberNotNull("GridDetails")]
        [MemberNotNull("BrivevioEntryCashCorrectionAfterCount")]
        [MemberNotNull("ButtonCorrectCashAfterCount")]
        [MemberNotNull("BrivevioEntryCashSkimmed")]
        [MemberNotNull("ButtonCashSkimmed")]
        [MemberNotNull("BrivevioEntryCashCorrectionAfterCountEOD")]
        [MemberNotNull("ButtonCorrectCashAfterCountEOD")]
        [MemberNotNull("NumericCtrl")]
        private void InitializeComponent()
        {
            var currencyConverter = new CurrencyToDouble();
            var resources = new ResourceDictionary();
            resources.Add("currencyConverter", currencyConverter);
            Resources = resources;
            MinimumWidthRequest = 400d;

            CashManagementCtrl = this;

            Binding Bind(string path) => new Binding(path, converter: currencyConverter, source: this);

            // Overview of the amounts in the register
            GridDetails = new Grid();
            for (var i = 0; i < 10; i++)
                GridDetails.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            GridDetails.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Auto));
            GridDetails.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Auto));
            Grid.SetRow(GridDetails, 0);
            Grid.SetColumn(GridDetails, 0);

            void AddAmountRow(int row, string text, string path)
            {
                GridDetails.Add(new Label { Text = text }, 0, row);
                var amount = new Label { HorizontalTextAlignment = TextAlignment.End };
                amount.SetBinding(Label.TextProperty, Bind(path));
                GridDetails.Add(amount, 1, row);
            }

            void AddSumLine(int row)
            {
                GridDetails.Add(new Label { Text = "" }, 0, row);
                GridDetails.Add(new Label { HorizontalTextAlignment = TextAlignment.End, Text = "+ --------------" }, 1, row);
            }

            AddAmountRow(0, "Start bedrag vorig rapport: ", "StartAmountPreviousReport");
            AddAmountRow(1, "Correctie: ", "CashCorrectionSOB");
            AddSumLine(2);
            AddAmountRow(3, "Start saldo: ", "StartAmount");
            AddAmountRow(4, "Omzet kas: ", "SalesTotal");
            AddAmountRow(5, "Omzet iDeal: ", "IdealSalesTotal");
            AddAmountRow(6, "Omzet tegoed: ", "CreditSalesTotal");
            AddAmountRow(7, "Correctie: ", "CashCorrectionEOB");
            AddSumLine(8);
            AddAmountRow(9, "Totaal in kas: ", "TotalCashInRegister");

            // Input rows for counting and skimming
            var actionGrid = new Grid { ColumnSpacing = 10d, RowSpacing = 10d };
            actionGrid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            actionGrid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            actionGrid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            actionGrid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Auto));
            actionGrid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
            actionGrid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Auto));
            Grid.SetRow(actionGrid, 1);
            Grid.SetColumn(actionGrid, 0);

            void AddActionRow(int row, string text, BrivevioEntry entry, string path, Button button, string buttonText, EventHandler clicked)
            {
                actionGrid.Add(new Label { Text = text, VerticalTextAlignment = TextAlignment.Center }, 0, row);
                entry.SetBinding(Entry.TextProperty, new Binding(path, source: this));
                actionGrid.Add(entry, 1, row);
                button.Text = buttonText;
                button.Clicked += clicked;
                actionGrid.Add(button, 2, row);
            }

            BrivevioEntryCashCorrectionAfterCount = new BrivevioEntry { StyleId = "BrivevioEntryCashCorrectionAfterCount" };
            ButtonCorrectCashAfterCount = new Button { StyleId = "ButtonCorrectCashAfterCount" };
            AddActionRow(0, "Totaal in de kassa na tellen\r\n(Bij aanvang - € x.xx):", BrivevioEntryCashCorrectionAfterCount, "CashCorrectionAfterCount", ButtonCorrectCashAfterCount, "Corrigeren", ButtonCorrectCashAfterCount_Clicked);

            BrivevioEntryCashSkimmed = new BrivevioEntry { StyleId = "BrivevioEntryCashSkimmed" };
            ButtonCashSkimmed = new Button { StyleId = "ButtonCashSkimmed" };
            AddActionRow(1, "Totaal afgeroomd:", BrivevioEntryCashSkimmed, "CashSkimmed", ButtonCashSkimmed, "Afromen", ButtonCashSkimmed_Clicked);

            BrivevioEntryCashCorrectionAfterCountEOD = new BrivevioEntry { StyleId = "BrivevioEntryCashCorrectionAfterCountEOD" };
            ButtonCorrectCashAfterCountEOD = new Button { StyleId = "ButtonCorrectCashAfterCountEOD" };
            AddActionRow(2, "Totaal in de kassa na tellen\r\n (Einde dag! - € x.xx):", BrivevioEntryCashCorrectionAfterCountEOD, "CashCorrectionAfterCountEOD", ButtonCorrectCashAfterCountEOD, "Corrigeren", ButtonCorrectCashAfterCountEOD_Clicked);

            CashManagementGrid = new Grid { StyleId = "CashManagementGrid" };
            CashManagementGrid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            CashManagementGrid.RowDefinitions.Add(new RowDefinition(GridLength.Star));
            CashManagementGrid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
            Grid.SetRow(CashManagementGrid, 0);
            Grid.SetColumn(CashManagementGrid, 0);
            CashManagementGrid.Add(GridDetails);
            CashManagementGrid.Add(actionGrid);

            NumericCtrl = new PrinoVex.Controls.NumericControl
            {
                StyleId = "NumericCtrl",
                Padding = new Thickness(20d),
                VerticalOptions = LayoutOptions.Start
            };
            Grid.SetRow(NumericCtrl, 0);
            Grid.SetColumn(NumericCtrl, 1);

            GridPageSeparator = new Grid { StyleId = "GridPageSeparator", Padding = new Thickness(10d) };
            GridPageSeparator.RowDefinitions.Add(new RowDefinition(GridLength.Star));
            GridPageSeparator.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
            GridPageSeparator.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Auto));
            GridPageSeparator.Add(CashManagementGrid);
            GridPageSeparator.Add(NumericCtrl);

            GridMaster = new Grid { StyleId = "GridMaster", Padding = new Thickness(10d) };
            GridMaster.RowDefinitions.Add(new RowDefinition(GridLength.Star));
            GridMaster.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
            GridMaster.Add(GridPageSeparator);

            GridDetails.StyleId = "GridDetails";
            StyleId ??= "CashManagementCtrl";

            Content = GridMaster;
        }
    }
}
