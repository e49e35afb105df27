using System;
using System.Collections.Generic;
using System.Linq;
using PrinoVex.Core;
using PrinoVex.Helpers;

#if ANDROID
using RIP_kalender.Platforms.Android.DataSourceAccess.Dao;
#else
#endif

using Syncfusion.Maui.PdfViewer;

using PrinoVex.Views;

namespace PrinoVex.TrainingRegister.Controls
{
    public partial class MenuControl : ContentView
    {
        EmailManager manager = new EmailManager();

        public event OnStartBusyIndicatorHandler OnStartBusyIndicator;
        public event OnStopBusyIndicatorHandler OnStopBusyIndicator;

        public MenuControl()
        {
            InitializeComponent();

            // release 1.1.1
            if (App.Engine == null)
            {
                App.Engine = new Engine();

                App.Engine.Init();

                App.Engine.CurrentYear = DateTime.Now.Year;
                App.Engine.SelectedMonth = DateTime.Now.Month.ToString();

                App.Film.Display();

                string html = DateTime.Now.ToLongDateString() + " - " + Server.Version;

                HtmlWebViewSource htmlSource = new HtmlWebViewSource();
                const string style = "<style>body{background-color: #d3d3d3; color: #464646; font-family: sans-serif; font-weight: normal; line-height: 1.5; font-size: 18px;}</style>";
                htmlSource.Html = style + html;
                LabelVersion.Source = htmlSource;
            }
        }

        private async void NewsItemSelected(object sender, EventArgs e)
        {
            // dag afsluiten
            if (DateTime.Now.Hour >= 6 && DateTime.Now.Hour <= 23)
            {
                // dag af sluiten eerst
                await App.Engine.EndOfDay(DateTime.Now);
            }
        }

        private async void ButtonFormulieren_Clicked(object sender, EventArgs e)
        {
            Dictionary<string, string> pdfLinks = new Dictionary<string, string>();

            string geweer = "baancdt_geweerbaan_2_paginas.pdf";
            string pistool = "baancdt_pistoolbaan_2_paginas.pdf";

            string pathGeweer = Path.Combine(Core.Engine.GetPdfPath, geweer);
            string pathPistool = Path.Combine(Core.Engine.GetPdfPath, pistool);

            pdfLinks.Add("https://www.schietvereniging.example/documenten/baancdt_geweerbaan_2_paginas.pdf", pathGeweer);
            pdfLinks.Add("https://www.schietvereniging.example/documenten/baancdt_pistoolbaan_2_paginas.pdf", pathPistool);

            CancellationTokenSource timeoutCts = new CancellationTokenSource();

            timeoutCts.CancelAfter(TimeSpan.FromSeconds(20));

            HttpHelper downloader = new HttpHelper();
            downloader.DownloadFiles(pdfLinks, timeoutCts.Token);

            OnStartBusyIndicator?.Invoke(this, "Formulieren genereren...");

            while (downloader.DownloadCompleted == false)
            {
                await Task.Delay(100);
            }

            OnStopBusyIndicator?.Invoke(this, string.Empty);

            var page = new PdfViewerPage("PDF viewer", "< Terug");

            string path = string.Empty;

            bool decision = await App.Page.DisplayAlertAsync(
                "Kies formulier",
                "Welk formulier wilt u bekijken?",
                "Geweer",
                "Pistool");

            if (decision == true) // geweer
            {
                path = pathGeweer;
            }
            else
            {
                path = pathPistool;
            }

            page.LoadDocument(path);

            page.OnDocumentPrinted += (value) =>
            {
                // wait for document to load first
                while (page.GetDocumentLoadStatus() == DocumentLoadStatus.Loading)
                {
                }

                Thread.Sleep(5000);

                // back to main page
                App.Page.Navigation.PopToRootAsync();
            };

            await App.Page.Navigation.PushAsync(page);
        }

        private async void TrainingRegisterMenu_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            manager = new EmailManager();

            string type = string.Empty;

