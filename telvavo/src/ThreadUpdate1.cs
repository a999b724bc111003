using System.Threading;

namespace telvavo
{
    public class ThreadUpdate1
    {
        /// <summary>
        /// Auto-reset events release one wait per Set, pairing each Go with exactly one round of
        /// work and one Ready.
        /// </summary>
        public EventWaitHandle Ready = new AutoResetEvent(false);
        public EventWaitHandle Go = new AutoResetEvent(false);

        public static bool Threaded;
        private Thread _thread;
        private volatile bool _b_abort;

        // singleton this
        private static ThreadUpdate1 _this;
        public static ThreadUpdate1 Get { get { return _this; } }

        #region Destruct Stop Code
        public void Abort()
        {
            if (_thread != null)
            {
                // Thread.Abort is not supported on .NET Core: wake the idle worker and let it return.
                _b_abort = true;
                Go.Set();
            }
        }
        #endregion

        #region Initialization Code
        public ThreadUpdate1()
        {
            if (Threaded)
            {
                // The singleton and worker thread exist only when Threaded is set before
                // construction; otherwise Get returns null and Abort does nothing.
                _this = this;
                _thread = new Thread(new ThreadStart(WorkerThread));
                _thread.Start();
            }
        }
        #endregion

        #region WorkerThread Function

        /// <summary>
        /// The main worker thread function
        /// </summary>
        public void WorkerThread()
        {
            Thread.CurrentThread.Name = "*";
            while (true)
            {
                // block until we're told to go
                Go.WaitOne();
                if (_b_abort)
                    return;

                // do some work
                velralix.fgPhys.Get.ThreadableUpdate();
                GMGame.Get.Launchers.ThreadableUpdate();

                // acknowledge that we did our work
                Ready.Set();
            }
        }
        #endregion
    }
}
