/*
 * Main window of a WPF app that drives an OptoSpin through the shared OptoSpinCOMInterface
 * singleton. Connect and Disconnect open and close its port and show the result in the status
 * text. The other buttons open a command-sender window and a wavelength dialog, whose accepted
 * values are kept for the next opening.
 */
using System.Windows;

namespace SyneFen
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        private OptoSpinCOMInterface COM;
        // The last choice from the Wavelength dialog; at first the dialog's own defaults.
        private int wavelength = 390;
        private int bandwidth = 1;

        public MainWindow()
        {
            InitializeComponent();
            // Every handler uses this one shared Instance, so they all see the same port state.
            COM = OptoSpinCOMInterface.Instance;
        }

        private void btnConnect_Click(object sender, RoutedEventArgs e)
        {
            if (COM.TryOpenPort(txtPortName.Text))
            {
                txtStatus.Text = "Connected to OptoSpin version " + COM.OptoSpin_Major_Version + "." + COM.OptoSpin_Minor_Version;
            } else
            {
                // On failure the error text comes from the interface, and the status text is left
                // as it was.
                MessageBox.Show(COM.GetLastError(), "Could not connect to the OptoSpin",
                    MessageBoxButton.OK,
                    MessageBoxImage.Hand);
            }
        }

        private void btnDisconnect_Click(object sender, RoutedEventArgs e)
        {
            COM.ClosePort();
            txtStatus.Text = "Disconnected";
        }

        private void btnCommandSender_Click(object sender, RoutedEventArgs e)
        {
            COMCommandSenderWindow window = new COMCommandSenderWindow();
            window.Owner = this;
            // Show rather than ShowDialog keeps the main window usable. Owner keeps this window
            // above it and closes it when the main window closes.
            window.Show();
        }

        private void btnWavelength_Click(object sender, RoutedEventArgs e)
        {
            WavelengthDialog dlg = new WavelengthDialog(wavelength, bandwidth);
            dlg.Owner = this;
            // ShowDialog returns bool?, so only an OK result stores new values. Cancel keeps the
            // old pair, and the next dialog opens with it.
            if (dlg.ShowDialog() == true)
            {
                wavelength = dlg.Wavelength;
                bandwidth = dlg.Bandwidth;
                txtWavelength.Text = "Wavelength " + wavelength + " nm, bandwidth " + bandwidth + " nm";
            }
        }
    }
}
