/*
 * Holds one watched entry's display name and status for the status list; OSDiagCheck uses -1 for
 * undefined, 0 for okay, 3 for an unacknowledged failure and 1 for an acknowledged one.
 */
using System.ComponentModel;

namespace OSDiag.Classes
{
    public class OSDiagStatus : INotifyPropertyChanged
    {
        #region private members
        private string name;
        private int status;
        #endregion

        #region costructor
        public OSDiagStatus(string strName, int nStatus)
        {
            Name = strName;
            Status = nStatus;                        
        }
        #endregion

        #region public members
        public string Name
        {
            get { return name; }
            set
            {
                name = value;
                RaisePropertyChanged("Name"); 
            }
        }
        public int Status
        {
            get { return status; }
            set
            {
                // Only a real change raises PropertyChanged and the static
                // OSDiagCheck.StatusChanged. The constructor's -1 differs from the field's initial
                // 0, so creating each entry already raises StatusChanged.
                if (status != value)
                {
                    this.status = value;
                    RaisePropertyChanged("Status");
                    OSDiagCheck.RaiseStatusChanged();
                }
            }
        }
        #endregion

        #region private methods
        private void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        #region public events
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion
    }
}
