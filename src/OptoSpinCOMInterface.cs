/*
 * Keeps one process-wide instance that owns a single serial port to the OptoSpin device at 9600
 * baud. TryOpenPort opens the port, sends the identify command and accepts the port only if the
 * reply begins FF 02, storing the two version bytes; command calls then require IsPortOpen.
 * Commands are strings of space-separated hex bytes, parsed and written by TrySendCommandInternal,
 * and TrySendCommandAndGetResponse pairs each write with a read through GetResponse under
 * commandLock. TrySendCommandAndProcessResponse adds error reporting by message box or console and
 * passes valid replies to a caller-supplied parser. Failures leave their text in COMErrorString
 * for GetLastError.
 */
using System;
using System.IO.Ports;
using System.Threading;
using System.Timers;

namespace SyneFen
{
    public sealed class OptoSpinCOMInterface
    {
        /// <summary>
        /// Marked volatile so the unlocked first check in Instance sees a fully constructed object
        /// written by another thread.
        /// </summary>
        private static volatile OptoSpinCOMInterface instance;
        private static object syncRoot = new Object();
        /// <summary>
        /// Serializes opening, closing and each command and reply exchange, so bytes from two
        /// callers never interleave on the port.
        /// </summary>
        private object commandLock = new Object();


        private SerialPort port = null;

        public bool IsPortOpen { get; private set; }
        public byte OptoSpin_Major_Version { get; private set; }
        public byte OptoSpin_Minor_Version { get; private set; }

        /// <summary>
        /// Turns a raw reply, including its leading FF and length bytes, into a caller-chosen
        /// result.
        /// </summary>
        public delegate T ProcessResponseDelegate<T>(byte[] response);

