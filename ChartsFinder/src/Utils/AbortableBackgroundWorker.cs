using System.ComponentModel;
using System.Threading;

namespace ChartsFinder.Utils
{
    /// <summary>
    /// BackgroundWorker dont le chargement peut être interrompu : Abort arrête le thread qui exécute DoWork,
    /// et RunWorkerCompleted arrive quand même, comme annulé.
    /// </summary>
    class AbortableBackgroundWorker : BackgroundWorker
    {
        private Thread WorkerThread;

        protected override void OnDoWork(DoWorkEventArgs e)
        {
            WorkerThread = Thread.CurrentThread;
            try
            {
                base.OnDoWork(e);
            }
            catch (ThreadAbortException)
            {
                // Le thread du pool est rendu utilisable et le travail est signalé comme annulé.
                e.Cancel = true;
                Thread.ResetAbort();
            }
            finally
            {
                WorkerThread = null;
            }
        }

        /// <summary>
        /// Arrêt du thread du DoWork en cours ; sans effet si aucun DoWork ne tourne.
        /// </summary>
        public void Abort()
        {
            Thread thread = Interlocked.Exchange(ref WorkerThread, null);
            if (thread != null)
            {
                thread.Abort();
            }
        }
    }
}
