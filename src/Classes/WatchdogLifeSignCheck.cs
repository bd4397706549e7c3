/*
 * Tracks whether a watched entry has sent a life sign within its timeout. Touch restarts a
 * stopwatch that Evaluate compares against the timeout, and the last reported state is kept so
 * that only changes are flagged.
 */
using System;
using System.Diagnostics;
using NLog;

namespace OSDiag.Classes
{
    public class WatchdogLifeSignCheck
    {
        #region private members
        private static Logger logger = LogManager.GetCurrentClassLogger();
        private Stopwatch oTimeoutTimer = new Stopwatch();
        private long lTimeOut;
        private int iOldStatus;
        #endregion

        #region constructor
        /// <param name="lTimeoutInSec">define the time in [sec] a watchdog 
        /// can be in a definded timeout: gross(empty) timeout</param>
        public WatchdogLifeSignCheck(long lTimeoutInSec)
        {
            // Seconds to milliseconds: 30 becomes 30000.
            lTimeOut = lTimeoutInSec * 1000;
        }
        #endregion

        #region public methodes
        public void StartCheck()
        {
            logger.Info("StartCheck");
            iOldStatus = -1;
            oTimeoutTimer.Restart();
        }
        public void StopCheck()
        {
            logger.Info("StopCheck");
            iOldStatus = -1;
            oTimeoutTimer.Stop();
        }
        public void Touch()
        {
            oTimeoutTimer.Restart();
        }
        /// <summary>
        /// Returns 3 or 0 plus 4 when the state changes, and stores the state. With a 30000 ms
        /// timeout after StartCheck: at 1000 ms the old state -1 gives 4, and at 2000 ms it gives
        /// 0. At 31000 ms without a Touch it gives 7, and later timed-out calls give -1 because
        /// nothing changed.
        /// </summary>
        public int Evaluate(string strOsProcessId)
        {
            bool bUpdateEvaluateResult = false;
            int iEvaluateStatus = -1;

            if (oTimeoutTimer.ElapsedMilliseconds >= lTimeOut)
            {
                if (iOldStatus <= 0)
                {
                    logger.Warn(String.Format("{0}: New timeout", strOsProcessId));
                    iEvaluateStatus = 3;
                    bUpdateEvaluateResult = true;
                }                
            }
            else
            {
                if (iOldStatus > 0 ||
                    iOldStatus == -1)
                {
                    logger.Info(String.Format("{0}:Okay again after timeout", strOsProcessId));
                    iEvaluateStatus = 0;
                    bUpdateEvaluateResult = true;
                }
                else
                    iEvaluateStatus = iOldStatus;
            }
            if (bUpdateEvaluateResult)
            {
                iOldStatus = iEvaluateStatus;
                iEvaluateStatus += 4;
            }
            return iEvaluateStatus;
        }
        #endregion
    }
}
