/*
 * Pairs an airport identifier string with a string-to-string dictionary, both settable, in a
 * serializable class.
 */
using System;
using System.Collections.Generic;

namespace ChartsFinder.Objects
{
    [Serializable]
    class Airport
    {
        public string icao { get; set; }
        public Dictionary<string, string> list_cartes_url { get; set; }

        /// <summary>
        /// The dictionary reference is kept, not copied.
        /// </summary>
        public Airport(string icao, Dictionary<string, string> list_cartes_url)
        {
            this.icao = icao;
            this.list_cartes_url = list_cartes_url;
        }
    }
}
