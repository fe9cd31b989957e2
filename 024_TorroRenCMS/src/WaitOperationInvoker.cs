using System;
using Gtk;

namespace TorroRen.CMS
{
    static class WaitOperationInvoker
    {
        /// <summary>
        /// Blocks the caller until operation finishes on a thread-pool thread, while the GTK loop
        /// keeps running so the animation and redraws continue.
        /// </summary>
        public static Exception InvokeOperation(Func<Exception> operation, string operationTitle)
        {
            var waitWindow = new WaitWindow{Message = operationTitle};
            waitWindow.ShowAll();
            AppCMS.MainWin.Sensitive = false;
            // Mono gives delegate workers the domain's empty principal, not the logged-in one, which the
            // permission checks and the journal read: hand it on.
            var principal = System.Threading.Thread.CurrentPrincipal;
            Func<Exception> run = () => { System.Threading.Thread.CurrentPrincipal = principal; return operation(); };
            var ar = run.BeginInvoke(null, null);
            // This loop spins without sleeping while no events are pending, so it keeps a core
            // busy until the operation ends.
            while (!ar.IsCompleted)
            {
                while (Application.EventsPending())
                {
                    Application.RunIteration();
                }
            }
            // Exceptions thrown by operation resurface here, after the window is destroyed and
            // the main window made sensitive again.
            try
            {
                return run.EndInvoke(ar);
            }
            finally
            {
                waitWindow.Destroy();
                AppCMS.MainWin.Sensitive = true;
            }
        }
    }
}
