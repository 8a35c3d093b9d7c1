/*
 * Lets the user pick a filter wavelength, bandwidth and name, shows a colour preview of the
 * wavelength, and exposes the values as properties and as bytes. Property setters raise
 * PropertyChanged, and the window is its own DataContext, so bindings follow each change. The
 * Wavelength setter also repaints the preview rectangle through wavelengthToRGB. The buttons
 * change the sliders by one step, and OK closes the dialog with a true result.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SyneFen
{
    /// <summary>
    /// Interaction logic for WavelengthDialog.xaml
    /// </summary>
    public partial class WavelengthDialog : Window, System.ComponentModel.INotifyPropertyChanged
    {
        // Private member variables
        private int _wavelength;
        private int _bandwidth;
        private string _name;

        // Public properties:
        public int Wavelength
        {
            get { return _wavelength; }
            // The preview rectangle must already exist when this runs, which is why the
            // constructor calls InitializeComponent before setting Wavelength.
            set
            {
                _wavelength = value;
                rectColor.Fill = new SolidColorBrush(this.RGB);
                this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("Wavelength"));
            }
        }

        public int Bandwidth
        {
            get { return _bandwidth; }
            set
            {
                _bandwidth = value;
                this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("Bandwidth"));
            }
        }

        public string FilterName
        {
            get { return _name; }
            set
            {
                _name = value;
                this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("FilterName"));
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Splits the wavelength into two bytes, e.g. 590 = 0x024E gives high 0x02 and low 0x4E;
        /// bits above 16 are dropped.
        /// </summary>
        public byte WavelengthByteHigh => (byte)((_wavelength & 0xFF00) >> 8);
        public byte WavelengthByteLow => (byte)(_wavelength & 0x00FF);
        /// <summary>
        /// The cast keeps only the low 8 bits, so a bandwidth of 256 becomes 0.
        /// </summary>
        public byte BandwidthByte => (byte)_bandwidth;
        public System.Windows.Media.Color RGB => wavelengthToRGB(_wavelength);

        public static Color wavelengthToRGB(int wl)
        {
            // Clamps to 380 to 780, so every value falls into one of the branches below. A
            // boundary such as 440 takes the first matching branch, and the neighbouring branch
            // gives the same colour there.
            wl = Math.Max(Math.Min(wl, 780), 380);
            double r, g, b;

            // https://stackoverflow.com/questions/1472514/convert-light-frequency-to-rgb
            if (wl >= 380 && wl <= 440)
            {
                r = -255.0 * (wl - 440.0) / (440.0 - 380.0);
                g = 0.0;
                b = 255.0;
            }
            else if (wl >= 440 && wl <= 490)
            {
                r = 0.0;
                g = 255.0 * (wl - 440.0) / (490.0 - 440.0);
                b = 255.0;
            }
            else if (wl >= 490 && wl <= 510)
            {
                r = 0.0;
                g = 255.0;
                b = -255.0 * (wl - 510.0) / (510.0 - 490.0);
            }
            else if (wl >= 510 && wl <= 580)
            {
                // E.g. 560 gives r = 255 × 50 / 70 ≈ 182, so the colour is (182, 255, 0).
                r = 255.0 * (wl - 510.0) / (580.0 - 510.0);
                g = 255.0;
                b = 0.0;
            }
            else if (wl >= 580 && wl <= 645)
            {
                r = 255.0;
                g = -255.0 * (wl - 645.0) / (645.0 - 580.0);
                b = 0.0;
            }
            else
            {
                r = 255.0;
                g = 0.0;
                b = 0.0;
            }

            double m = 1.0;
            // Dims colours above 700 toward 30% at 780; e.g. 740 gives m = 0.3 + 0.7 × 40 / 80 =
            // 0.65, so red is 255 × 0.65 → 165.
            if (wl > 700)
            {
                m = 0.3 + 0.7 * (780 - wl) / (780 - 700);
            }

            return Color.FromRgb((byte)(r * m), (byte)(g * m), (byte)(b * m));
        }
        /// Initialise the dialog
        public WavelengthDialog(int wavelengthIn = 390, int bandwidthIn = 1)
        {
            InitializeComponent();
            // Binds the XAML to this window's own properties.
            this.DataContext = this;

            Wavelength = wavelengthIn;
            Bandwidth = bandwidthIn;
        }

        // OK button pressed
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window opened with ShowDialog and returns true to the
            // caller.
            this.DialogResult = true;
        }

        // Increase the wavelength
        private void btnMore_Click(object sender, RoutedEventArgs e)
        {
            // The slider keeps its Value inside its own Minimum and Maximum, so repeated clicks
            // stop at the ends.
            sldWavelength.Value += 1;
        }

        // Decrease the wavelength
        private void btnLess_Click(object sender, RoutedEventArgs e)
        {
            sldWavelength.Value -= 1;
        }

        // Decrease the bandwidth
        private void btnBandwidthDown_Click(object sender, RoutedEventArgs e)
        {
            sldBandwidth.Value -= 1;
        }

        // Increase the bandwidth
        private void btnBandwidthUp_Click(object sender, RoutedEventArgs e)
        {
            sldBandwidth.Value += 1;
        }
    }
}
