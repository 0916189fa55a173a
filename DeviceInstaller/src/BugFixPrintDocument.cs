namespace DeviceInstaller
{
    using System.Drawing.Printing;
    using System.Threading;

    /// <summary>
    /// Before the first page-settings query, the print thread drops to lowest priority and yields
    /// once. On later queries, and at the end of the job, its saved priority is put back.
    /// </summary>
    public class BugFixPrintDocument : PrintDocument
    {
        protected override void OnBeginPrint(PrintEventArgs e)
        {
            // Re-armed at the start of each print job so each job gets one yield.
            m_wait = true;
            base.OnBeginPrint(e);
        }

        protected override void OnQueryPageSettings(QueryPageSettingsEventArgs e)
        {
            if (m_wait)
            {
                m_priority = Thread.CurrentThread.Priority;
                Thread.CurrentThread.Priority = ThreadPriority.Lowest;
                Thread.Sleep(0);
                m_wait = false;
                m_reset = true;
            }
            else if (m_reset)
            {
                // m_reset stays set until the job ends, so the saved priority is written back on
                // every later query. This is harmless because it is the same value.
                Thread.CurrentThread.Priority = m_priority;
            }
            base.OnQueryPageSettings(e);
        }

        protected override void OnEndPrint(PrintEventArgs e)
        {
            // A job of one page has no later query, so its saved priority is put back here.
            if (m_reset)
            {
                Thread.CurrentThread.Priority = m_priority;
                m_reset = false;
            }
            base.OnEndPrint(e);
        }

        private bool m_reset;
        private bool m_wait = true;
        private ThreadPriority m_priority;
    }
}