        public static OptoSpinCOMInterface Instance
        {
            get
            {
                // Cheap check that skips the lock once the instance exists.
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        // Checked again inside the lock so two threads that both passed the outer
                        // check create only one instance.
                        if (instance == null)
                            instance = new OptoSpinCOMInterface();
                    }
                }
                return instance;
            }
        }

        /// <summary>
        /// Holds the most recent failure text; success does not clear it, so it stays until
        /// ClearErrorString or the next failure.
        /// </summary>
        private string COMErrorString = "";

        public const int BAUD_RATE = 9600;
        public const int READ_TIMEOUT = 5000; //ms, this is the MAX allowed time between incoming bytes



        OptoSpinCOMInterface() {}

        /// <summary>
        /// Parses each space-separated token as hex, so "00 40" becomes bytes 0x00, 0x40; a token
        /// that is not hex or exceeds FF, such as 1FF, fails the whole command before anything is
        /// written.
        /// </summary>
        private bool TrySendCommandInternal(string cmd)
        {
            string[] byteStrs = cmd.Split(' ');
            byte[] commandBytes = new byte[byteStrs.Length];
            try
            {
                for (int i = 0; i < byteStrs.Length; ++i)
                {
                    commandBytes[i] = Convert.ToByte(byteStrs[i], 16);
                }
            }
            catch
            {
                COMErrorString = "Invalid COM Command";
                return false;
            }
            try
            {
                port.Write(commandBytes, 0, commandBytes.Length);
            }
            catch (Exception e)
            {
                COMErrorString = e.Message;
                return false;
            }
            return true;
        }

        private bool readTimeout = false;


        /// <summary>
        /// A first byte other than FF is a one-byte error code whose trailing byte is read and
        /// dropped; FF starts a framed reply FF, N, then N data bytes, so FF 02 01 03 returns all
        /// four bytes. The timeout covers only the wait for the first byte; later waits have no
        /// limit.
        /// </summary>
        private byte[] GetResponse()
        {
            System.Timers.Timer timeOutTimer = new System.Timers.Timer();
            timeOutTimer.Interval = READ_TIMEOUT;
            timeOutTimer.Elapsed += ReadTimeout;
            // Reset before starting the timer so a timeout from an earlier call cannot end this
            // wait at once.
            readTimeout = false;
            timeOutTimer.Start();
            while(port.BytesToRead == 0)
            {
                if(readTimeout)
                {
                    timeOutTimer.Stop();
                    timeOutTimer.Close();
                    COMErrorString = "OptoSpin did not respond in time!";
                    return null;
                }
            }
            timeOutTimer.Stop();
            timeOutTimer.Close();
            byte firstByte = (byte)port.ReadByte();
            if(firstByte != 0xFF)
            {
                // if the response is a single byte error code, there will be a new line character
                while (port.BytesToRead == 0)
                    continue;
                port.ReadByte();
                return new byte[] { firstByte };
            }

            while (port.BytesToRead == 0)
                continue;
            byte numDataBytes = (byte)port.ReadByte();
            // N is a byte, so the array holds at most 255 + 2 = 257 entries.
            byte[] fullResponse = new byte[numDataBytes + 2];
            fullResponse[0] = firstByte;
            fullResponse[1] = numDataBytes;
            for (int i = 0; i < numDataBytes; ++i)
            {
                while (port.BytesToRead == 0)
                    continue;
                fullResponse[i+2] = (byte)port.ReadByte();
            }
            return fullResponse;
        }

        /// <summary>
        /// Runs on a timer thread; it only sets the flag that the polling loop in GetResponse
        /// checks.
        /// </summary>
        private void ReadTimeout(object sender, ElapsedEventArgs e)
        {
            readTimeout = true;
        }

        /// <summary>
        /// Any previous port is closed first, so a failed reopen leaves no port at all, and
        /// IsPortOpen stays false until the whole identify handshake succeeds.
        /// </summary>
        public bool TryOpenPort(string portName)
        {
            lock(commandLock)
            {
                if (string.IsNullOrEmpty(portName))
                {
                    COMErrorString = "No port name specified!";
                    return false;
                }
                IsPortOpen = false;
                if (port != null)
                {
                    if(port.IsOpen)
                        port.Close();
                    port.Dispose();
                    port = null;
                }
                try
                {
                    port = new SerialPort(portName, BAUD_RATE);
                    port.Open();
                }
                catch (UnauthorizedAccessException e)
                {
                    port.Dispose();
                    port = null;
                    COMErrorString = e.Message;
                    return false;
                }
                catch (System.IO.IOException e)
                {
                    port.Dispose();
                    port = null;
                    COMErrorString = e.Message;
                    return false;
                }

                // send IDENTIFY command
                
                if(!TrySendCommandInternal("00 40"))
                {
                    port.Close();
                    port.Dispose();
                    port = null;
                    return false;
                }
                
                //wait up to 5 seconds for a response
                //response looks like FF 02 X Y where X is major version and Y is minor version
                Thread.Sleep(100);
                // Applies to each Read call, so the loop below can wait up to five seconds per
                // partial read.
                port.ReadTimeout = READ_TIMEOUT;
                byte[] response = new byte[4];
                try
                {
                    // The reply may arrive in pieces, so read until all four bytes are in.
                    for (int count = 0; count < 4; )
                        count += port.Read(response, count, 4 - count);
                }
                catch (TimeoutException)
                {
                    COMErrorString = "No response from COM device";
                    port.Close();
                    port.Dispose();
                    port = null;
                    return false;
                }
                if(response[0] != 0xFF || response[1] != 0x02)
                {
                    COMErrorString = "COM device responded incorrectly!\n\nResponded with: " + BitConverter.ToString(response);
                    port.Close();
                    port.Dispose();
                    port = null;
                    return false;
                }

                // Back to no timeout for later traffic, which GetResponse bounds with its own
                // timer instead.
                port.ReadTimeout = SerialPort.InfiniteTimeout;
                // The byte is formatted as two hex digits and read back as a decimal number, so a
                // byte 0x12 becomes version 12.
                OptoSpin_Major_Version = byte.Parse(BitConverter.ToString(new byte[] { response[2] }));
                OptoSpin_Minor_Version = byte.Parse(BitConverter.ToString(new byte[] { response[3] }));
                IsPortOpen = true;
                return true;
            }
        }

        public string GetLastError()
        {
            return COMErrorString;
        }

        public void ClearErrorString()
        {
            COMErrorString = "";
        }

        public void ClosePort()
        {
            lock (commandLock)
            {
                if (port != null)
                {
                    if(port.IsOpen)
                        port.Close();
                    port.Dispose();
                    port = null;
                }
                IsPortOpen = false;
            }
        }

        /// <summary>
        /// Returns true once the command is written even when GetResponse timed out and left
        /// response null, so callers must check for null. Command "00 00" expects no reply and
        /// returns true with a null response.
        /// </summary>
        public bool TrySendCommandAndGetResponse(string command, out byte[] response)
        {
            lock (commandLock)
            {
                response = null;
                if (IsPortOpen && port != null && port.IsOpen)
                {
                    // Drops stale input so leftover bytes are not taken as this command's reply.
                    port.DiscardInBuffer();
                    if (TrySendCommandInternal(command))
                    {
                        if (command == "00 00")
                            return true;
                        response = GetResponse();
                        return true;
                    }
                }
                else
                    COMErrorString = "Port is not open";
                return false;
            }
        }



        public delegate bool ResponseErrorHandlerDelegate(byte errorCode);

        //true if success, false if response contains error flag
        bool defaultErrorHandler(byte errCode, string description, bool messageBox)
        {
            // Only 0xFF as the first byte counts as success; for any other, the code is shown in
            // unpadded hex, so 0x0A appears as "Error Code 0xA".
            if (errCode != 0xFF)
            {
                if (messageBox)
                {
                    System.Windows.MessageBox.Show("Error Code 0x" + errCode.ToString("X"), description,
                    System.Windows.MessageBoxButton.OK,
                    System.Windows.MessageBoxImage.Hand);
                }
                else
                {
                    Console.WriteLine(description + ": Error Code " + errCode.ToString("X"));
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// A send failure or a null reply is reported with GetLastError and yields default(T);
        /// otherwise the first byte is checked for an error before the parser runs.
        /// </summary>
        public bool TrySendCommandAndProcessResponse<T>(string command, string errDescription, ProcessResponseDelegate<T> processDel, out T result, bool messageBox = true, ResponseErrorHandlerDelegate errorHandler = null)
        {
            byte[] response;
            if (!TrySendCommandAndGetResponse(command, out response) || response == null)
            {
                if (messageBox)
                {
                    System.Windows.MessageBox.Show(GetLastError(), errDescription,
                        System.Windows.MessageBoxButton.OK,
                        System.Windows.MessageBoxImage.Hand);
                }
                else
                {
                    Console.WriteLine(errDescription + ": " + GetLastError());
                }
                result = default(T);
                return false;
            }

            // A supplied handler replaces the default one, and then this method reports nothing
            // itself for an error byte.
            bool isValid = errorHandler != null ? errorHandler(response[0]) : defaultErrorHandler(response[0], errDescription, messageBox);

            if(isValid)
            {
                // The parser receives the whole reply, so data bytes start at index 2 for framed
                // replies; a one-byte code passes only if the handler accepts it.
                result = processDel(response);
                return true;
            }
            result = default(T);
            return false;
        }

    }
}
