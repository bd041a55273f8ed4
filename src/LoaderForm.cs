using GarmeBex.Dialogs;
using System.Threading;
using System.Windows.Forms;

namespace GarmeBex
{
    /// <summary>
    /// Shows a PreLoader dialog on its own thread so the calling thread can keep working while it
    /// stays responsive.
    /// </summary>
    public class LoaderForm
    {
        private PreLoader wait;
        private Thread loadthread;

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
            if (wait != null)
            {
                // The form belongs to the loader thread, so closing must be marshalled with
                // BeginInvoke. If Close runs before that thread has assigned wait, nothing is
                // closed.
                wait.BeginInvoke(new ThreadStart(wait.CloseWaitForm));
                wait = null;
                loadthread = null;
            }
        }

        private void LoadingProcess()
        {
            wait = new PreLoader();
            // ShowDialog runs this thread's message loop and blocks until the form closes, which
            // then ends the thread.
            wait.ShowDialog();
        }
        private void LoadingProcess(object parent)
        {
            Form p = parent as Form;
            wait = new PreLoader(p);
            wait.ShowDialog();
        }
    }
}
