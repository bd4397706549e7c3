/*
 * Tells bindings whether a shutdown countdown is running: OSDiagCheck sets ShutdownActive during
 * the countdown and clears it on recovery, user cancel or restart. Every assignment raises
 * PropertyChanged, even when the value is unchanged.
 */
using System.ComponentModel;

namespace OSDiag.Classes
{
    public class OSDiagShutdownFlag : INotifyPropertyChanged
    {
        #region private members
        private bool shutdownActive;
        #endregion

        #region public members
        public bool ShutdownActive
        { 
            get 
            { 
                return shutdownActive; 
            }
            set 
            {
                shutdownActive = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("ShutdownActive"));               
            }
        }
        #endregion

        #region public events
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion
    }
}
