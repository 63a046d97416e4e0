using System;
using System.Text.RegularExpressions;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UpdateChecker
{
    /// <summary>
    /// Builds the request URL once in the constructor, so a later change to the template or
    /// software name needs a new instance; only the token can be replaced.
    /// </summary>
    public class UpdateHandler
    {
        private string url;

        private string template;
        private string token;
        private string software;
        private string running_version;

        /// <summary>
        /// Holds the release found by the last CheckNewUpdate call, or null when no newer release
        /// was found.
        /// </summary>
        private Version update_version;

        /**
         * @brief Constructeur de la classe permet de créer une instance de la classe UpdateHandler
         * avec tous les paramètres nécessaires
         * 
         * @param string template permet de définir le lien pour vérifier les mises à jour
         * (le nom du logiciel est inséré à la place de {0})
         * 
         * @param string software permet de définir le logiciel à vérifier
         * 
         * @param string token retourné lors de l'inscription du logiciel
         * 
         * @param string running_version la version actuelle du logiciel
         */
        public UpdateHandler(string template, string software, string token, string running_version)
        {
            this.template = template;
            this.software = software;
            this.token = token;
            this.running_version = running_version;

            this.SetUrl();
        }

        /**
         * @param string html contenant les balises HTML provenant de la réponse de l'API
         * 
         * @return string contenant le texte sans balises HTML
         */
        private string FormatLineBreak(string html)
        {
            // Any run of non-word characters between a closing '>' (or a line end) and the next
            // '<' becomes one line break, then every tag is removed, so "<p>a</p>\n  <p>b</p>"
            // yields "a", NewLine, "b".
            Regex lineBreakRegex = new Regex(@"(>|$)(\W|\n|\r)+<", RegexOptions.Multiline);
            string text = html;

            // Entities are decoded before the replacement, so an encoded "&lt;" also counts as a
            // '<' for the pattern.
            text = WebUtility.HtmlDecode(text);
            text = lineBreakRegex.Replace(text, "$1" + Environment.NewLine + "<");
            text = Regex.Replace(text, "<[^>]*>", string.Empty);

            return text;
        }

        /**
         * @return Boolean nouvelle mise à jour disponible
         */
        public bool CheckNewUpdate()
        {
            WebClient client = new WebClient();

            client.Headers.Set("Authorization", "Bearer " + this.token);

            ServicePointManager.Expect100Continue = true;
            // Sets a process-wide setting; every later connection in the application is limited to
            // TLS 1.2.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            //
            // Lance la requête vers l'API
            //
            string rep;
            JObject data;

            try
            {
                rep = client.DownloadString(this.url);
                data = JObject.Parse(rep);

            } catch (System.Exception e)
            {
                throw e;
            }
            finally
            {
                client.Dispose();
            }

            //
            // La réponse de l'API est convertie en JSON
            //
            data = JObject.Parse(rep); // Parse the JSON

            string str_data_version = data["name"].ToString();

            System.Version current_version = new System.Version(this.running_version); // Construit la version actuelle du logiciel
            System.Version fetch_version = new System.Version(str_data_version); // Construit la nouvelle version depuis la requête

            //
            // Check si la version actuelle est plus petite que la nouvelle version depuis l'API 
            //
            if (current_version.CompareTo(fetch_version) < 0)
            {
                this.update_version = new Version(str_data_version, this.FormatLineBreak(data["changelog"].ToString()), this.FormatLineBreak(data["changelogEn"].ToString()), data["downloadLink"].ToString());

                return true;
            }


            this.update_version = null;
            return false;
        }

        public Version GetLastVersion()
        {
            return this.update_version;
        }

        /**
         * Initialise avec le {template}
         */
        private void SetUrl()
        {
            try
            {
                // The software name is lowercased and replaces {0}; a malformed template such as
                // one holding a stray '{' throws a FormatException, which is rethrown with a
                // French message.
                this.url = String.Format(this.template, this.software.ToLower());
            }
            catch (System.Exception)
            {
                throw new System.Exception("Le format du template n'est pas correct !");
            }
            
        }

        /**
         * @brief Change le TOKEN nécessaire pour la requête API
         */
        public void SetToken(string token)
        {
            this.token = token;
        }
    }
}
