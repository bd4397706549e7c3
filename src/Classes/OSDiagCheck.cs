/*
 * Monitors life signs received over UDP on two threads: the receive thread reads data from the
 * socket redundancy handler, splits it into null-separated names and queues them, and the evaluate
 * thread restarts each dequeued name's timeout stopwatch. The evaluate thread also loads the
 * watched entries from the INI file, writes changed states into the status list, and starts a
 * shutdown countdown when an entry keyed with the local OS number fails. At the end of the
 * countdown it runs the restart batch file and restarts all checks. The concurrent queue is the
 * only handoff between the threads.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using NLog;
using System.Diagnostics;

namespace OSDiag.Classes
{
    public static class OSDiagCheck
    {
        #region private members
        private static Logger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Used by both threads: the receive thread connects and reads through it, and
        /// HandleShutdownProcess sets ShutDown while the restart batch runs.
        /// </summary>
        private static UdpSocketRedundancyHandler sockHandler = new UdpSocketRedundancyHandler();
        /// <summary>
        /// Occurs when the class is initialized.
        /// </summary>
        public static event EventHandler Initialized;
        /// <summary>
        /// Status of Watchdog List changed
        /// </summary>
        public static event EventHandler StatusChanged;
        #endregion

        #region internal Method(s)
        /// <summary>
        /// Called from the OSDiagStatus.Status setter on each change, so it fires on the thread
        /// that changed the status.
        /// </summary>
        internal static void RaiseStatusChanged()
        {
            if (StatusChanged != null)
                StatusChanged(null, EventArgs.Empty);
        }
        #endregion

        #region internal "accessor" method
        /// <summary>
        /// Returns the live dictionary, not a copy, keyed by the first field of each numbered INI
        /// entry.
        /// </summary>
        public static Dictionary<string, OSDiagStatus> WatchdogStatusList
        {
            get { return s_dWatchdogStatusList; }
        }
        #endregion
        #region public Methods
        /// <summary>
        /// Call once: starting either thread a second time throws ThreadStateException.
        /// </summary>
        public static void StartWatchdogCheck()
        {
            logger.Info("StartWatchdogCheck");
            s_threadWatchdogCheckReceive.Start();
            s_threadWatchdogCheckEvaluate.Start();
        }
        public static void QuitWatchdogStatusList()
        {
            logger.Info("QuitWatchdogStatusList");
            int count = s_dWatchdogStatusList.Count;
            for (int i = 0; i < count; i++)
            {
                // Acknowledges failures by turning 3 into 1. Only the status list is enumerated: the
                // evaluate thread writes into the life-sign dictionary, which would break an
                // enumeration of it from this thread.
                if (s_dWatchdogStatusList.ElementAt(i).Value.Status == 3)
                {
                    s_dWatchdogStatusList.ElementAt(i).Value.Status = 1;
                }
            }
        }
        /// <summary>
        /// The reset stopwatch stays at zero, so with a positive ShutDownDelay
        /// HandleShutdownProcess neither counts down nor restarts. s_bShutdownHandling stays true,
        /// so the countdown does not start again until the local sum returns to 0 and clears it.
        /// </summary>
        public static void StopShutdownTimer()
        {
            logger.Info("Shutdown canceled by user: Stop shutdown handling");
            s_oShutDownTimer.Reset();
            OSDiagCheck.shutdownFlag.ShutdownActive = false;
            message.Text = "Shutdown canceled by user";
        }
        #endregion

       #region private Methods
        private static void ReceiveWatchdogCheckThreadProc()
        {
            logger.Info("ReceiveWatchdogCheckThreadProc start");

            sockHandler.Connect();
            while (true)
            {
                int totalLength1, totalLength2;
                byte[] socketData1, socketData2;
                // Each non-empty buffer is parsed on its own, so a name present in both is queued
                // twice, which only restarts its stopwatch twice.
                sockHandler.Read(out totalLength1, out totalLength2, out socketData1, out socketData2);
                if (totalLength1 > 0)
                {
                    EvaluateSocketData(socketData1);
                }
                if (totalLength2 > 0)
                {
                    EvaluateSocketData(socketData2);
                }
            }
        }
        private static void EvaluateSocketData(byte[] byteSocketData)
        {
            // The whole buffer is decoded and empty pieces are dropped, so "A01\0B02\0\0\0" gives
            // A01 and B02 and the trailing zero bytes vanish.
            string[] socketData = System.Text.Encoding.ASCII.GetString(byteSocketData).Split(new char[] { '\0' }, StringSplitOptions.RemoveEmptyEntries);
            int count = socketData.Count();
            for (int i = 0; i < count; i++)
            {
                string data = socketData[i];
                s_cqueWatchdogCheckLifeSigns.Enqueue(data);
            }
        }
        /// <summary>
        /// Entries must be loaded before the stopwatches start. The start delay gives senders time,
        /// and names queued during it are applied before the loop begins.
        /// </summary>
        private static void EvaluateWatchdogCheckThreadProc()
        {
            logger.Info("EvaluateWatchdogCheckThreadProc start");

            // Matched against the first three characters of each key; with the empty default no
            // key matches, so shutdown handling never starts.
            string myOsNo = IniReader.ReadIniValue(".\\Vision2000.ini", "OSDiag", "OsNo", "");
            InitializeWatchdogCheckData();
            StartTimeoutStopwatches();
            Thread.Sleep(s_nStartDelay);
            message.Text = "Local system okay";
            UpdateWatchdogTimers();
            while (true)
            {
                EvaluateWatchdogStates(myOsNo);
                if (s_bShutdownHandling)
                {
                    HandleShutdownProcess(myOsNo);
                }
                // Only when life signs were queued does the loop pause for 2.5 seconds; with an
                // empty queue it evaluates again at once.
                if (!s_cqueWatchdogCheckLifeSigns.IsEmpty)
                {
                    UpdateWatchdogTimers();
                    Thread.Sleep(2500);
                }
            }
        }       
        /// <summary>
        /// Reads keys 1, 2, 3 and so on until one is missing or empty. "A01 30 Pump" gives key A01,
        /// a 30-second timeout and name Pump, and with any field count other than three the key is
        /// also the name. One-field entries are skipped but numbering continues, while a repeated
        /// key or a non-numeric timeout throws.
        /// </summary>
        private static void InitializeWatchdogCheckData()
        {
            logger.Info("InitializeWatchdogCheckData");

            char[] delimiter = { ' ', ',', ';' };
            int nWatchdogIndex = 1;
            while (true)
            {
                String value = IniReader.ReadIniValue(".\\Vision2000.ini", "OSDiag", nWatchdogIndex.ToString(), "");
                if (value == "")
                    break;
                string[] values = value.Split(delimiter, StringSplitOptions.RemoveEmptyEntries);

                if (values.Count() >= 2)
                {
                    string strName;
                    if (values.Count() == 3)
                        strName = values[2];
                    else
                        strName = values[0];
                    WatchdogLifeSignCheck oWatchdogCheck = new WatchdogLifeSignCheck(long.Parse(values[1]));
                    s_dWatchdogCheckLifeSigns.Add(values[0], oWatchdogCheck);
                    s_dWatchdogStatusList.Add(values[0], new OSDiagStatus(strName, -1));
                    logger.Info(String.Format("Added {0} with timeout {1} to watchdog array", values[0], long.Parse(values[1])));
                }
                nWatchdogIndex++;
            }
            // INI delays are in seconds: the default StartDelay 20 becomes 20000 ms.
            s_nStartDelay = IniReader.ReadIniValue(".\\Vision2000.ini", "OSDiag", "StartDelay", 20) * 1000;
            s_lShutDownDelay = IniReader.ReadIniValue(".\\Vision2000.ini", "OSDiag", "ShutDownDelay", 120) * 1000;
            osDiagRestartBatch = IniReader.ReadIniValue(".\\Vision2000.ini", "OSDiag", "RestartBatchFilePath", ".\\OSDiagRestart.bat");

            if (Initialized != null)
                Initialized(null, EventArgs.Empty);

            message.Text = "System start-up";
            OSDiagCheck.shutdownFlag.ShutdownActive = false;
        }
        private static void StartTimeoutStopwatches()
        {
            int count = s_dWatchdogCheckLifeSigns.Count;
            for (int i = 0; i < count; i++)
            {
                WatchdogLifeSignCheck lifeSignCheck = s_dWatchdogCheckLifeSigns.ElementAt(i).Value;
                lifeSignCheck.StartCheck();
                string strKey = s_dWatchdogCheckLifeSigns.ElementAt(i).Key;
                s_dWatchdogCheckLifeSigns[strKey] = lifeSignCheck;
                logger.Info(String.Format("StartTimeoutStopwatch {0}", strKey));
            }
        }
        private static void StopTimeoutStopwatches()
        {
            int count = s_dWatchdogCheckLifeSigns.Count;
            for (int i = 0; i < count; i++)
            {
                WatchdogLifeSignCheck lifeSignCheck = s_dWatchdogCheckLifeSigns.ElementAt(i).Value;
                lifeSignCheck.StopCheck();
                string strKey = s_dWatchdogCheckLifeSigns.ElementAt(i).Key;
                s_dWatchdogCheckLifeSigns[strKey] = lifeSignCheck;
                logger.Info(String.Format("StopTimeoutStopwatch {0}", strKey));
            }
        }
        /// <summary>
        /// After ShutDownDelay it stops the checks, marks every status -1, runs the restart batch
        /// with ShutDown set on the socket handler, then restarts the checks and waits StartDelay.
        /// Before that it shows the seconds left: with 120000 ms configured and 45500 ms elapsed,
        /// integer division gives 74.
        /// </summary>
        private static void HandleShutdownProcess(string strMyOsNo)
        {
            if (s_oShutDownTimer.ElapsedMilliseconds >= s_lShutDownDelay)
            {
                logger.Warn("SHUTTING DOWN");
                message.Text = "SHUTTING DOWN";
                sockHandler.ShutDown = true;

                StopTimeoutStopwatches();
                int count = s_dWatchdogStatusList.Count;
                for (int i = 0; i < count; i++)
                {
                    string strKey = s_dWatchdogCheckLifeSigns.ElementAt(i).Key;
                    logger.Info(String.Format("Setting status for {0} to undefined", strKey));
                    s_dWatchdogStatusList[strKey].Status = -1;
                }

                ExecuteBatchFile.ExecuteCommand(osDiagRestartBatch);
                sockHandler.ShutDown = false;

                logger.Info("Restarting watchdog checks");

                message.Text = "Restarting watchdog checks";
                s_oShutDownTimer.Reset();
                OSDiagCheck.shutdownFlag.ShutdownActive = false;
                s_bShutdownHandling = false;
                StartTimeoutStopwatches();
                Thread.Sleep(s_nStartDelay);
            }
            else
            {
                if (s_oShutDownTimer.IsRunning)
                {
                    OSDiagCheck.shutdownFlag.ShutdownActive = true;
                    long TimeLeft = (s_lShutDownDelay - s_oShutDownTimer.ElapsedMilliseconds) / 1000;
                    message.Text = String.Format("Shutdown time left: {0} sec", TimeLeft);
                }
            }
        }
        /// <summary>
        /// The count is taken first, so names queued meanwhile wait for the next call; names not
        /// loaded from the INI file are dequeued and dropped.
        /// </summary>
        private static void UpdateWatchdogTimers()
        {
            int count = s_cqueWatchdogCheckLifeSigns.Count;

            for (long i = 0; i < count; i++)
            {
                String value;
                s_cqueWatchdogCheckLifeSigns.TryDequeue(out value);
                WatchdogLifeSignCheck watchdog;
                if (s_dWatchdogCheckLifeSigns.TryGetValue(value, out watchdog))
                {
                    watchdog.Touch();
                    s_dWatchdogCheckLifeSigns[value] = watchdog;
                }
            }
        }
        /// <summary>
        /// Evaluate adds 4 to a changed state, so 7 is a new failure (3) and 4 a recovery (0).
        /// Unchanged entries give 0 while okay and -1 while still timed out, and are not written to
        /// the status list.
        /// </summary>
        private static void EvaluateWatchdogStates(string strMyOsNo)
        {
            bool bRequestForgroundApp = false;
            int OsNoState = 0;

            int count = s_dWatchdogCheckLifeSigns.Count;
            for (int i = 0; i < count; i++)
            {
                String strKey = s_dWatchdogCheckLifeSigns.ElementAt(i).Key;
                WatchdogLifeSignCheck watchdog = s_dWatchdogCheckLifeSigns.ElementAt(i).Value;
                bool bUpdateWatchdog = false;
                int StateToUpdate = watchdog.Evaluate(strKey);
                if (StateToUpdate > 3)
                {
                    bUpdateWatchdog = true;
                    StateToUpdate -= 4;
                }
                // Keys shorter than three characters make Substring throw. A local entry adds 3 in
                // the cycle it times out, then -1 while it stays timed out. With one local entry
                // the sum is 3 once, which starts shutdown handling, then -1, which keeps it
                // going, until recovery gives 0.
                if (strKey.Substring(0, 3) == strMyOsNo)  //if status is from this OS monitor
                {
                    OsNoState += StateToUpdate;
                }
                if (bUpdateWatchdog)
                {                    
                    s_dWatchdogCheckLifeSigns[strKey] = watchdog;
                    s_dWatchdogStatusList[strKey].Status = StateToUpdate;
                    if (StateToUpdate == 3)
                    {
                        bRequestForgroundApp = true;
                        logger.Warn(String.Format("Unacknowledged failure: {0}", strKey));
                    }
                }
            }
            if (OsNoState == 0 && s_bShutdownHandling)
            {
                if (s_oShutDownTimer.IsRunning)
                {
                    logger.Info("Local system okay: Stop shutdown handling");
                    s_oShutDownTimer.Reset();
                    OSDiagCheck.shutdownFlag.ShutdownActive = false;
                }
                s_bShutdownHandling = false;
                message.Text = "Local system okay";
            }
            if (OsNoState > 0 && !s_bShutdownHandling)
            {
                logger.Warn("LOCAL SYSTEM FAILURE");
                message.Text = "LOCAL SYSTEM FAILURE";
                s_bShutdownHandling = true;
                s_oShutDownTimer.Restart();
            }
            if (bRequestForgroundApp)
            {
                App.MoveAppToForeground();
            }
        }
        #endregion

        #region private member(s)
        private static Thread s_threadWatchdogCheckReceive = new Thread(ReceiveWatchdogCheckThreadProc);
        private static Thread s_threadWatchdogCheckEvaluate = new Thread(EvaluateWatchdogCheckThreadProc);
        /// <summary>
        /// Hands received names from the receive thread to the evaluate thread.
        /// </summary>
        private static ConcurrentQueue<String> s_cqueWatchdogCheckLifeSigns = new ConcurrentQueue<String>();
        public static OSDiagShutdownFlag shutdownFlag = new OSDiagShutdownFlag();
        public static OSDiagMessage message = new OSDiagMessage();
        private static Dictionary<string, OSDiagStatus> s_dWatchdogStatusList = new Dictionary<string, OSDiagStatus>();
        private static Stopwatch s_oShutDownTimer = new Stopwatch();
        private static int s_nStartDelay = 0;
        private static long s_lShutDownDelay = 0;
        private static bool s_bShutdownHandling = false;
        private static Dictionary<string, WatchdogLifeSignCheck> s_dWatchdogCheckLifeSigns = new Dictionary<string, WatchdogLifeSignCheck>();
        private static string osDiagRestartBatch = String.Empty;
        #endregion
    }
}
