/*
 * Shows a PreLoader wait dialog on its own thread and closes it later from the calling thread.
 * Show starts that thread, which builds the form and runs it modally. The form's Load event sets
 * an event that Close waits on before it marshals CloseWaitForm onto the form's thread. Close only
 * acts after a Show, and it clears state so the instance can be shown again.
 */
using GarmeBex.Dialogs;
using System.Threading;
using System.Windows.Forms;

namespace GarmeBex
{
    public class LoaderForm
    {
        private PreLoader wait;
        private Thread loadthread;
        /// <summary>
        /// Starts unsignalled. Close resets it so that a later Show waits for its own form's Load.
        /// </summary>
        private readonly ManualResetEvent loaded = new ManualResetEvent(false);

        public void Show()
        {
            loadthread = new Thread(new ThreadStart(LoadingProcess));
            loadthread.Start();
        }

        public void Show(Form parent)
        {
            loadthread = new Thread(new ParameterizedThreadStart(LoadingProcess));
            loadthread.Start(parent);
        }

        public void Close()
        {
            if (loadthread != null)
            {
                // The form belongs to the loader thread, so closing waits until that thread has
                // loaded it, with its window handle, and is then marshalled with BeginInvoke.
                loaded.WaitOne();
                loaded.Reset();
                wait.BeginInvoke(new ThreadStart(wait.CloseWaitForm));
                wait = null;
                loadthread = null;
            }
        }

        private void LoadingProcess()
        {
            wait = new PreLoader();
            wait.Load += (sender, e) => loaded.Set();
            // ShowDialog runs a message loop on this thread until the form closes, which keeps the
            // thread alive for BeginInvoke.
            wait.ShowDialog();
        }
        private void LoadingProcess(object parent)
        {
            // An argument that is not a Form becomes a null parent.
            wait = new PreLoader(parent as Form);
            wait.Load += (sender, e) => loaded.Set();
            wait.ShowDialog();
        }
    }
}