            try
            {
                string message = ((TrainingRegister.Model.NewsItem)listView.SelectedItem).Title;

                type = TrainingRegister.Menu.GetType(message);

                switch (type)
                {
                    case "Starten":

                        // clear message box
                        if (listView.SelectedItem != null)
                            listView.SelectedItem = null;

                        foreach (var window in App.Current.Windows)
                        {
                            if (window.Page.GetType() == typeof(TrainingRegisterMenu))
                            {
                                var page = App.Current.Windows.Where(window => window.Page.GetType() == typeof(TrainingRegisterMenu)).First().Page;

                                if (page == App.Current.Windows[0].Page)
                                {
                                    Console.WriteLine("TrainingRegisterMenu is bekend");
                                }
                            }
                            else
                            {
                                await App.Page.Navigation.PushAsync(new TrainingRegisterMenu());
                            }

                            break;
                        }

                        break;

                    case "CSV uitlezen":

                        // clear message box
                        if (listView.SelectedItem != null)
                            listView.SelectedItem = null;

                        App.Server.Start();

                        break;

                    case "Stoppen":

                        // clear message box
                        if (listView.SelectedItem != null)
                            listView.SelectedItem = null;

                        break;

                    case "Download agenda's":

                        // clear message box
                        if (listView.SelectedItem != null)
                            listView.SelectedItem = null;

                        // open startscherm page
                        AgendasPage agendasPage = new AgendasPage("Agenda's downloaden", "Terug");
                        agendasPage.Disappearing += async (sender, e) => { await App.Page.Navigation.PushAsync(new TrainingRegisterMenu()); };

                        await App.Page.Navigation.PushAsync(agendasPage);

                        break;

                    case "Synchroniseer agenda's":

                        // clear message box
                        if (listView.SelectedItem != null)
                            listView.SelectedItem = null;

                        await Synchroniseer(type);

                        break;

                    case "Agenda's mail":

                        // clear message box
                        if (listView.SelectedItem != null)
                            listView.SelectedItem = null;

                        manager.ReadMail();

                        break;

                    case "Verwijder agenda's":

                        // clear message box
                        if (listView.SelectedItem != null)
                            listView.SelectedItem = null;

                        // Biedt de gebruiker een ja / nee keuze, 
                        // return true when OK 
                        bool result = await App.Page.DisplayAlert(
                            "Waarschuwing",
                            "Weet je zeker dat je de agenda's wilt verwijderen?",
                            "Ja",
                            "Nee");

                        if (result == true)
                        {
                            // delete agenda dir
                            string AgendaPath = Engine.GetAgendaPath;

                            var info = new DirectoryInfo(AgendaPath);

                            foreach (FileInfo file in info.GetFiles()) file.Delete();

                            if (listView.SelectedItem != null)
                                listView.SelectedItem = null;

                            System.Diagnostics.Debug.WriteLine("All files has been deleted!");
                        }
                        break;

                    case "In- of uitchecken":

                        if (listView.SelectedItem != null)
                            listView.SelectedItem = null;

                        // release 1.1.2 bug refresh
                        await App.Engine.EndOfDay(App.Engine.ProgramDateInit);

                        string agendaYear = "Settings";
                        string commando = "register_current_db";
                        string filePath = string.Empty;

                        bool CSVExists = false;

#pragma warning restore CA1416

                        while (CSVExists != true)
                        {
                            filePath = ParseSettings.GetCommand(Path.Combine(Engine.GetSettingsPath, "settings.txt"), commando);

                            if (File.Exists(filePath))
                                CSVExists = true;

                            await Task.Delay(500);
                        }

                        await new LedenbestandDao<Model.Member>().ReadLedenbestand(filePath, Engine.SheetNames[0], 0);

                        // open page
                        Core.Update value = new Core.Update();

                        InAndOutPage page2 = new InAndOutPage();

                        page2.Appearing += (sender, e) => page2.PageAppearing();

                        page2.Disappearing += async (sender, e) =>
                        {
                            // reset value
                            value.Count = 0;

                            await App.Page.Navigation.PushAsync(new TrainingRegisterMenu());

                            // release 1.1.4
                            page2.Dispose();

                            // eod
                            if (DateTime.Now.Hour >= 6 && DateTime.Now.Hour <= 23)
                                await App.Engine.EndOfDay(DateTime.Now);
                        };

                        // open page
                        if (value.Count == 0)
                        {
                            await App.Page.Navigation.PushAsync(page2);
                        }

                        break;

                    case "Definitief inschrijven":

                        if (listView.SelectedItem != null)
                            listView.SelectedItem = null;

                        if (DateTime.Now.Hour >= 1 && DateTime.Now.Hour <= 5)
                        {
                            // release 1.1.2 bug refresh
                            await App.Engine.EndOfDay(App.Engine.ProgramDateInit);
                        }

                        // release 1.1.2 bug refresh
                        App.Engine.DossierFilter.Clear();

                        App.Training.History.Clear();

                        await App.Page.Navigation.PushAsync(new UpdateXlsAddMbr(0));

                        break;

                    case "Rechercheer leden":

                        var item = ((TrainingRegister.Model.NewsItem)listView.SelectedItem).Titlebar;

                        // clear message box
                        if (listView.SelectedItem != null)
                            listView.SelectedItem = null;

                        bool result2 = false;

                        if (item == "test")
                            result2 = true;
                        else
                            // Biedt de gebruiker een ja / nee keuze,
                            // return true
                            result2 = await App.Page.DisplayAlert(
                                                "Let op",
                                                "Synchronisatie wordt uitgevoerd voordat de recherche kan starten.",
                                                "Doorgaan",
                                                "Annuleren");

                        if (result2 == true)
                        {
                            if ((Connectivity.Current.NetworkAccess is NetworkAccess.Internet) == false)
                            {
                                await App.Page.DisplayAlert(
                                       "BRIVEVIO Basisadministratie",
                                       "Connectie met het internet mislukt!",
                                       "  OK  ");

                                Environment.Exit(-1);
                            }

                            OnStartBusyIndicator?.Invoke(this, "Synchroniseren...");

                            // 1. Download latest agendas
                            // 2. Parse excel agenda's
                            // 3. Synchroniseer database
                            await App.Engine.Syncer();

                            OnStopBusyIndicator?.Invoke(this, string.Empty);

                            await App.Page.Navigation.PushAsync(new TrainingRegisterMenu());

                            await App.Page.Navigation.PushAsync(new SearchMemberPage());
                        }

                        break;

                    case "Set afstand":

                        // clear message box
                        if (listView.SelectedItem != null)
                            listView.SelectedItem = null;

                        await App.Page.Navigation.PushAsync(new DistanceViewPage());

                        break;

                    case "Naar BRIVEVIO website":

                        // clear message box
                        if (listView.SelectedItem != null)
                            listView.SelectedItem = null;

                        // open wedsite
                        await Launcher.OpenAsync(new Uri("https://schietvereniging.example/"));

                        break;
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.Write(ex);
            }
        }

