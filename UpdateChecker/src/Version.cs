using System;

namespace UpdateChecker
{
    /// <summary>
    /// Shares its name with System.Version; inside this namespace the bare name means this class.
    /// </summary>
    public class Version
    {
        public string tag { get; set; } // Nom de la version (exemple 1.0.0)

        public string change_log { get; set; } // Changelog en fr
        public string change_log_en { get; set; } // Changelog en en

        /// <summary>
        /// Taken as given from the "downloadLink" field of the response.
        /// </summary>
        public string url_download { get; set; } // Lien de la mise à jour

        public Version(string tag, string change_log, string change_log_en, string url_download)
        {
            this.tag = tag;
            this.change_log = change_log;
            this.change_log_en = change_log_en;

            this.url_download = url_download;
        }
    }
}
