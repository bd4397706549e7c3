/*
 * Holds the status line text set by OSDiagCheck and raises PropertyChanged for Text on every
 * assignment, even of an unchanged value, on whichever thread assigns it.
 */
using System.ComponentModel;

namespace OSDiag.Classes
{
    public class OSDiagMessage : INotifyPropertyChanged
    {
        #region public members
        public string Text
        {
            get { return message; }
            set
            {
                message = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("Text"));
            }
        }
        #endregion        

        #region private members
        string message;
        #endregion

        #region public events
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion
    }
}
