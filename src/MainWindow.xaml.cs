/*
 * Code-behind of the main window. It starts the watchdog check, binds the status list and shutdown
 * state to the controls once the check reports it is initialized, and refreshes the list on every
 * status change. The window is never allowed to close: both the close button and the close request
 * only push the window to the back.
 */
namespace OSDiag
{
    using NLog;
    using OSDiag.Classes;
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;

    using System.ComponentModel;

    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Stays null until WatchdogCheck_Initialized runs, so status changes before then cause no
        /// refresh.
        /// </summary>
        private ICollectionView view;

        public MainWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            logger.Info("MainWindow loaded");
            // register event handler
            OSDiagCheck.Initialized += WatchdogCheck_Initialized;
            // The handlers are attached before StartWatchdogCheck, so an Initialized event raised
            // during the start is not missed.
            OSDiagCheck.StatusChanged += OSDiagCheck_StatusChanged;

            OSDiagCheck.StartWatchdogCheck();

            // The button captions come from the ini file, and the last argument of each call is
            // the default text.
            string cancelRestartText = IniReader.ReadIniValue(".\\Vision2000.ini", "OSDiag", "CancelRestartText", "Cancel Restart");
            string closeText = IniReader.ReadIniValue(".\\Vision2000.ini", "OSDiag", "CloseText", "Close");

            btnCancelRestart.Content = cancelRestartText;
            btnClose.Content = closeText;

        }

        private void WatchdogCheck_Initialized(object sender, EventArgs e)
        {
            logger.Info("WatchdogCheck_Initialized");

            // Invoke waits until the UI thread has set the sources, so view is assigned before
            // this handler returns.
            this.Dispatcher.Invoke((Action)(() =>
            {   // Important: Let WPF gui thread do this.
                (this.Resources["cvs"] as CollectionViewSource).Source = OSDiagCheck.WatchdogStatusList;

                // Bind shutdown message
                tbMessage.DataContext = OSDiagCheck.message;
                btnCancelRestart.DataContext = OSDiagCheck.shutdownFlag;

                view = CollectionViewSource.GetDefaultView(lbAppMonitor.ItemsSource);

            }));
        }

        private void OSDiagCheck_StatusChanged(object sender, EventArgs e)
        {
            if (view != null)
            {
                this.Dispatcher.BeginInvoke((Action)(() =>
                {   // Important: Let WPF gui thread do this.
                    // BeginInvoke queues the refresh without waiting, so the thread raising
                    // StatusChanged is not held up.
                    view.Refresh();
                }));
            }
        }

        private void btnCancelRestart_Click(object sender, RoutedEventArgs e)
        {
            logger.Info("Cancel restart button clicked");
            OSDiagCheck.StopShutdownTimer();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            logger.Info("Close button clicked");
            OSDiagCheck.QuitWatchdogStatusList();
            App.MoveAppToBackground();
            e.Handled = true;
        }

        /* normal closing of the watchdog app on the client should not be possible,
         * the window is moved to the background instead.
         */
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            App.MoveAppToBackground();
            e.Cancel = true;
            logger.Info("OSDiag moved to background");
        }

    }
}
