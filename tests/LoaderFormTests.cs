/*
 * Drives LoaderForm from the test thread and reads its private "wait" and "loadthread" fields by
 * reflection. This shows that the dialog is created on a thread of its own and that Close ends
 * that thread. The tests poll for the dialog, because it appears asynchronously.
 */
using GarmeBex.Dialogs;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace GarmeBex.Tests
{
    public class LoaderFormTests
    {
        private static PreLoader WaitForDialog(LoaderForm loader)
        {
            var field = typeof(LoaderForm).GetField("wait", BindingFlags.NonPublic | BindingFlags.Instance);
            // 100 tries of 100 ms wait about ten seconds before giving up with null.
            for (int i = 0; i < 100; i++)
            {
                var wait = field.GetValue(loader) as PreLoader;
                // Checking both IsHandleCreated and Visible stops a half-built dialog from being
                // returned.
                if (wait != null && wait.IsHandleCreated && wait.Visible) return wait;
                Thread.Sleep(100);
            }
            return null;
        }

        private static void CloseAndWaitForThread(LoaderForm loader)
        {
            var thread = (Thread)typeof(LoaderForm).GetField("loadthread", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(loader);
            loader.Close();
            // Join returns false if the loader thread is still running after ten seconds.
            Assert.True(thread.Join(10000));
        }

        [Fact]
        public void ShowOpensTheDialogOnItsOwnThreadAndCloseEndsIt()
        {
            var loader = new LoaderForm();
            loader.Show();
            var wait = WaitForDialog(loader);
            Assert.NotNull(wait);
            CloseAndWaitForThread(loader);
            // After Close, the dialog may have been disposed or only hidden.
            Assert.True(wait.IsDisposed || !wait.Visible);
            // Closed right after Show, before the loader thread has made the dialog.
            loader.Show();
            CloseAndWaitForThread(loader);
        }

        [Fact]
        public void ShowWithParentCentresTheDialogOnIt()
        {
            using (var parent = new Form { StartPosition = FormStartPosition.Manual, Left = 100, Top = 80, Width = 600, Height = 400 })
            {
                var loader = new LoaderForm();
                loader.Show(parent);
                var wait = WaitForDialog(loader);
                Assert.NotNull(wait);
                // Compares centres within one pixel, because integer halving of the sizes can
                // shift the dialog by one. With Left 100 and Width 600, the parent's centre is
                // 400.
                Assert.Equal(parent.Left + parent.Width / 2, wait.Left + wait.Width / 2, 1.0);
                Assert.Equal(parent.Top + parent.Height / 2, wait.Top + wait.Height / 2, 1.0);
                CloseAndWaitForThread(loader);
            }
        }
    }
}
