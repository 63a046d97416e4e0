/*
 * Serves a callback's answers over HTTP on 127.0.0.1. The constructor finds a free port, starts an
 * HttpListener on it and launches a background thread that answers requests one at a time until
 * Dispose closes the listener.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace ChartsFinder.Tests
{
    /// <summary>
    /// Petit serveur HTTP sur 127.0.0.1, sur un port libre : answer donne le corps de la réponse, ou null pour un 404.
    /// </summary>
    sealed class LocalServer : IDisposable
    {
        private readonly HttpListener Listener = new HttpListener();
        public readonly string BaseUrl;

        public LocalServer(Func<HttpListenerRequest, string> answer)
        {
            // Binding port 0 lets the OS choose a free port; the probe is stopped so HttpListener
            // can take that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            BaseUrl = "http://127.0.0.1:" + port + "/";
            Listener.Prefixes.Add(BaseUrl);
            Listener.Start();
            new Thread(() =>
            {
                // Closing the listener makes GetContext throw, and the catch ends the thread.
                // IsBackground keeps the thread from holding the test process open.
                while (Listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = Listener.GetContext(); } catch (Exception) { return; }
                    string body = answer(context.Request);
                    // The status code is set before the first write, because the headers are sent
                    // with the body.
                    context.Response.StatusCode = body == null ? 404 : 200;
                    byte[] bytes = Encoding.UTF8.GetBytes(body ?? "");
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }
            }) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            Listener.Close();
        }
    }
}
