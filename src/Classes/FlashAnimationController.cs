using System;
using System.Windows.Threading;
using System.ComponentModel;
using System.Timers;

namespace OSDiag.Classes
{
    // This is basically a receiver class to a event broadcast send by a broadcaster
    public class FlashAnimationController : INotifyPropertyChanged
    {
        private double _flashOpacity;
        private Dispatcher _callingDispatcherThread;

        /// <summary>
        /// The setter stores the value without raising PropertyChanged; only the manager event
        /// notifies bindings.
        /// </summary>
        public double FlashOpacity
        {
            get
            {
                return _flashOpacity;
            }
            set
            {
                _flashOpacity = value;
            }
        }

        /// <summary>
        /// Must be constructed on the UI thread, because it captures that thread's dispatcher and
        /// forwards every opacity change to it. Each instance stays subscribed to the manager
        /// singleton.
        /// </summary>
        private FlashAnimationController()
        {
            _callingDispatcherThread = Dispatcher.CurrentDispatcher;
            FlashAnimationControllerManager.GetInstance().FlashOpacityChangedEvent += new FlashAnimationControllerManager.FlashOpacityChangedHandler(FlashAnimationControllerManager_FlashOpacityChangedEvent);
        }

        public static FlashAnimationController GetInstance()
        {
            // yes, we always get a new instance
            return new FlashAnimationController();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void FlashAnimationControllerManager_FlashOpacityChangedEvent(double flashOpacityNewValue)
        {
            // Nothing is queued while no binding listens for PropertyChanged.
            if ((null != PropertyChanged) && (null != _callingDispatcherThread))
            {
                _callingDispatcherThread.BeginInvoke(new System.Threading.ThreadStart(() =>
                {   // Important: Let WPF gui thread do this.
                    // The value is stored on the UI thread as well, so bound readers never see it
                    // ahead of the notification.
                    try
                    {   // as the gui isn't reacting when we stop the app from debugging,
                        // we get an access violation which we catch to do nothing.
                        _flashOpacity = flashOpacityNewValue;
                        PropertyChanged(this, new PropertyChangedEventArgs("FlashOpacity"));
                    }
                    catch (Exception)
                    {
                    }
                })
                );
            }
        }
    } // class FlashAnimationController
}
