/*
 * Sends details of an exception to a remote logging endpoint on a background thread, but only when
 * the user setting allows it. LogErrorAsync hands the exception to a BackgroundWorker. log_DoWork
 * then builds a form-encoded POST with the throw site's file name and line, the stack trace, the
 * message, the version and the OS, and records the outcome through NLog. Across calls, the code
 * shares only the static logger and the settings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Net.Http;
using System.Net.Http.Headers;
using ChartsFinder.Properties;
using NLog;
using Logger = NLog.Logger;
using Newtonsoft.Json;

namespace ChartsFinder.Utils
{
    class ZalnoTroLogger
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        const string LOG_URL = "https://logs.example/api/log/";

        public static void LogErrorAsync(Exception exception)
        {
            // When the setting is off, the exception is dropped without any local log entry.
            if (Settings.Default.CanSendException)
            {
                var worker = new BackgroundWorker();
                worker.DoWork += log_DoWork;
                // The exception travels as the worker argument and comes back in log_DoWork as
                // e.Argument; this call returns at once.
                worker.RunWorkerAsync(exception);   
            }
        }

        static void log_DoWork(object sender, DoWorkEventArgs e)
        {
            var httpClient = new HttpClient();
            httpClient.BaseAddress = new Uri(LOG_URL);
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, LOG_URL);
            var exception = e.Argument as Exception;
            StackTrace trace = new StackTrace(exception, true);
            // StackTrace frames run innermost first, so the first frame is where the exception was
            // thrown. With no frames, GetFrame returns null and the next line throws inside the
            // worker.
            var frame = trace.GetFrame(0);
            var lineNumber = frame.GetFileLineNumber();
            var fileName = frame.GetFileName();
            // Keeps only the last backslash-separated part, so "C:\src\Form1.cs" becomes
            // "Form1.cs"; a name without backslashes stays as is, and a missing name stays null.
            var pathFile = fileName != null ? fileName.Split('\\') : new string[0];
            if (pathFile.Length > 1)
            {
                fileName = pathFile[pathFile.Length - 1];
            }
            
            var values = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("uid", Settings.Default.Uid),
                new KeyValuePair<string, string>("lineNumber", lineNumber.ToString()),
                new KeyValuePair<string, string>("fileName", fileName),
                new KeyValuePair<string, string>("softwareSlug", "chartsfinder"),
                new KeyValuePair<string, string>("versionDot", Utils.GetRunningVersion()),
                new KeyValuePair<string, string>("occuredAt", DateTime.Now.ToString("yyyy-MM-dd H:mm:ss")),
                new KeyValuePair<string, string>("stacktrace", exception.StackTrace),
                new KeyValuePair<string, string>("message", exception.Message),
                new KeyValuePair<string, string>("os", Utils.GetOSInfo())
            };
            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", "YOUR_API_TOKEN");
            request.Content = new FormUrlEncodedContent(values);
            // Blocking on Result is confined to the worker thread, so the caller of LogErrorAsync
            // is not held up.
            HttpResponseMessage response = httpClient.SendAsync(request).Result;

            if (response.IsSuccessStatusCode)
            {
                Logger.Info("Un log a été envoyé au serveur.");
                return;
            }
            // On a failed status, the response body is parsed as JSON and its error member is
            // written to the local log.
            dynamic error = JsonConvert.DeserializeObject(response.Content.ReadAsStringAsync().Result);
            Logger.Error(string.Format("Une erreur s'est produite lors de l'envoi des données : {0}", (object)error.error));
        }       
        
    }
}
