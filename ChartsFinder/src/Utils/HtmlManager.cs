/*
 * Builds, saves and opens the application's airport chart links. The IFR list comes from scraping
 * the SIA menu page and each airport's page with HtmlAgilityPack. The VFR list is built offline
 * from a built-in ICAO and name table, with each PDF path appended to the VFR base URL. Two
 * en-route chart URLs are scraped into settings. Both airport lists are stored in Settings as
 * Base64 BinaryFormatter strings. UpdateUrl derives the base URLs from settings, and each fetch
 * calls it first, so edited settings apply on the next fetch.
 */
using ChartsFinder.Objects;
using ChartsFinder.Properties;
using HtmlAgilityPack;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace ChartsFinder.Utils
{
    /// <summary>
    /// One instance holds both airport lists and the derived URLs. Fetches change the public lists
    /// in place, while loads replace them outright. Code that keeps a list reference must re-read
    /// the field after LoadAirportsAll.
    /// </summary>
    internal class HtmlManager
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// IFR airports, each carrying a dictionary from chart name to absolute chart URL. It is
        /// filled from concurrent threads in GetAllAirportsWithCharts, so its order after a fetch
        /// depends on thread timing, not on page order.
        /// </summary>
        public List<Airport> ListAirport = new List<Airport>();
        /// <summary>
        /// VFR airports. Each entry's dictionary holds exactly one pair: the "ICAO - NAME" label
        /// mapped to the computed VAC PDF URL.
        /// </summary>
        public List<Airport> ListAirportVfr = new List<Airport>();

        /// <summary>
        /// Holds the last menu page loaded. GetAllAirportsWithCharts and GetInfEtSupCharts both
        /// overwrite it and read it only within the same call.
        /// </summary>
        private HtmlDocument DocumentListAirport;
        /// <summary>
        /// Scratch document for the current ENR-6 sub-page, overwritten on every loop pass.
        /// </summary>
        private HtmlDocument DocumentEnr;

        /// <summary>
        /// A single HtmlWeb loader is reused for every page, including the per-airport loads issued
        /// from Parallel.ForEach worker threads.
        /// </summary>
        private HtmlWeb Web;

        /// <summary>
        /// Format string with a {0} slot that OpenUrlFullPdfWithIcao fills with the uppercased
        /// ICAO. Every UpdateUrl call recomputes it.
        /// </summary>
        private string TempUrlFullPdf;

        /// <summary>
        /// Raw settings values copied by UpdateUrl. The derived fields below are computed from
        /// these fields, so these must be assigned first.
        /// </summary>
        private string UrlSia;
        private string UrlVfr;

        /// <summary>
        /// Base URLs ending in a slash, to which relative page and PDF paths are appended.
        /// GetUrlWithoutEnd and GetUrlWithoutEndVfr differ in how many trailing segments they drop.
        /// </summary>
        private string UrlWithoutSia;
        private string UrlWithoutVfr;

        /// <summary>
        /// Entries look like "LFOI - ABBEVILLE". GetAllAirportsVfrWithCharts recovers the ICAO as
        /// the text before the first space, so the code part must not contain spaces.
        /// </summary>
        private List<string> ListAirportVfrLabel = new List<string>();

        /// <summary>
        /// Relative path that FormatUrlVfr inserts between UrlWithoutVfr and the ICAO. It ends in
        /// "AD-2." so the ICAO follows the dot directly.
        /// </summary>
        private readonly string VAC_URL_AIRAC = "PDF_AIPparSSection/VAC/AD/AD-2.";

        /// <summary>
        /// Constructeur des utilitaires Html de l'application
        /// </summary>
        public HtmlManager()
        {
            // Created before anything else so every fetch method can rely on it being non-null.
            Web = new HtmlWeb();

            // A null UrlSia or UrlVfr setting makes the Split calls throw here, and the exception
            // leaves the constructor because UpdateUrl catches nothing.
            UpdateUrl();

            // Builds the label table that GetAllAirportsVfrWithCharts iterates. Without it a VFR
            // fetch would produce an empty list.
            GenerateListAirportsVfr();

            // Both saved strings must be present. If either is blank, neither list is loaded and
            // both stay empty until a fetch runs.
            if (!string.IsNullOrWhiteSpace(Settings.Default.ListAirportsStr) && !string.IsNullOrWhiteSpace(Settings.Default.ListAirportVfrStr))
            {
                LoadAirportsAll();
            }
        }

        /// <summary>
        /// Chargement des listes d'aérodromes à partir de la sauvegarde binaire.
        /// </summary>
        public void LoadAirportsAll()
        {
            // Each loader returns an empty list on any decode failure, so a corrupt setting
            // empties only that list instead of throwing.
            ListAirport = LoadAirportsIfr();
            ListAirportVfr = LoadAirportsVfr();
        }

        /// <summary>
        /// Fonction de sauvegarde binaire des listes d'aéroports.
        /// </summary>
        /// <param name="airports">Liste des aéroports.</param>
        private void SaveAirportsIfr(List<Airport> airports)
        {

            try
            {
                // BinaryFormatter needs Airport and its contents to be serializable. Otherwise
                // Serialize throws, and the catch below logs it.
                MemoryStream stream = new MemoryStream();
                BinaryFormatter binFormatter = new BinaryFormatter();
                binFormatter.Serialize(stream, airports);
                // Serialize leaves the position at the end of the stream. Without rewinding, Read
                // would copy no bytes and the saved string would be empty.
                stream.Position = 0;
                byte[] bytes = new byte[stream.Length];
                stream.Read(bytes, 0, bytes.Length);
                // Base64 lets the binary data live in a string setting. LoadAirportsIfr reverses
                // this with FromBase64String.
                Settings.Default.ListAirportsStr = Convert.ToBase64String(bytes);
                // Nothing is persisted until Save. If Serialize throws, this assignment is never
                // reached and the previously saved string stays as it was.
                Settings.Default.Save();
            }
            catch (Exception e)
            {
                // Errors are logged and swallowed, so GetAllAirportsWithCharts still returns true
                // when saving fails.
                Logger.Error(e);

                ZalnoTroLogger.LogErrorAsync(e);
            }
        }

        /// <summary>
        /// Fonction de sauvegarde binaire des listes d'aéroports VFR.
        /// </summary>
        /// <param name="airports">Liste des aéroports.</param>
        private void SaveAirportsVfr(List<Airport> airports)
        {
            // Same round trip as SaveAirportsIfr, but into ListAirportVfrStr. Only serialization,
            // copying and saving run inside the try.
            MemoryStream stream = new MemoryStream();
            BinaryFormatter binFormatter = new BinaryFormatter();

            try
            {
                binFormatter.Serialize(stream, airports);
                stream.Position = 0;
                byte[] bytes = new byte[stream.Length];
                stream.Read(bytes, 0, bytes.Length);
                Settings.Default.ListAirportVfrStr = Convert.ToBase64String(bytes);
                Settings.Default.Save();
            }
            catch (Exception e)
            {
                Logger.Error(e);
                ZalnoTroLogger.LogErrorAsync(e);
            }
        }

        /// <summary>
        /// Récupération des listes d'aéroports IFR en binaire.
        /// </summary>
        /// <returns>La liste des aéroports. </returns>
        private List<Airport> LoadAirportsIfr()
        {
            try
            {
                // Reverses SaveAirportsIfr: Base64 text becomes bytes, then the object graph.
                // Malformed Base64, a null setting, or data holding another type all throw and end
                // in the catch.
                MemoryStream stream = new MemoryStream(Convert.FromBase64String(Settings.Default.ListAirportsStr));
                BinaryFormatter binFormatter = new BinaryFormatter();
                return (List<Airport>)binFormatter.Deserialize(stream);
            }
            catch (Exception e)
            {
                Logger.Error(e);
                ZalnoTroLogger.LogErrorAsync(e);
                // A new empty list is the fallback, so callers never receive null.
                return new List<Airport>();
            }
        }

        /// <summary>
        /// Récupération des listes d'aéroports VFR en binaire.
        /// </summary>
        /// <returns>La liste des aéroports. </returns>
        private List<Airport> LoadAirportsVfr()
        {
            try
            {
                // Mirror of LoadAirportsIfr for the VFR setting, with the same empty-list
                // fallback.
                MemoryStream stream = new MemoryStream(Convert.FromBase64String(Settings.Default.ListAirportVfrStr));
                BinaryFormatter binFormatter = new BinaryFormatter();
                return (List<Airport>)binFormatter.Deserialize(stream);
            }
            catch (Exception e)
            {
                Logger.Error(e);
                ZalnoTroLogger.LogErrorAsync(e);
                return new List<Airport>();
            }
        }

        /// <summary>
        /// Fonction de mise à jour de toutes les url dépendant des settings.
        /// </summary>
        public void UpdateUrl()
        {
            // Order matters: each raw URL field is assigned before the helper that splits it runs,
            // because the helpers read these fields rather than the settings.
            UrlSia = Settings.Default.UrlSia;
            UrlWithoutSia = GetUrlWithoutEnd();
            UrlVfr = Settings.Default.UrlVfr;
            UrlWithoutVfr = GetUrlWithoutEndVfr();
            // Also derived from UrlSia, so it must come after the UrlSia assignment.
            TempUrlFullPdf = GetUrlFullPdf();
        }

        /// <summary>
        /// Récupération de l'url du PDF global.
        /// </summary>
        /// <returns>Url vers le pdf avec la version correspondante.</returns>
        private string GetUrlFullPdf()
        {
            string[] splittedUrl = UrlSia.Split('/');
            string urlWithoutEnd = string.Empty;

            for (int i = 0; i < splittedUrl.Length - 3; i++)
            {
                urlWithoutEnd += splittedUrl[i];

                // Inside the loop i stays below Length - 3, so this condition holds on every pass.
                // Every kept part, including the last one, is followed by a slash.
                if (i != splittedUrl.Length - 2)
                {
                    urlWithoutEnd += "/";
                }
            }

            return urlWithoutEnd + "pdf/FR-AD-2.{0}-fr-FR.pdf";
        }

        /// <summary>
        /// Récupération de l'url sans le PDF.
        /// </summary>
        /// <returns>Version de l'url sans le PDF.</returns>
        private string GetUrlWithoutEnd()
        {
            string[] splittedUrl = UrlSia.Split('/');
            string urlWithoutEnd = string.Empty;
            for (int i = 0; i < splittedUrl.Length - 1; i++)
            {
                urlWithoutEnd += splittedUrl[i];
                if (i != splittedUrl.Length - 1)
                {
                    urlWithoutEnd += "/";
                }
            }

            return urlWithoutEnd;
        }

        /// <summary>
        /// Récupération de l'url sans le PDF.
        /// </summary>
        /// <returns>Version de l'url sans le PDF.</returns>
        private string GetUrlWithoutEndVfr()
        {
            string[] splittedUrl = UrlVfr.Split('/');
            string urlWithoutEnd = string.Empty;
            for (int i = 0; i < splittedUrl.Length - 2; i++)
            {
                urlWithoutEnd += splittedUrl[i];
                if (i != splittedUrl.Length - 2)
                {
                    urlWithoutEnd += "/";
                }
            }

            return urlWithoutEnd;
        }

        /// <summary>
        /// Fonction permettant la récupération de tous les aéroports et de leurs cartes sur le site du SIA.
        /// </summary>
        /// <returns>True or False</returns>
        public bool GetAllAirportsWithCharts()
        {
            // Refreshes the URLs from settings so an edited SIA URL takes effect without
            // recreating the manager. It runs outside the try, so a null URL setting throws to the
            // caller instead of returning false.
            UpdateUrl();
            // UrlWithoutSia already ends in a slash, so the menu page name is appended directly.
            string urlAllAirports = UrlWithoutSia + "FR-menu-fr-FR.html";

            try
            {
                // Sets TLS 1.2 for the whole process, which affects every later HttpWebRequest,
                // including the one in ManageVac.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                DocumentListAirport = Web.Load(urlAllAirports);

                // Cleared before scraping. If anything below throws, the list stays empty or
                // partly filled while the saved setting still holds the previous list.
                ListAirport.Clear();

                // HtmlAgilityPack's SelectNodes returns null when nothing matches, so a changed
                // page layout makes ToArray throw and the method return false. Parallel.ForEach
                // returns only after all iterations end, so the save below sees the complete list.
                Parallel.ForEach(DocumentListAirport.DocumentNode.SelectNodes("/html/body/div[@id='ADdetails']/div[@id='AD-2-IFRdetails']/div[contains(@class,'H3')]/a[@title='Aerodrome']")
                .ToArray(), node =>
                {
                    // Récupération de l'icao du terrain.
                    string icao = node.Attributes["id"].Value.Split('.')[2];

                    // The ICAO above is the third dot-separated part of the link id: "a.b.LFPG"
                    // gives "LFPG". An id with fewer parts throws, and Parallel.ForEach surfaces
                    // that as an AggregateException caught below. This line prints the ICAO
                    // directly followed by the thread id.
                    Console.WriteLine(icao + Thread.CurrentThread.ManagedThreadId);

                    // Récupération de tous les liens vers les cartes du terrain.
                    var dicoTemp = GetAllChartsInUrl(node.Attributes["href"].Value, icao);

                    // Ajout à la liste des aéroports pour le terrain avec les cartes disponibles.
                    lock (ListAirport)
                    {
                        // List<T> does not support concurrent Add, so each worker adds under this
                        // lock. GetAllChartsInUrl catches its own errors, so an airport whose page
                        // failed still gets an entry with a placeholder chart.
                        ListAirport.Add(new Airport(icao, dicoTemp));
                    }
                });

                // SaveAirportsIfr swallows its own failures, so the true below does not guarantee
                // the list was persisted.
                SaveAirportsIfr(ListAirport);

                return true;
            }
            catch (Exception e)
            {
                // Only the URL and the exception are logged. ListAirport keeps whatever state the
                // failed run reached.
                Logger.Error("Urls : " + urlAllAirports);
                Logger.Error(e);
                return false;
            }
        }

        /// <summary>
        /// Fonction permettant la récupération des liens vers les cartes en route inférieure et supérieure.
        /// </summary>
        /// <returns>True or False</returns>
        public bool GetInfEtSupCharts()
        {
            // As in the other fetches, UpdateUrl runs outside the try, so a null URL setting
            // throws to the caller rather than returning false.
            UpdateUrl();
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            string urlAirports = UrlWithoutSia + "FR-menu-fr-FR.html";

            try
            {
                // Récupération de la page.
                DocumentListAirport = Web.Load(urlAirports);

                // Récupération des nodes de cartes en route.
                HtmlNode[] enrNodes = DocumentListAirport.DocumentNode.SelectNodes("/html/body/div[@id='ENRdetails']/div[@id='ENR-6details']/div[contains(@class,'H3')]/a").ToArray();
                // Counts the chart URLs stored so far. Every ENR-6 entry's page is loaded in turn,
                // and the first Figure link on each is taken. On a page without that link,
                // SelectNodes returns null or First finds nothing, and the whole method returns
                // false.
                int index = 0;

                // Pour chaque node dans la liste des nodes.
                foreach (HtmlNode node in enrNodes)
                {
                    // Récupération du chemin de la node.
                    string urlOfNode = node.GetAttributeValue("href", "Erreur");

                    // Load du lien du node.
                    DocumentEnr = Web.Load(UrlWithoutSia + urlOfNode);

                    // Sélection de la node où se trouve l'url vers la carte.
                    HtmlNode chartNode = DocumentEnr.DocumentNode.SelectNodes("/html/body/div[@id='ENR-6']/div/div[contains(@class,'Figure')]/div/a").First();

                    // Only the first two chart links count: the first sets UrlInf, the second UrlSup.
                    if (index == 0)
                    {
                        // The href is relative to the same base as the menu page. A missing href
                        // stores the base URL followed by "error".
                        Settings.Default.UrlInf = UrlWithoutSia + chartNode.GetAttributeValue("href", "error");
                        index++;
                    }
                    else if (index == 1)
                    {
                        Settings.Default.UrlSup = UrlWithoutSia + chartNode.GetAttributeValue("href", "error");
                        index++;
                    }
                }

                // Settings are saved once, at the end. A failure part-way can leave UrlInf changed
                // in memory but not saved.
                Settings.Default.Save();

                return true;
            }
            catch (Exception e)
            {
                Logger.Error("Urls : " + urlAirports);
                Logger.Error(e);
                return false;
            }
        }

        /// <summary>
        /// Fonction permettant la génération de tous les aéroports VFR et des liens vers leurs cartes.
        /// </summary>
        /// <returns>True or False</returns>
        public bool GetAllAirportsVfrWithCharts()
        {
            // Builds from the fixed label table only. No page is fetched, so the stored URLs are
            // not checked here; ManageVac checks one before opening it.
            UpdateUrl();

            // Cleared outside the try. A failure during the loop leaves a partial list that is not
            // saved.
            ListAirportVfr.Clear();

            try
            {
                foreach (string label in ListAirportVfrLabel)
                {
                    var dico = new Dictionary<string, string>();

                    // "LFOI - ABBEVILLE" split on spaces gives "LFOI" at index 0.
                    string icao = label.Split(' ')[0];

                    // The key is the full label and the value is the VAC PDF URL for that ICAO.
                    dico[label] = FormatUrlVfr(icao);

                    ListAirportVfr.Add(new Airport(icao, dico));
                }

                // As with the IFR save, failures are logged inside SaveAirportsVfr and true is
                // still returned.
                SaveAirportsVfr(ListAirportVfr);

                return true;
            }
            catch (Exception e)
            {
                Logger.Error(e);
                ZalnoTroLogger.LogErrorAsync(e);
                return false;
            }
        }

        /// <summary>
        /// Génération de la liste des aéroports.
        /// </summary>
        private void GenerateListAirportsVfr()
        {
            // icaos and labels are paired by index: entry i of one is joined to entry i of the
            // other. An insertion or removal in one array must be matched at the same position in
            // the other.
            string[] icaos = { "LFOI", "LFBA", "LFDA", "LFMA", "LFKJ", "LFAQ", "LFKA", "LFCI", "LFOF", "LFMS", "LFXA", "LFHT", "LFEF", "LFAY", "LFFI", "LFCD", "LFJR", "LFBU", "LFLP", "LFLI", "LFCH", "LFAJ", "LFEG", "LFQD", "LFNJ", "LFHO", "LFJF", "LFEH", "LFDH", "LFLW", "LFQF", "LFLA", "LFGE", "LFMV", "LFNT", "LFRW", "LFCB", "LFAO", "LFFL", "LFSB", "LFEU", "LFFR", "LFMR", "LFKB", "LFGF", "LFOB", "LFFO", "LFNX", "LFGG", "LFEA", "LFHN", "LFHW", "LFKY", "LFIB", "LFAM", "LFBE", "LFPD", "LFNR", "LFQM", "LFSA", "LFPF", "LFMU", "LFBZ", "LFBS", "LFOQ", "LFCS", "LFBD", "LFDY", "LFHS", "LFLD", "LFRB", "LFEI", "LFFN", "LFHR", "LFSL", "LFFB", "LFRK", "LFCC", "LFAC", "LFKC", "LFYG", "LFMD", "LFMK", "LFNH", "LFIG", "LFDQ", "LFMW", "LFCX", "LFCK", "LFJH", "LFIH", "LFLH", "LFQK", "LFOK", "LFLB", "LFLE", "LFJY", "LFGX", "LFQV", "LFOR", "LFMX", "LFFH", "LFTQ", "LFOC", "LFFU", "LFLX", "LFEJ", "LFCA", "LFQH", "LFJA", "LFDW", "LFPX", "LFPH", "LFRC", "LFOU", "LFJC", "LFLC", "LFBG", "LFGA", "LFAD", "LFID", "LFJD", "LFKT", "LFGH", "LFDV", "LFPK", "LFLJ", "LFTF", "LFBY", "LFRG", "LFAB", "LFQZ", "LFGI", "LFSD", "LFEB", "LFRD", "LFGJ", "LFGR", "LFON", "LFAK", "LFDE", "LFFE", "LFSW", "LFSE", "LFSG", "LFQE", "LFOX", "LFFY", "LFAE", "LFAS", "LFMF", "LFLZ", "LFKF", "LFCF", "LFOG", "LFNO", "LFFK", "LFPQ", "LFDX", "LFDG", "LFNA", "LFKG", "LFRF", "LFCQ", "LFEV", "LFLS", "LFLG", "LFCE", "LFES", "LFSH", "LFTH", "LFEY", "LFHA", "LFEK", "LFMI", "LFIX", "LFGK", "LFFJ", "LFCJ", "LFQX", "LFOL", "LFHU", "LFRE", "LFFQ", "LFFG", "LFAL", "LFTN", "LFNQ", "LFTZ", "LFJE", "LFDR", "LFRI", "LFBH", "LFKP", "LFRJ", "LFHL", "LFSU", "LFRO", "LFRL", "LFAF", "LFHX", "LFJV", "LFOV", "LFEL", "LFMQ", "LFOH", "LFOY", "LFMC", "LFRM", "LFNZ", "LFPP", "LFHP", "LFAT", "LFQL", "LFXU", "LFOO", "LFDU", "LFOM", "LFMZ", "LFDI", "LFQQ", "LFQO", "LFBL", "LFPL", "LFGS", "LFGL", "LFRH", "LFDL", "LFQC", "LFJU", "LFKL", "LFLY", "LFHJ", "LFLL", "LFLM", "LFFC", "LFJI", "LFTB", "LFDM", "LFML", "LFQJ", "LFJB", "LFPE", "LFHM", "LFPM", "LFNB", "LFKX", "LFQT", "LFJL", "LFCM", "LFCZ", "LFNC", "LFMG", "LFFW", "LFEM", "LFDB", "LFSM", "LFGM", "LFAR", "LFLQ", "LFDC", "LFLT", "LFBK", "LFNG", "LFMT", "LFHI", "LFPU", "LFRU", "LFAX", "LFHY", "LFGB", "LFBR", "LFEX", "LFSN", "LFEZ", "LFAI", "LFRS", "LFNN", "LFFT", "LFQG", "LFMN", "LFME", "LFTW", "LFBN", "LFCN", "LFGZ", "LFCO", "LFOJ", "LFOZ", "LFEC", "LFLK", "LFDJ", "LFGN", "LFPG", "LFPB", "LFPO", "LFBP", "LFBX", "LFAG", "LFHC", "LFMP", "LFPA", "LFIP", "LFQP", "LFHD", "LFFP", "LFRP", "LFBI", "LFCP", "LFSV", "LFGO", "LFSP", "LFED", "LFPT", "LFEP", "LFKO", "LFTP", "LFNW", "LFEQ", "LFRQ", "LFER", "LFQA", "LFRN", "LFAP", "LFIR", "LFIK", "LFIL", "LFLO", "LFDN", "LFCR", "LFHE", "LFYR", "LFOP", "LFCY", "LFHF", "LFIF", "LFFD", "LFRT", "LFHG", "LFPZ", "LFGY", "LFMH", "LFGP", "LFHQ", "LFKM", "LFIM", "LFCG", "LFIS", "LFIY", "LFKH", "LFKE", "LFBJ", "LFNL", "LFRZ", "LFQN", "LFDP", "LFOW", "LFLR", "LFKR", "LFSS", "LFOS", "LFLN", "LFDF", "LFYS", "LFXB", "LFHZ", "LFMY", "LFNE", "LFDS", "LFQU", "LFGT", "LFGU", "LFEW", "LFOD", "LFQY", "LFSJ", "LFGQ", "LFTM", "LFFZ", "LFNS", "LFJS", "LFKD", "LFDK", "LFST", "LFGC", "LFDT", "LFBT", "LFCT", "LFET", "LFBO", "LFIT", "LFBF", "LFCL", "LFFX", "LFJT", "LFEN", "LFOT", "LFPN", "LFQB", "LFCU", "LFNU", "LFLU", "LFAV", "LFNV", "LFRV", "LFAU", "LFIV", "LFGW", "LFQW", "LFLV", "LFHH", "LFFV", "LFCV", "LFHV", "LFCW", "LFAW", "LFNF", "LFQS", "LFSK", "LFYV" };
            string[] labels = { "ABBEVILLE", "AGEN LA GARENNE", "AIRE SUR L'ADOUR", "AIX LES MILLES", "AJACCIO NAPOLEON BONAPARTE", "ALBERT BRAY", "ALBERTVILLE Général Pierre Delachenal", "ALBI LE SEQUESTRE", "ALENCON VALFRAMBERT", "ALES CEVENNES", "AMBERIEU", "AMBERT LE POYET", "AMBOISE DIERRE", "AMIENS-GLISY", "ANCENIS", "ANDERNOS LES BAINS", "ANGERS MARCE", "ANGOULEME BRIE CHAMPNIERS", "ANNECY MEYTHET", "ANNEMASSE", "ARCACHON LA TESTE DE BUCH", "ARGENTAN", "ARGENTON SUR CREUSE", "ARRAS ROCLINCOURT", "ASPRES SUR BUECH", "AUBENAS ARDECHE MERIDIONALE", "AUBENASSON", "AUBIGNY SUR NERE", "AUCH GERS", "AURILLAC", "AUTUN BELLEVUE", "AUXERRE BRANCHES", "AVALLON", "AVIGNON CAUMONT", "AVIGNON PUJAUT", "AVRANCHES LE VAL SAINT PERE", "BAGNERES DE LUCHON", "BAGNOLES DE L'ORNE COUTERNE", "BAILLEAU ARMENONVILLE", "BALE-MULHOUSE", "BAR LE DUC LES HAUTS DE CHEE", "BAR SUR SEINE", "BARCELONNETTE SAINT PONS", "BASTIA PORETTA", "BEAUNE CHALLANGES", "BEAUVAIS TILLE", "BEAUVOIR FROMENTINE", "BEDARIEUX LA TOUR SUR ORB", "BELFORT CHAUX", "BELLE ILE", "BELLEGARDE VOUVRAY", "BELLEVILLE VILLIE MORGON", "BELLEY-PEYRIEU", "BELVES SAINT PARDOUX", "BERCK SUR MER", "BERGERAC DORDOGNE PERIGORD", "BERNAY SAINT MARTIN", "BERRE LA FARE", "BESANCON LA VEZE", "BESANCON THISE", "BEYNES THIVERVAL", "BEZIERS VIAS", "BIARRITZ PAYS BASQUE", "BISCARROSSE PARENTIS", "BLOIS LE BREUIL", "BORDEAUX LEOGNAN SAUCATS", "BORDEAUX MERIGNAC", "BORDEAUX YVRAC", "BOURG CEYZERIAT", "BOURGES", "BREST BRETAGNE", "BRIARE CHATILLON", "BRIENNE LE CHATEAU", "BRIOUDE BEAUMONT", "BRIVE SOUILLAC", "BUNO BONNEVAUX", "CAEN CARPIQUET", "CAHORS LALBENQUE", "CALAIS MARCK", "CALVI SAINTE CATHERINE", "CAMBRAI NIERGNIES", "CANNES MANDELIEU", "CARCASSONNE SALVAZA", "CARPENTRAS", "CASSAGNES BEGONHES", "CASTELNAU MAGNOAC", "CASTELNAUDARY VILLENEUVE", "CASTELSARRASIN MOISSAC", "CASTRES MAZAMET", "CAZERES PALAMINY", "CHALAIS", "CHALON CHAMPFORGEUIL", "CHALONS ECURY SUR COOLE", "CHALONS VATRY", "CHAMBERY AIX LES BAINS", "CHAMBERY CHALLES LES EAUX", "CHAMBLEY", "CHAMPAGNOLE CROTENAY", "CHARLEVILLE MEZIERES", "CHARTRES METROPOLE", "CHATEAU ARNOUX SAINT AUBAN", "CHATEAU THIERRY BELLEAU", "CHATEAUBRIANT POUANCE", "CHATEAUDUN", "CHATEAUNEUF SUR CHER", "CHATEAUROUX DEOLS", "CHATEAUROUX VILLERS", "CHATELLERAULT TARGE", "CHATILLON SUR SEINE", "CHAUMONT SEMOUTIERS", "CHAUVIGNY", "CHAVENAY VILLEPREUX", "CHELLES LE PIN", "CHERBOURG MAUPERTUS", "CHOLET LE PONTREAU", "CLAMECY", "CLERMONT FERRAND AUVERGNE", "COGNAC CHATEAUBERNARD", "COLMAR HOUSSEN", "COMPIEGNE MARGNY", "CONDOM VALENCE SUR BAISE", "CORLIER", "CORTE", "COSNE SUR LOIRE", "COUHE VERAC", "COULOMMIERS VOISINS", "COURCHEVEL", "CUERS PIERREFEU", "DAX SEYRESSE", "DEAUVILLE NORMANDIE", "DIEPPE SAINT AUBIN", "DIEUZE GUEBLANGE", "DIJON DAROIS", "DIJON LONGVIC", "DINAN TRELIVAN", "DINARD PLEURTUIT SAINT MALO", "DOLE TAVAUX", "DONCOURT LES CONFLANS", "DREUX VERNOUILLET", "DUNKERQUE LES MOERES", "EGLETONS", "ENGHIEN MOISSELLES", "EPERNAY PLIVOT", "EPINAL DOGNEVILLE", "EPINAL MIRECOURT", "ETAIN ROUVRES", "ETAMPES MONDESIR", "ETREPAGNY", "EU MERS LE TREPORT", "FALAISE MONTS D'ERAINES", "FAYENCE", "FEURS CHAMBEON", "FIGARI SUD CORSE", "FIGEAC LIVERNON", "FLERS SAINT PAUL", "FLORAC SAINTE ENIMIE", "FONTENAY LE COMTE", "FONTENAY TRESIGNY", "FUMEL MONTAYRAL", "GAILLAC LISLE SUR TARN", "GAP TALLARD", "GHISONACCIA ALZITONE", "GRANVILLE MONT SAINT MICHEL", "GRAULHET MONTDRAGON", "GRAY SAINT ADRIEN", "GRENOBLE ALPES ISERE", "GRENOBLE LE VERSOUD", "GUERET SAINT LAURENT", "GUISCRIFF SCAER", "HAGUENAU", "HYERES LE PALYVESTRE", "ILE D'YEU", "ISSOIRE LE BROC", "ISSOUDUN LE FAY", "ISTRES LE TUBE", "ITXASSOU", "JOIGNY", "JOINVILLE MUSSEY", "JONZAC NEULLES", "JUVANCOURT", "L'AIGLE SAINT MICHEL", "L'ALPE D'HUEZ", "LA BAULE ESCOUBLAC", "LA FERTE ALAIS", "LA FERTE GAUCHER", "LA FLECHE THOREE LES PINS", "LA GRAND'COMBE", "LA LLAGONNE LA QUILLANE", "LA MOLE", "LA MOTTE CHALANCON", "LA REOLE FLOUDES", "LA ROCHE SUR YON LES AJONCS", "LA ROCHELLE ILE DE RE", "LA TOUR DU PIN CESSIEU", "LANDIVISIAU", "LANGOGNE LESPERON", "LANGRES ROLAMPONT", "LANNION", "LANVEOC POULMIC", "LAON CHAMBRY", "LAPALISSE PERIGNY", "LASCLAVERIES", "LAVAL ENTRAMMES", "LE BLANC", "LE CASTELLET", "LE HAVRE OCTEVILLE", "LE HAVRE SAINT ROMAIN", "LE LUC LE CANNET", "LE MANS ARNAGE", "LE MAZET DE ROMANIN", "LE PLESSIS BELLEVILLE", "LE PUY LOUDES", "LE TOUQUET COTE D'OPALE", "LENS BENIFONTAINE", "LES MUREAUX", "LES SABLES D'OLONNE TALMONT", "LESPARRE SAINT LAURENT MEDOC", "LESSAY", "LEZIGNAN CORBIERES", "LIBOURNE ARTIGUES DE LUSSAC", "LILLE LESQUIN", "LILLE MARCQ EN BAROEUL", "LIMOGES BELLEGARDE", "LOGNES EMERAINVILLE", "LONGUYON VILLETTE", "LONS LE SAUNIER COURLAOUX", "LORIENT LANN BIHOUE", "LOUDUN", "LUNEVILLE CROISMARE", "LURCY LEVIS", "LYON BRINDAS", "LYON BRON", "LYON CORBAS", "LYON SAINT EXUPERY", "MACON CHARNAY", "MANTES CHERENCE", "MARENNES", "MARIGNANE BERRE", "MARMANDE VIRAZEIL", "MARSEILLE PROVENCE", "MAUBEUGE ELESMES", "MAULEON", "MEAUX ESBLY", "MEGEVE", "MELUN VILLAROCHE", "MENDE BRENOUX", "MERIBEL ROBERT MERLOZ", "MERVILLE CALONNE", "METZ NANCY LORRAINE", "MILLAU LARZAC", "MIMIZAN", "MONT DAUPHIN SAINT CREPIN", "MONTAGNE NOIRE", "MONTAIGU SAINT GEORGES", "MONTARGIS VIMORY", "MONTAUBAN", "MONTBELIARD COURCELLES", "MONTCEAU LES MINES POUILLOUX", "MONTDIDIER", "MONTELIMAR ANCONE", "MONTENDRE MARCILLAC", "MONTLUCON DOMERAT", "MONTLUCON GUERET", "MONTPELLIER CANDILLARGUES", "MONTPELLIER MEDITERRANEE", "MORESTEL", "MORET EPISY", "MORLAIX PLOUJEAN", "MORTAGNE AU PERCHE", "MOULINS MONTBEUGNY", "MULHOUSE HABSHEIM", "MURET LHERM", "NANCY AZELOT", "NANCY ESSEY", "NANCY MALZEVILLE", "NANGIS LES LOGES", "NANTES ATLANTIQUE", "NARBONNE", "NEUFCHATEAU", "NEVERS FOURCHAMBAULT", "NICE COTE D'AZUR", "NIMES COURBESSAC", "NIMES GARONS", "NIORT MARAIS POITEVIN", "NOGARO", "NUITS SAINT GEORGES", "OLORON HERRERE", "ORLEANS BRICY", "ORLEANS SAINT DENIS DE L'HOTEL", "OUESSANT", "OYONNAX ARBENT", "PAMIERS LES PUJOLS", "PARAY LE MONIAL", "PARIS CHARLES DE GAULLE", "PARIS LE BOURGET", "PARIS ORLY", "PAU PYRENEES", "PERIGUEUX BASSILLAC", "PERONNE SAINT QUENTIN", "PEROUGES MEXIMIEUX", "PERPIGNAN RIVESALTES", "PERSAN BEAUMONT", "PEYRESOURDE BALESTAS", "PHALSBOURG BOURSCHEID", "PIERRELATTE", "PITHIVIERS", "PLOERMEL LOYAT", "POITIERS BIARD", "PONS AVY", "PONT SAINT VINCENT", "PONT SUR YONNE", "PONTARLIER", "PONTIVY", "PONTOISE CORMEILLES EN VEXIN", "POUILLY MACONGE", "PROPRIANO", "PUIMOISSON", "PUIVERT", "QUIBERON", "QUIMPER PLUGUFFAN", "REDON BAINS SUR OUST", "REIMS PRUNAY", "RENNES SAINT JACQUES", "RETHEL PERTHES", "REVEL MONTGEY", "RIBERAC TOURETTE", "RION DES LANDES", "ROANNE", "ROCHEFORT CHARENTE-MARITIME", "RODEZ AVEYRON", "ROMANS SAINT PAUL", "ROMORANTIN PRUNIERS", "ROUEN VALLEE DE SEINE", "ROYAN MEDIS", "RUOMS", "SAINT AFFRIQUE BELMONT", "SAINT ANDRE DE L'EURE", "SAINT BRIEUC ARMOR", "SAINT CHAMOND L'HORME", "SAINT CYR L'ECOLE", "SAINT DIE REMOMEIX", "SAINT ETIENNE LOIRE", "SAINT FLORENTIN CHEU", "SAINT FLOUR COLTINES", "SAINT GALMIER", "SAINT GAUDENS MONTREJEAU", "SAINT GIRONS ANTICHAN", "SAINT INGLEVERT LES DEUX CAPS", "SAINT JEAN D'ANGELY SAINT DENIS DU PIN", "SAINT JEAN D'AVELANNE", "SAINT JEAN EN ROYANS", "SAINT JUNIEN", "SAINT MARTIN DE LONDRES", "SAINT NAZAIRE MONTOIR", "SAINT OMER WIZERNES", "SAINT PIERRE D'OLERON", "SAINT QUENTIN ROUPY", "SAINT RAMBERT D'ALBON", "SAINT REMY DE MAURIENNE", "SAINT SULPICE DES LANDES", "SAINT VALERY VITTEFLEUR", "SAINT YAN", "SAINTE FOY LA GRANDE", "SAINTE LEOCADIE", "SAINTES THENAC", "SALLANCHES MONT BLANC", "SALON DE PROVENCE", "SALON EYGUIERES", "SARLAT DOMME", "SARRE UNION", "SARREBOURG BUHL", "SARREGUEMINES NEUNKIRCH", "SAULIEU LIERNAIS", "SAUMUR SAINT FLORENT", "SAVERNE STEINBOURG", "SEDAN DOUZY", "SEMUR EN AUXOIS", "SERRES LA BATIE MONTSALEON", "SEZANNE SAINT REMY", "SISTERON VAUMEILH", "SOISSONS COURMELLES", "SOLLIERES SARDIERES", "SOULAC SUR MER", "STRASBOURG ENTZHEIM", "STRASBOURG NEUHOF", "TARBES LALOUBERE", "TARBES LOURDES PYRENEES", "THOUARS", "TIL CHATEL", "TOULOUSE BLAGNAC", "TOULOUSE BOURG SAINT BERNARD", "TOULOUSE FRANCAZAL", "TOULOUSE LASBORDES", "TOURNUS CUISERY", "TOURS LE LOUROUX", "TOURS SORIGNY", "TOURS VAL DE LOIRE", "TOUSSUS LE NOBLE", "TROYES BARBEREY", "USSEL THALAMY", "UZES", "VALENCE CHABEUIL", "VALENCIENNES DENAIN", "VALREAS VISAN", "VANNES MEUCON", "VAUVILLE", "VENDAYS MONTALIVET", "VERDUN SOMMEDIEUE", "VESOUL FROTEY", "VICHY CHARMEIL", "VIENNE REVENTIN", "VIERZON MEREAU", "VILLEFRANCHE DE ROUERGUE", "VILLEFRANCHE TARARE", "VILLENEUVE SUR LOT", "VILLERUPT", "VINON", "VITRY EN ARTOIS", "VITRY LE FRANCOIS VAUCLERC", "YVETOT BAONS LE COMTE" };
            // Cleared first so a repeated call rebuilds the table instead of appending duplicates.
            ListAirportVfrLabel.Clear();

            // Iterates over icaos, so labels must have at least as many entries. Otherwise
            // labels[i] throws IndexOutOfRangeException out of the constructor.
            for (int i = 0; i < icaos.Length; i++)
            {
                // Produces "ICAO - NAME", the shape that GetAllAirportsVfrWithCharts splits on.
                ListAirportVfrLabel.Add(icaos[i] + " - " + labels[i]);
            }
        }

        /// <summary>
        /// Fonction permettant d'avoir la liste de toutes les cartes dans une url en particulier.
        /// </summary>
        /// <param name="url">Url avec les cartes.</param>
        /// <param name="icao">Nom du terrain lié à l'url.</param>
        /// <returns>Une dictionnaire contenant comme clé le nom de la carte, comme valeur le lien vers la carte associée à la clé.</returns>
        private Dictionary<string, string> GetAllChartsInUrl(string url, string icao)
        {
            // Maps chart name to absolute URL. Keys are each link's inner HTML, and the indexer
            // overwrites, so two charts with the same text collapse into one entry and the later
            // link wins.
            var dicoTemp = new Dictionary<string, string>();

            try
            {
                // Formatage de l'url.
                string urlFinal = UrlWithoutSia + url;
                // url is the relative href from the menu page, so it is resolved against
                // UrlWithoutSia. This method runs on Parallel.ForEach worker threads.
                HtmlDocument DocumentCharts = Web.Load(urlFinal);

                // The XPath below targets the AD-2.24 section, whose ids embed the ICAO, and takes
                // the first anchor in each descendant div whose class contains "Figure". If the
                // section is absent, SelectNodes returns null and ToArray throws into the catch.
                Logger.Info("GetAllChartsInUrl " + urlFinal);

                // Extraction de la liste des charts contenants tous les liens vers les cartes de vol.
                foreach (HtmlNode item in DocumentCharts.DocumentNode.SelectNodes("/html/body/div[@id='AD-2']/div[@id='AD-2." + icao + "']/div[@id='AD-2.24.eAIP." + icao + "']/div").ToArray())
                {
                    // Récupération des divs représentant les éléments de la liste.
                    foreach (HtmlNode div in item.Descendants("div").Where(d => d.GetAttributeValue("class", "").Contains("Figure")).ToArray())
                    {
                        // Enregistrement des nodes contenants l'url vers la bonne carte.
                        HtmlNode chartLink = div.Descendants("a").First();

                        // Récupération des liens.
                        dicoTemp[chartLink.InnerHtml] = UrlWithoutSia + chartLink.Attributes["href"].Value;
                    }
                }
            }
            catch (Exception)
            {
                // Any failure adds this placeholder entry: the load, a missing section, a Figure
                // div without an anchor, or a missing href. Pairs collected before the failure
                // stay in the dictionary alongside it.
                dicoTemp.Add("PAS DE CARTE DISPONIBLE", "https://charts.example/");
                Logger.Warn("Pas de carte dispo pour " + icao);
            }

            // Never null. It is non-empty whenever the catch ran, but a page whose section exists
            // without Figure divs returns an empty dictionary.
            return dicoTemp;
        }

        /// <summary>
        /// Formatage d'un URL vfr.
        /// </summary>
        /// <param name="icao">ICAO du terrain.</param>
        /// <returns> URL VFR.</returns>
        private string FormatUrlVfr(string icao)
        {
            return UrlWithoutVfr + VAC_URL_AIRAC + icao + ".pdf";
        }

        /// <summary>
        /// Fonction permettant la récupération de la carte associée à l'aéroport.
        /// </summary>
        /// <param name="icao">Icao de l'aéroport désiré.</param>
        public bool ManageVac(string icao)
        {
            // Same URL the VFR list stores, rebuilt from the current UrlWithoutVfr, which changes
            // only when UpdateUrl runs.
            string url = FormatUrlVfr(icao);

            try
            {
                // Formatage de la requête
                var request = (HttpWebRequest)WebRequest.Create(url);
                // The GET is sent only to check that the PDF is reachable. HttpWebRequest throws
                // WebException for error statuses such as 404, which skips the launch and shows
                // the warning instead.
                request.Method = "GET";

                // Récupération de la réponse, fermée aussitôt pour libérer la connexion.
                request.GetResponse().Close();

                // Ouverture de l'URL.
                Process.Start(url);

                // Process.Start passes the URL to the system's default handler. True means the URL
                // answered and the launch did not throw.
                return true;
            }
            catch (Exception e)
            {
                Logger.Error(e);

                // The message points to the VFR setting because the URL is built only from it, the
                // fixed path and the ICAO.
                MessageBox.Show("Une erreur c'est produite lors de l'ouverture de la carte.\n" +
                    "Veuillez vérifier que le lien VFR dans les paramètres correspondent aux liens vers la page des cartes VFR.",
                    "Erreur Carte", MessageBoxButton.OK, MessageBoxImage.Warning);

                return false;
            }
        }

        /// <summary>
        /// Ouverture de la page Web d'un aéroport en particulier dans un navigateur Web.
        /// </summary>
        /// <param name="icao">ICAO de l'aéroport.</param>
        public void OpenUrlSiaWithIcao(string icao)
        {
            // Ouverture de l'url.
            Process.Start(UrlWithoutSia + "FR-AD-2." + icao + "-fr-FR.html");
        }

        /// <summary>
        /// Ouverture du PDF complet d'un aéroport en particulier dans un navigateur Web.
        /// </summary>
        /// <param name="icao">ICAO de l'aéroport.</param>
        public void OpenUrlFullPdfWithIcao(string icao)
        {
            // Ouverture de l'url.
            Process.Start(string.Format(TempUrlFullPdf, icao.ToUpper()));
        }
    }
}