        // new way to connect
        public static string MailConFile = Path.Combine(App.FolderPath, "MailACsettings.txt");

        public async Task Synchroniseer(string arg)
        {
            OnStartBusyIndicator?.Invoke(this, arg + " bezig...");

            await Task.Delay(500);

            string ul = string.Empty;
            string pw = string.Empty;

            // new way for EASendMail
            using (TextReader tr = new StreamReader(MailConFile))
            {
                ul = tr.ReadLine();
                pw = tr.ReadLine();
            }

            string connectedWith = string.Empty;

            using (TextReader tr = new StreamReader(Path.Combine(App.FolderPath, "connect.txt")))
            {
                connectedWith = tr.ReadLine();
            }


            EmailManager manager = new EmailManager();

            manager.LoginSmtp(FileSystem.Current.AppDataDirectory, ul, pw, connectedWith);

            bool result = manager.ReadMail();

            if (result)
            {
                App.Engine.DossierFilter.Clear();

                await App.Engine.Syncer(false);
            }
            else
            {
                await App.Page.DisplayAlert("BRIVEVIO Basisadministratie", "Synchontisatie met Firebird is mislukt!", "  OK  ");

                Environment.Exit(-1);
            }

            OnStopBusyIndicator?.Invoke(this, string.Empty);
        }

        public delegate void OnStartBusyIndicatorHandler(object sender, string message);
        public delegate void OnStopBusyIndicatorHandler(object sender, string message);
    }
}
