/*
 * Sends typed commands through the shared OptoSpinCOMInterface instance and logs each command and
 * its reply in a history box. The Send button and the Return key both call the same send routine.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SyneFen
{
    /// <summary>
    /// Interaction logic for COMCommandSenderWindow.xaml
    /// </summary>
    public partial class COMCommandSenderWindow : Window
    {
        private OptoSpinCOMInterface COM;
        public COMCommandSenderWindow()
        {
            InitializeComponent();
            COM = OptoSpinCOMInterface.Instance;
        }

        /// <summary>
        /// Skips the newline before the first entry so the history has no blank first line, then
        /// scrolls so the newest line is visible.
        /// </summary>
        private void addToHistory(string text)
        {
            if (string.IsNullOrEmpty(txtCommandHistory.Text))
            {
                txtCommandHistory.Text = text;
            } else
            {
                txtCommandHistory.Text += "\n" + text;
            }
            txtCommandHistory.ScrollToEnd();
        }
        private void sendCommand()
        {
            addToHistory(">> " + txtCommandToSend.Text);
            byte[] resp;
            // A false return means the send failed, and the interface's last error text is logged;
            // a successful send can still give no response bytes.
            if (!COM.TrySendCommandAndGetResponse(txtCommandToSend.Text, out resp))
            {
                addToHistory(COM.GetLastError());
            } else if (resp == null)
            {
                addToHistory("No response...");
            } else
            {
                // Shows the reply as hex with spaces, so bytes 0x0A, 0x1B appear as "0A 1B".
                addToHistory(BitConverter.ToString(resp).Replace('-', ' '));
            }
        }

        private void btnSendCommand_Click(object sender, RoutedEventArgs e)
        {
            sendCommand();
        }

        private void txtCommandToSend_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                sendCommand();
            }
        }
    }
}
