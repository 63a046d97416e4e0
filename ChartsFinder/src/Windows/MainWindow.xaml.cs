/*
 * Runs the main window of a chart finder. At start it checks internet access, looks for a newer
 * release, and uses the stored AIRAC code and cached settings to decide whether to reuse the
 * airport lists or download them again. Downloads run on AbortableBackgroundWorker instances. A
 * System.Timers.Timer started next to each worker aborts it if its success flag is still false
 * when the timeout elapses. Completion handlers then set the IFR and ENROUTE status images, tabs
 * and combo boxes from the HtmlManager airport lists. The button and combo box handlers open chart
 * URLs or pass an ICAO code to HtmlManager.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ChartsFinder.Objects;
using System.Diagnostics;
using ChartsFinder.Utils;
using System.ComponentModel;
using System.Windows.Input;
using ChartsFinder;
using MessageBox = System.Windows.MessageBox;
using System.Net;
using NLog;
using System.Reflection;
using System.Timers;
using System.Net.Http;
using System.Collections.Generic;
using System.Threading;

namespace ChartsFinder.Windows
{
    /// <summary>
    /// Logique d'interaction pour MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public const string SOFTWARE_NAME = "chartsfinder";
        /// <summary>
        /// Passed with SOFTWARE_NAME and the running version to the UpdateHandler built in
        /// HandleUpdate.
        /// </summary>
        public const string TOKEN = "YOUR_UPDATE_API_TOKEN";
        private const string UPDATE_URL = "https://updates.example/api/software/{0}";
        /// <summary>
        /// SetUrlSettingsWithAirac fills this template. {0} gets the upper-cased SIA date with an
        /// English month, and {1} gets the same release date as yyyy-MM-dd.
        /// </summary>
        private const string IFR_TEMPLATE = "https://www.sia.aviation-civile.gouv.fr/dvd/eAIP_{0}/FRANCE/AIRAC-{1}/html/eAIP/FR-menu-fr-FR.html";
        /// <summary>
        /// Takes only the SIA-style date, through the same call that fills IFR_TEMPLATE.
        /// </summary>
        private const string VFR_TEMPLATE = "https://www.sia.aviation-civile.gouv.fr/dvd/eAIP_{0}/Atlas-VAC/FR/VACProduitPartieframeset.htm";

        /// <summary>
        /// Each load method creates a new worker here, so the field always points to the most
        /// recent run. Window_Closing and the timeout handlers abort that run.
        /// </summary>
        private AbortableBackgroundWorker BgwLoadDataEnr;
        private AbortableBackgroundWorker BgwLoadDataIfr;
        private Airport SelectedAirport;

        private List<Airport> ListAirports;
        private List<Airport> ListAirportVfr;

        /// <summary>
        /// These success flags are written on the worker thread and read by the timer handlers and
        /// the completion handlers. Each load method clears its own flag before starting, so "not
        /// done yet" and "failed" both read as false.
        /// </summary>
        private bool AirportIfrMaj, AirportVfrMaj, AirportEnrMaj;
        private bool HasInternetConnection;

        /// <summary>
        /// True only when the IFR, VFR and ENROUTE fetches of the last full load all succeeded.
        /// </summary>
        private bool IsLastMajOk;
        /// <summary>
        /// The Timer setting is in seconds and this field is in milliseconds, so a setting of 30
        /// gives 30000.
        /// </summary>
        private int TimeoutMs;
        private string CurrentVersion;
        /// <summary>
        /// The full load and the IFR and ENROUTE reloads all share this field, and each start
        /// replaces the reference with a new timer.
        /// </summary>
        private System.Timers.Timer Timer;
        private UpdateChecker.Version UpdateVersion;
        private UpdateChecker.UpdateHandler UpdateChecker;
        /// <summary>
        /// The cycle the displayed data belongs to. HandleConfCheckAndDataUpdate sets it, and it
        /// drives the label and the SIA URLs.
        /// </summary>
        private Airac CurrentApplicationAirac;
        private HtmlManager HtmlManager = new HtmlManager();
        /// <summary>
        /// Computed once, from the clock at the moment the window is created. Every later
        /// comparison with the stored cycle code uses this value.
        /// </summary>
        private readonly Airac ActiveAirac = Airac.FromInstant(DateTime.Now);

        public MainWindow()
        {
            InitializeComponent();

            Logger.Info("********** Lancement de l'application **********");
            // On ne donne pas accès à l'interface utilisateur tant que nous ne sommes pas certain d'avoir accès 
            // à une connexion internet.
            Topmost = Properties.Settings.Default.OnTop;
            // Converts the seconds setting to milliseconds for System.Timers.Timer.
            TimeoutMs = (Properties.Settings.Default.Timer * 1000);

            // The connection check comes first because HandleConnectionUi and the update and data
            // steps below depend on its result.
            CheckForInternetConnection();

            HandleConnectionUi();
            // When offline, the update check and the data load are both skipped. The user can
            // retry through img_connexion, which only re-checks the connection.
            if (HasInternetConnection)
            {
                Logger.Info("Connexion internet OK");
                if (Properties.Settings.Default.FirstRun)
                {
                    MessageBox.Show("Lors de la première utilisation de cette version de CF, si une erreur apparait lors du premier chargement automatique des données, il est nécessaire d'actualiser celle-ci en cliquant sur l'icône de synchronisation.", "IMPORTANT - Premiers pas", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    Properties.Settings.Default.FirstRun = false;
                    Properties.Settings.Default.Save();
                }

                HandleUpdate();
                HandleConfCheckAndDataUpdate();
            }
            // These handlers log any unhandled exception and send it on through ZalnoTroLogger.
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(handleException);
            // Also covers exceptions raised on Windows Forms threads, which the AppDomain event
            // alone would not receive.
            System.Windows.Forms.Application.ThreadException += handleExceptionThread;
        }

        /// <summary>
        /// Greys out the tab control and both status images and shows a "no" cursor over them.
        /// </summary>
        private void DisableActiveUi()
        {
            tab_control.IsEnabled = false;
            img_ifr.IsEnabled = false;
            img_enr.IsEnabled = false;

            tab_control.Cursor = Cursors.No;
            img_ifr.Cursor = Cursors.No;
            img_enr.Cursor = Cursors.No;
        }

        private void EnableActiveUi()
        {
            tab_control.IsEnabled = true;
            img_ifr.IsEnabled = true;
            img_enr.IsEnabled = true;

            tab_control.Cursor = Cursors.Arrow;
            img_ifr.Cursor = Cursors.Arrow;
            img_enr.Cursor = Cursors.Arrow;
        }


        /// <summary>
        /// Decides between cached and fresh data. Fresh data is fetched when the stored cycle code
        /// is missing, differs from ActiveAirac, or any cached setting is blank. Otherwise the
        /// lists already held in HtmlManager fill the combo boxes. The refresh button calls this
        /// method too.
        /// </summary>
        private void HandleConfCheckAndDataUpdate()
        {

            bool AiracHasBeenChanged = false;
            string activeAiracCode = Properties.Settings.Default.ActiveAirac;
            // A blank stored code counts as a cycle change. This forces a full download on first
            // launch.
            if (string.IsNullOrWhiteSpace(activeAiracCode) || ActiveAirac.code != activeAiracCode) // Si l'application se lance pour la première fois ou s'il y a un changement d'AIRAC
            {
                AiracHasBeenChanged = true;
            }
            else
            {
                Logger.Info("AIRAC à jour.");
            }
            // The window adopts the current cycle right away, while the stored setting only
            // changes after a successful full load.
            CurrentApplicationAirac = ActiveAirac;

            HandleUserId();

            // Called before the data step, so the tabs are usable while a background load runs.
            EnableActiveUi();
            Title = string.Format("ChartsFinder v{0} - ZalnoTro", CurrentVersion);

            // Takes the cached path only when all four stored strings are present and the cycle is
            // unchanged.
            if (AllChartsAreLoaded() && !AiracHasBeenChanged)
            {
                SetImageLoadOk();
                LoadAllAirport();
            }
            else
            {
                LoadData();
            }


            if (AiracHasBeenChanged)
            {
                Logger.Info("Nouveau AIRAC disponible : " + CurrentApplicationAirac.code);
                Logger.Info("- URL IFR : " + Properties.Settings.Default.UrlSia);
                Logger.Info("- URL VFR : " + Properties.Settings.Default.UrlVfr);
            }
            UpdateAiracUi(CurrentApplicationAirac);
        }

        private void UpdateCurrentAiracValueInSetting()
        {
            Properties.Settings.Default.ActiveAirac = ActiveAirac.code;
            Properties.Settings.Default.Save();
        }

        private void UpdateAiracUi(Airac airac)
        {
            // Red means the cycle shown differs from ActiveAirac, and the tooltip then describes
            // the newer cycle instead of the shown one.
            lab_current_airac.Content = airac.code;
            if (ActiveAirac.code != CurrentApplicationAirac.code)
            {
                lab_current_airac.Foreground = Brushes.Red;
                lab_current_airac.ToolTip = "Nouvel AIRAC disponible :" + Environment.NewLine + ActiveAirac.ToLongString();
            }
            else
            {
                lab_current_airac.Foreground = Brushes.Black;
                lab_current_airac.ToolTip = airac.ToLongString();
            }
        }

        /// <summary>
        /// Writes the IFR and VFR SIA URLs for CurrentApplicationAirac into the settings and saves
        /// them. This runs on the worker thread before the fetches.
        /// </summary>
        private void SetUrlSettingsWithAirac()
        {
            // The en-US culture keeps the month abbreviation in English whatever the machine
            // culture is. ToUpper then gives the form day_MONTH_year with an upper-case
            // three-letter month.
            var culture = new System.Globalization.CultureInfo("en-US");
            var siaAiracDate = CurrentApplicationAirac.releaseDate.ToString("dd_MMM_yyyy", culture).ToUpper();

            var newIfrUrl = string.Format(IFR_TEMPLATE, siaAiracDate, CurrentApplicationAirac.releaseDate.ToString("yyyy-MM-dd"));
            var newVfrUrl = string.Format(VFR_TEMPLATE, siaAiracDate);

            Properties.Settings.Default.UrlSia = newIfrUrl;
            Properties.Settings.Default.UrlVfr = newVfrUrl;
            Properties.Settings.Default.Save();
        }


        /// <summary>
        /// Turns the green or red connection bullet and the tab control's enabled state into a
        /// picture of HasInternetConnection. The tab tooltip is set to null when online, which
        /// clears any earlier warning.
        /// </summary>
        private void HandleConnectionUi()
        {
            ImageSource newImgSource;
            string newTooltip;
            string newTabControlTooltip = null;
            if (HasInternetConnection)
            {
                newImgSource = new BitmapImage(new Uri("pack://application:,,,/img/bullet_green.png"));
                newTooltip = "Vous êtes bien connecté à internet.";
                tab_control.IsEnabled = true;
            }
            else
            {
                newImgSource = new BitmapImage(new Uri("pack://application:,,,/img/bullet_red.png"));
                newTooltip = "Veuillez vérifier votre connexion internet puis cliquez ici ou relancez l'application.";
                tab_control.IsEnabled = false;
                newTabControlTooltip = "Veuillez vérifier votre connexion internet.";
            }
            img_connexion.Source = newImgSource;
            img_connexion.ToolTip = newTooltip;
            tab_control.ToolTip = newTabControlTooltip;
        }

        /// <summary>
        /// Logs the exception locally, then hands it to the asynchronous error reporter without
        /// waiting for it.
        /// </summary>
        private void handleExceptionThread(object sender, System.Threading.ThreadExceptionEventArgs e)
        {
            Logger.Error(e);
            ZalnoTroLogger.LogErrorAsync(e.Exception);
        }

        private void handleException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject may not be an Exception, and in that case the cast yields null and
            // null is what gets logged.
            var exception = e.ExceptionObject as Exception;
            Logger.Error(exception);
            ZalnoTroLogger.LogErrorAsync(exception);
        }

        /// <summary>
        /// Only checks that the two airport list strings and the two ENROUTE URL settings are not
        /// blank. Their content is not validated.
        /// </summary>
        private bool AllChartsAreLoaded()
        {
            return (!string.IsNullOrWhiteSpace(Properties.Settings.Default.ListAirportsStr) &&
                    !string.IsNullOrWhiteSpace(Properties.Settings.Default.ListAirportVfrStr) &&
                    !string.IsNullOrWhiteSpace(Properties.Settings.Default.UrlSup) &&
                    !string.IsNullOrWhiteSpace(Properties.Settings.Default.UrlInf));
        }


        /// <summary>
        /// Builds the update handler from the running version and asks whether a newer release
        /// exists. Any exception is logged and leaves update false, so the update button stays
        /// hidden.
        /// </summary>
        private void HandleUpdate()
        {
            string version = GetRunningVersion();
            this.UpdateChecker = new UpdateChecker.UpdateHandler(UPDATE_URL, SOFTWARE_NAME, TOKEN, version);
            bool update = false;
            try
            {
                update = this.UpdateChecker.CheckNewUpdate();
            }
            catch (Exception e)
            {
                Logger.Error("Une erreur s'est produite lors de la récupération de la dernière version :");
                Logger.Error(e);
                ZalnoTroLogger.LogErrorAsync(e);
            }
            if (update)
            {
                but_maj.Visibility = Visibility.Visible;
                // Kept in the field so buttonMajClick can show the same release details later.
                this.UpdateVersion = UpdateChecker.GetLastVersion();
                if (Properties.Settings.Default.ShowNewUpdateOnStart)
                {
                    ShowUpdateAlert(UpdateVersion);
                }
            }
        }

        /// <summary>
        /// Creates the user id once and persists it. Later launches find it non-blank and keep it.
        /// </summary>
        private void HandleUserId()
        {
            if (string.IsNullOrWhiteSpace(ChartsFinder.Properties.Settings.Default.Uid))
            {
                Properties.Settings.Default.Uid = shortid.ShortId.Generate(false, true);
                Properties.Settings.Default.Save();
            }
        }

        private string GetRunningVersion()
        {
            try
            {
                string[] parts = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion.Split('.');
                CurrentVersion = parts[0] + "." + parts[1] + "." + parts[2];
            }
            catch (Exception)
            {
                CurrentVersion = "err";
            }
            return CurrentVersion;
        }

        private void ShowUpdateAlert(UpdateChecker.Version version)
        {
            string title = "Nouvelle version disponible!";
            string question = "Voulez-vous la télécharger?";
            // The dialog title joins the fixed text with " v" and the release tag. Answering Yes
            // hands url_download to Process.Start.
            if (MessageBox.Show("Change log:" + Environment.NewLine + version.change_log + Environment.NewLine + question, title + " v" + version.tag, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                Process.Start(version.url_download);
            }
        }

        /// <summary>
        /// Sets both status images to the "loaded" state. VFR has no status image.
        /// </summary>
        private void SetImageLoadOk()
        {
            img_ifr.Source = new BitmapImage(new Uri("pack://application:,,,/img/ifr_ok.png"));
            img_ifr.ToolTip = "Les données IFR ont été correctement chargées.\nCliquez pour les actualiser.";
            img_enr.Source = new BitmapImage(new Uri("pack://application:,,,/img/enr_ok.png"));
            img_enr.ToolTip = "Les données ENROUTE ont été correctement chargées.\nCliquez pour les actualiser.";
        }

        /// <summary>
        /// The IFR list goes first, because LoadAllAirportsIfr is the only one that asks
        /// HtmlManager to load its airports.
        /// </summary>
        private void LoadAllAirport()
        {
            LoadAllAirportsIfr();
            LoadAllAirportsVfr();
        }

        private void LoadAllAirportsVfr()
        {
            cb_list_airport_vfr.Items.Clear();
            // Reads HtmlManager.ListAirportVfr as it stands, without a reload call, and sorts it
            // by ICAO code.
            ListAirportVfr = HtmlManager.ListAirportVfr.OrderBy(o => o.icao).ToList();
            foreach (Airport airport in ListAirportVfr)
            {
                // Each entry shows the key of the airport's first chart. The VFR open handlers
                // later pass the text before its first space to ManageVac.
                cb_list_airport_vfr.Items.Add(airport.list_cartes_url.FirstOrDefault().Key);
            }
            // Selects the first entry so Enter or the VFR button works without a manual pick.
            cb_list_airport_vfr.SelectedIndex = 0;
        }

        private void LoadAllAirportsIfr()
        {
            cb_all_airports.Items.Clear();
            // Refreshes HtmlManager.ListAirport before it is read and sorted by ICAO.
            HtmlManager.LoadAirportsAll();
            ListAirports = HtmlManager.ListAirport.OrderBy(o => o.icao).ToList();
            foreach (Airport airport in ListAirports)
            {
                cb_all_airports.Items.Add(airport.icao);
            }
            // Setting the index raises cb_all_airports_SelectionChanged, which fills the chart
            // list for the first airport.
            cb_all_airports.SelectedIndex = 0;
        }

        /// <summary>
        /// Treats a successful open of a fixed public web page as proof of connectivity. Any
        /// exception, such as DNS, timeout or HTTP errors, counts as offline. The result is both
        /// stored in HasInternetConnection and returned.
        /// </summary>
        public bool CheckForInternetConnection()
        {
            try
            {
                using (WebClient client = new WebClient())
                {
                    using (client.OpenRead("http://www.google.com"))
                    {
                        HasInternetConnection = true;
                        return true;
                    }
                }
            }
            catch (Exception)
            {
                Logger.Error("Pas de connexion internet !");
                HasInternetConnection = false;
                return false;
            }
        }


        #region Load data

        /// <summary>
        /// Starts the full IFR, VFR and ENROUTE download on a new worker, then starts a timeout
        /// timer. Whichever finishes first decides the outcome. RunWorkerCompleted stops the timer,
        /// while EndOfTimer aborts the worker if IsLastMajOk is still false.
        /// </summary>
        private void LoadData()
        {
            BgwLoadDataIfr = new AbortableBackgroundWorker();
            // Reset before the worker starts, so the timer reads a pending load as unfinished.
            IsLastMajOk = false;
            BgwLoadDataIfr.DoWork += parsingdata_DoWork;
            BgwLoadDataIfr.RunWorkerCompleted += parsingdata_RunWorkerCompleted;
            BgwLoadDataIfr.WorkerSupportsCancellation = true;
            img_ifr.Source = new BitmapImage(new Uri("pack://application:,,,/img/ifr_load.png"));
            img_enr.Source = new BitmapImage(new Uri("pack://application:,,,/img/enr_load.png"));
            busy_indicator.IsBusy = true;
            // A global wait cursor that stays until a completion handler puts the arrow back.
            Mouse.OverrideCursor = Cursors.Wait;
            BgwLoadDataIfr.RunWorkerAsync();
            // AutoReset is left at its default, so Elapsed keeps firing every TimeoutMs until a
            // handler stops the timer.
            Timer = new System.Timers.Timer(TimeoutMs);
            Timer.Elapsed += EndOfTimer;
            Timer.Start();
        }

        /// <summary>
        /// Runs on a thread-pool thread, because no SynchronizingObject is set. For that reason the
        /// UI work below goes through Dispatcher.Invoke.
        /// </summary>
        private void EndOfTimer(object sender, EventArgs e)
        {
            if (!IsLastMajOk)
            {
                BgwLoadDataIfr.Abort();
                BgwLoadDataIfr.Dispose();
                Timer.Stop();
                Timer.Close();
                // TimeoutMs is converted back to whole seconds for the dialog title. The escaped
                // m and s are printed as literal letters, so a setting of 90 gives 90000 ms and
                // shows as "01m30s".
                string duration = TimeSpan.FromSeconds(TimeoutMs / 1000).ToString("mm\\mss\\s");
                Dispatcher.Invoke(new Action(() =>
                {
                    busy_indicator.IsBusy = false;
                    MessageBox.Show(this, "Le temps de chargement des données semble anormalement long. Merci de bien vouloir réessayer en appuyant sur l'icone d'actualisation. Si le problème persiste, n'hesitez pas à me contacter (cf. Fenêtre Paramètres)", "Timeout " + duration + "...", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }));
            }
        }

        /// <summary>
        /// Runs on the worker thread. The three fetches run one after another and each runs even if
        /// an earlier one failed, so the flags record each part separately.
        /// </summary>
        private void parsingdata_DoWork(object sender, DoWorkEventArgs e)
        {
            // Saves the SIA URLs for the current cycle before the fetches begin.
            SetUrlSettingsWithAirac();

            AirportIfrMaj = HtmlManager.GetAllAirportsWithCharts();
            AirportVfrMaj = HtmlManager.GetAllAirportsVfrWithCharts();
            AirportEnrMaj = HtmlManager.GetInfEtSupCharts();
            if (AirportIfrMaj && AirportVfrMaj && AirportEnrMaj)
                IsLastMajOk = true;
            else
                IsLastMajOk = false;
        }

        /// <summary>
        /// Raised on the UI thread after DoWork returns. It updates the status images, the tabs and
        /// the airport lists from the three flags, then stops the timer.
        /// </summary>
        private void parsingdata_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            busy_indicator.IsBusy = false;      
            Mouse.OverrideCursor = Cursors.Arrow;

            if (IsLastMajOk)
            {
                // The cycle is stored only once its data is fully loaded, so a failed or
                // interrupted load is started again at the next launch.
                UpdateCurrentAiracValueInSetting();
                SetImageLoadOk();
                tab_enr.IsEnabled = true;

                tab_ifr.IsEnabled = true;
                tab_vfr.IsEnabled = true;
                // Refills the IFR and VFR combo boxes from the lists just fetched.
                LoadAllAirport();
                tab_control.IsEnabled = true;
            }
            else
            {
                // On partial failure, only the IFR and ENROUTE parts are updated one by one.
                // A VFR failure shows up only through IsLastMajOk being false.
                if (AirportIfrMaj)
                {
                    img_ifr.Source = new BitmapImage(new Uri("pack://application:,,,/img/ifr_ok.png"));
                    img_ifr.ToolTip = "Les données IFR ont été correctement chargées.\nCliquez pour les actualiser.";
                    // Only the IFR list is refreshed here, so the VFR combo box keeps its earlier
                    // content.
                    LoadAllAirportsIfr();

                    tab_ifr.IsEnabled = true;
                }
                else
                {
                    img_ifr.Source = new BitmapImage(new Uri("pack://application:,,,/img/ifr_ko.png"));
                    img_ifr.ToolTip = "Les données IFR n'ont pas été chargées correctement.\nCliquez pour réessayer.";
                    tab_ifr.IsEnabled = false;                       
                }

                if (AirportEnrMaj)
                {
                    img_enr.Source = new BitmapImage(new Uri("pack://application:,,,/img/enr_ok.png"));
                    img_enr.ToolTip = "Les données ENROUTE ont été correctement chargées.\nCliquez pour les actualiser.";

                    tab_enr.IsEnabled = true;
                }
                else
                {
                    img_enr.Source = new BitmapImage(new Uri("pack://application:,,,/img/enr_ko.png"));
                    img_enr.ToolTip = "Les données ENROUTE n'ont pas été chargées correctement.\nCliquez pour réessayer.";
                    tab_enr.IsEnabled = false;
                }
            }
            // Ends the timeout for this run, so a late Elapsed does not abort a finished load.
            Timer.Stop();
            Timer.Close();
        }

        /// <summary>
        /// Reloads only the IFR data. It reuses the BgwLoadDataIfr and Timer fields, and its timer
        /// checks AirportIfrMaj instead of IsLastMajOk.
        /// </summary>
        private void LoadDataIfr()
        {
            BgwLoadDataIfr = new AbortableBackgroundWorker();
            BgwLoadDataIfr.DoWork += parsingdataIfr_DoWork;
            BgwLoadDataIfr.RunWorkerCompleted += parsingdataIfr_RunWorkerCompleted;
            BgwLoadDataIfr.WorkerSupportsCancellation = true;
            img_ifr.Source = new BitmapImage(new Uri("pack://application:,,,/img/ifr_load.png"));
            // Cleared so the timeout handler sees the reload as unfinished until DoWork stores the
            // result.
            AirportIfrMaj = false;
            busy_indicator.IsBusy = true;
            Mouse.OverrideCursor = Cursors.Wait;
            BgwLoadDataIfr.RunWorkerAsync();
            Timer = new System.Timers.Timer(TimeoutMs);
            Timer.Elapsed += EndOfTimerIfr;
            Timer.Start();
        }

        /// <summary>
        /// Fires on a thread-pool thread. The dialog title here carries no duration, unlike the
        /// full and ENROUTE timeouts.
        /// </summary>
        private void EndOfTimerIfr(object sender, ElapsedEventArgs e)
        {
            if (!AirportIfrMaj)
            {
                BgwLoadDataIfr.Abort();
                BgwLoadDataIfr.Dispose();
                Timer.Stop();
                Timer.Close();
                Dispatcher.Invoke(new Action(() =>
                {
                    busy_indicator.IsBusy = false;
                    MessageBox.Show(this, "Le temps de chargement des données semble anormalement long. Merci de bien vouloir réessayer en appuyant sur l'icône d'actualisation. Si le problème persiste, n'hésitez pas à me contacter sur mon site.", "Timeout...", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }));
            }
        }

        /// <summary>
        /// Raised on the UI thread. On success it rebuilds the IFR airport list and enables the IFR
        /// tab, otherwise it marks IFR as failed, and either way it stops the shared timer.
        /// </summary>
        private void parsingdataIfr_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            busy_indicator.IsBusy = false;
            Mouse.OverrideCursor = Cursors.Arrow;
            if (AirportIfrMaj)
            {
                img_ifr.Source = new BitmapImage(new Uri("pack://application:,,,/img/ifr_ok.png"));
                img_ifr.ToolTip = "Les données IFR ont été correctement chargées.\nCliquez pour les actualiser.";
                LoadAllAirportsIfr();
                tab_ifr.IsEnabled = true;
            }
            else
            {
                img_ifr.Source = new BitmapImage(new Uri("pack://application:,,,/img/ifr_ko.png"));
                tab_ifr.IsEnabled = false;
                img_ifr.ToolTip = "Les données IFR n'ont pas été chargées correctement.\nCliquez pour réessayer.";
            }
            Timer.Stop();
            Timer.Close();
        }

        private void parsingdataIfr_DoWork(object sender, DoWorkEventArgs e)
        {
            // Fetches only the IFR airports with their charts. SetUrlSettingsWithAirac is not
            // called here, so the URLs saved by the last full load are used.
            AirportIfrMaj = HtmlManager.GetAllAirportsWithCharts();
        }

        /// <summary>
        /// Reloads only the ENROUTE chart URLs on their own worker, timed by the shared Timer
        /// field.
        /// </summary>
        private void LoadDataEnr()
        {
            BgwLoadDataEnr = new AbortableBackgroundWorker();
            BgwLoadDataEnr.DoWork += parsingdataEnr_DoWork;
            BgwLoadDataEnr.RunWorkerCompleted += parsingdataEnr_RunWorkerCompleted;
            BgwLoadDataEnr.WorkerSupportsCancellation = true;
            img_enr.Source = new BitmapImage(new Uri("pack://application:,,,/img/enr_load.png"));
            AirportEnrMaj = false;
            busy_indicator.IsBusy = true;
            Mouse.OverrideCursor = Cursors.Wait;
            BgwLoadDataEnr.RunWorkerAsync();
            Timer = new System.Timers.Timer(TimeoutMs);
            Timer.Elapsed += EndOfTimerEnr;
            Timer.Start();
        }

        /// <summary>
        /// Builds the same minute and second title as EndOfTimer from the current TimeoutMs.
        /// </summary>
        private void EndOfTimerEnr(object sender, ElapsedEventArgs e)
        {
            if (!AirportEnrMaj)
            {
                BgwLoadDataEnr.Abort();
                BgwLoadDataEnr.Dispose();
                Timer.Stop();
                Timer.Close();
                string duration = TimeSpan.FromSeconds(TimeoutMs / 1000).ToString("mm\\mss\\s");
                Dispatcher.Invoke(new Action(() =>
                {
                    busy_indicator.IsBusy = false;
                    MessageBox.Show(this, "Le temps de chargement des données semble anormalement long. Merci de bien vouloir réessayer en appuyant sur l'icone d'actualisation. Si le problème persiste, n'hesitez pas à me contacter (cf. Fenêtre Paramètres)", "Timeout " + duration + "...", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }));
            }
        }

        /// <summary>
        /// Raised on the UI thread. It sets the ENROUTE image, tooltip and tab from AirportEnrMaj,
        /// then stops the timer.
        /// </summary>
        private void parsingdataEnr_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            busy_indicator.IsBusy = false;
            Mouse.OverrideCursor = Cursors.Arrow;
            if (AirportEnrMaj)
            {
                img_enr.Source = new BitmapImage(new Uri("pack://application:,,,/img/enr_ok.png"));
                img_enr.ToolTip = "Les données ENROUTE ont été correctement chargées.\nCliquez pour les actualiser.";
                tab_enr.IsEnabled = true;
            }
            else
            {
                img_enr.Source = new BitmapImage(new Uri("pack://application:,,,/img/enr_ko.png"));
                tab_enr.IsEnabled = false;
                img_enr.ToolTip = "Les données ENROUTE n'ont pas été chargées correctement.\nCliquez pour réessayer.";
            }
            Timer.Stop();
            Timer.Close();
        }

        private void parsingdataEnr_DoWork(object sender, DoWorkEventArgs e)
        {
            // Result of the fetch behind the UrlInf and UrlSup settings opened by but_inf_Click
            // and but_sup_Click.
            AirportEnrMaj = HtmlManager.GetInfEtSupCharts();
        }

        /// <summary>
        /// The settings dialog is modal, so the values below are read only after it closes. A new
        /// timeout applies from the next load onward.
        /// </summary>
        private void but_settings_Click(object sender, RoutedEventArgs e)
        {
            SettingsWindow settingsWindow = new SettingsWindow();
            settingsWindow.ShowDialog();
            // Lets HtmlManager pick up any URL settings changed in the dialog.
            HtmlManager.UpdateUrl();
            Topmost = Properties.Settings.Default.OnTop;
            TimeoutMs = Properties.Settings.Default.Timer * 1000;
        }
        #endregion

        #region Buttons / ComboBox actions

        private void buttonMajClick(object sender, RoutedEventArgs e)
        {
            ShowUpdateAlert(UpdateVersion);
        }

        private void but_refresh_Click(object sender, RoutedEventArgs e)
        {
            HandleConfCheckAndDataUpdate();
        }

        /// <summary>
        /// The -1 guard skips the event raised while the list is cleared during a reload. The
        /// airport is found by the ICAO text shown, and its chart names fill the second combo box.
        /// </summary>
        private void cb_all_airports_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cb_all_airports.SelectedIndex != -1)
            {
                cb_all_charts.Items.Clear();
                string icao = cb_all_airports.SelectedItem.ToString();
                Airport airport = ListAirports.Find(x => x.icao == icao);
                // Stored for but_ouvrir_Click, which looks the chosen chart name up in this
                // airport's URL dictionary.
                SelectedAirport = airport;
                foreach (KeyValuePair<string, string> chart in airport.list_cartes_url)
                {
                    cb_all_charts.Items.Add(chart.Key);
                }
                cb_all_charts.SelectedIndex = 0;
            }
        }

        private void but_ouvrir_Click(object sender, RoutedEventArgs e)
        {
            // Re-checks connectivity on every click and updates the indicator before anything is
            // opened.
            CheckForInternetConnection();
            HandleConnectionUi();
            if (cb_all_airports.SelectedIndex != -1 && cb_all_charts.SelectedIndex != -1 && HasInternetConnection)
            {
                string chartName = cb_all_charts.SelectedItem.ToString();
                // The chart name shown in the combo box is the dictionary key, and its value is
                // the URL handed to Process.Start.
                Process.Start(SelectedAirport.list_cartes_url[chartName]);
            }
        }

        private void but_vfr_Click(object sender, RoutedEventArgs e)
        {
            CheckForInternetConnection();
            HandleConnectionUi();
            if (cb_list_airport_vfr.SelectedIndex != -1 && HasInternetConnection)
            {
                // The boolean result of ManageVac is not used here, while OpenSelectedVfrChart
                // reports a false result to the user.
                HtmlManager.ManageVac(cb_list_airport_vfr.SelectedItem.ToString().Split(' ')[0]);
            }
        }

        private void but_inf_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(Properties.Settings.Default.UrlInf);
        }

        private void but_sup_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(Properties.Settings.Default.UrlSup);
        }

        private void img_enr_MouseEnter(object sender, MouseEventArgs e)
        {
            // Global cursor overrides, which MouseLeave resets to the arrow.
            Mouse.OverrideCursor = Cursors.Hand;
        }

        private void img_enr_MouseLeave(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Arrow;
        }

        private void img_ifr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            LoadDataIfr();
        }

        private void but_link_go_Click(object sender, RoutedEventArgs e)
        {
            if (cb_all_airports.SelectedIndex != -1)
            {
                string icao = cb_all_airports.SelectedItem.ToString();
                HtmlManager.OpenUrlSiaWithIcao(icao);
            }
        }

        private void img_connexion_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            CheckForInternetConnection();
            HandleConnectionUi();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Each worker exists only once a load has started, so both checks test for null before
            // IsBusy. Only running workers are aborted.
            if (BgwLoadDataIfr != null && BgwLoadDataIfr.IsBusy)
            {
                BgwLoadDataIfr.Abort();
                BgwLoadDataIfr.Dispose();
            }
            if (BgwLoadDataEnr != null && BgwLoadDataEnr.IsBusy)
            {
                BgwLoadDataEnr.Abort();
                BgwLoadDataEnr.Dispose();
            }
        }

        private void but_open_all_Click(object sender, RoutedEventArgs e)
        {
            if (cb_all_airports.SelectedIndex != -1)
            {
                string icao = cb_all_airports.SelectedItem.ToString();
                HtmlManager.OpenUrlFullPdfWithIcao(icao);
            }
        }

        private void img_enr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            LoadDataEnr();
        }

        /// <summary>
        /// Pressing Enter in the VFR combo box opens the selected chart without a connection check.
        /// </summary>
        private void cb_list_airport_vfr_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                OpenSelectedVfrChart();
            }
        }

        private void OpenSelectedVfrChart()
        {
            // The short-circuit skips ManageVac when nothing is selected. The warning appears only
            // when ManageVac returns false for the code before the first space.
            if (cb_list_airport_vfr.SelectedIndex != -1 && !HtmlManager.ManageVac(cb_list_airport_vfr.SelectedItem.ToString().Split(' ')[0]))
            {
                MessageBox.Show("La carte demandée semble ne pas être disponible", "Carte indisponible", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        #endregion
    }
}
