/*
 * Integration tests that run HtmlManager against HTML pages served from the sia folder by a
 * LocalServer on the loopback address. They cover the IFR aerodrome list with its charts, the VFR
 * list, the en-route INF and SUP charts, the lists saved in settings, and a menu with no aerodrome
 * list. xUnit builds a new instance for each test, so each test gets its own server and freshly
 * reset settings. The site URLs are passed to HtmlManager through Settings.Default.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ChartsFinder.Properties;
using ChartsFinder.Utils;
using Xunit;

namespace ChartsFinder.Tests
{
    /// <summary>
    /// HtmlManager contre le site de remplacement stubs/sia, servi sur 127.0.0.1.
    /// </summary>
    public class HtmlManagerTests : IDisposable
    {
        /// <summary>
        /// Request paths map onto files in this folder under the test's base directory.
        /// </summary>
        private static readonly string SiaFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sia");
        private readonly LocalServer Server = new LocalServer(request =>
        {
            // The leading slash is trimmed because Path.Combine would otherwise treat the path as
            // rooted and drop the folder. A missing file gives null, which LocalServer turns into
            // a 404.
            string file = Path.Combine(SiaFolder, request.Url.LocalPath.TrimStart('/'));
            return File.Exists(file) ? File.ReadAllText(file) : null;
        });

        public HtmlManagerTests()
        {
            // Les paramètres utilisateur d'un passage précédent restent dans le dossier personnel sous Mono.
            Settings.Default.Reset();
        }

        /// <summary>
        /// Closing the listener frees the port and ends the server thread after each test.
        /// </summary>
        public void Dispose()
        {
            Server.Dispose();
        }

        /// <summary>
        /// Both URLs contain the server's random port, so each test must write them after the
        /// server has started.
        /// </summary>
        private void PointAtSite()
        {
            Settings.Default.UrlSia = Server.BaseUrl + "FR-menu-fr-FR.html";
            Settings.Default.UrlVfr = Server.BaseUrl + "Atlas-VAC/FR/VACProduitPartieframeset.htm";
        }

        [Fact]
        public void IfrLoadReadsTheMenuWithTheNewUrlAndEachAerodromeCharts()
        {
            // Comme au premier démarrage : HtmlManager est créé avant que MainWindow n'écrive l'URL du cycle.
            var htmlManager = new HtmlManager();
            // Written after construction, so the load must use the URL that is current when it
            // runs rather than one read at construction.
            PointAtSite();

            Assert.True(htmlManager.GetAllAirportsWithCharts());

            var airports = htmlManager.ListAirport.ToDictionary(a => a.icao, a => a.list_cartes_url);
            // Keys are sorted because the test checks which aerodromes are listed, not their
            // order.
            Assert.Equal(new[] { "LFBO", "LFMN", "LFPG" }, airports.Keys.OrderBy(k => k));
            // Each chart label maps to an absolute URL on the server.
            Assert.Equal(new Dictionary<string, string>
            {
                ["ADC LFPG"] = Server.BaseUrl + "pdf/FR-AD-2.LFPG-ADC-fr-FR.pdf",
                ["IAC LFPG ILS RWY 26L"] = Server.BaseUrl + "pdf/FR-AD-2.LFPG-IAC-fr-FR.pdf",
            }, airports["LFPG"]);
            Assert.Equal(new[] { "ADC LFBO" }, airports["LFBO"].Keys);
            // An aerodrome without charts gets one placeholder entry rather than an empty
            // dictionary.
            Assert.Equal(new[] { "PAS DE CARTE DISPONIBLE" }, airports["LFMN"].Keys);
        }

        [Fact]
        public void CacheGivesTheSavedListsBackToANewHtmlManager()
        {
            PointAtSite();
            var htmlManager = new HtmlManager();
            Assert.True(htmlManager.GetAllAirportsWithCharts());
            Assert.True(htmlManager.GetAllAirportsVfrWithCharts());

            // A new instance that loads nothing must rebuild both lists from the saved settings.
            // Comparing the ICAO code with the first chart checks the content without relying on
            // object equality.
            var reloaded = new HtmlManager();

            Assert.Equal(htmlManager.ListAirport.Select(a => a.icao + a.list_cartes_url.First().Value).OrderBy(s => s),
                reloaded.ListAirport.Select(a => a.icao + a.list_cartes_url.First().Value).OrderBy(s => s));
            Assert.Equal(htmlManager.ListAirportVfr.Select(a => a.list_cartes_url.First().Key),
                reloaded.ListAirportVfr.Select(a => a.list_cartes_url.First().Key));

            // Saved text that cannot be parsed must leave the IFR list empty rather than throw.
            Settings.Default.ListAirportsStr = "pas une liste";
            Assert.Empty(new HtmlManager().ListAirport);
        }

        [Fact]
        public void VfrListGivesEachLabelWithItsVacUrl()
        {
            PointAtSite();
            var htmlManager = new HtmlManager();

            Assert.True(htmlManager.GetAllAirportsVfrWithCharts());

            // Single fails the test if LFPG is listed twice or has more than one VAC link.
            var lfpg = htmlManager.ListAirportVfr.Single(a => a.icao == "LFPG").list_cartes_url.Single();
            Assert.Equal("LFPG - PARIS CHARLES DE GAULLE", lfpg.Key);
            Assert.Equal(Server.BaseUrl + "Atlas-VAC/PDF_AIPparSSection/VAC/AD/AD-2.LFPG.pdf", lfpg.Value);
        }

        [Fact]
        public void EnrouteGivesTheFirstTwoChartsAsInfAndSup()
        {
            PointAtSite();
            var htmlManager = new HtmlManager();
            Assert.True(htmlManager.GetAllAirportsWithCharts());

            // The first two en-route charts are expected in the settings as INF and SUP.
            Assert.True(htmlManager.GetInfEtSupCharts());

            Assert.Equal(Server.BaseUrl + "pdf/FR-ENR-6.1-fr-FR.pdf", Settings.Default.UrlInf);
            Assert.Equal(Server.BaseUrl + "pdf/FR-ENR-6.2-fr-FR.pdf", Settings.Default.UrlSup);
            // Les aérodromes IFR déjà chargés restent en mémoire.
            Assert.Equal(3, htmlManager.ListAirport.Count);
        }

        [Fact]
        public void IfrLoadFailsOnAMenuWithoutTheAerodromeList()
        {
            // This menu has no aerodrome list, so loading must return false rather than throw.
            Settings.Default.UrlSia = Server.BaseUrl + "vide/FR-menu-fr-FR.html";

            Assert.False(new HtmlManager().GetAllAirportsWithCharts());
        }
    }
}
