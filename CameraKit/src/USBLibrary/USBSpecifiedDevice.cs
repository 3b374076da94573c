using System;
using System.Threading;
using HidSharp;

namespace com.dormetro.windows.USBLibrary
{
    /// <summary>
    /// An opened HID device: input reports are read on a thread of their own and handed on as DataReceived;
    /// SendData writes an output report, GetInputData gives the input report that answers it.
    /// </summary>
    public class USBSpecifiedDevice : IDisposable
    {
        /// <summary>
        /// Milliseconds a read blocks, so the read loop sees _isDisposed at least every half
        /// second.
        /// </summary>
        private const int ReadTimeout = 500;
        /// <summary>
        /// Milliseconds GetInputData waits for an answer before giving up.
        /// </summary>
        private const int AnswerTimeout = 1000;

        private readonly HidDevice _device;
        private readonly HidStream _stream;
        private readonly Thread _readThread;
        private readonly object _inputLock = new object();
        private byte[] _lastInput;
        private long _inputCount;
        /// <summary>
        /// The input count when data was last sent or an answer last taken; when _inputCount
        /// differs, a newer report is waiting.
        /// </summary>
        private long _inputCountAtSend;
        private volatile bool _isDisposed;

        internal event DataReceivedEventHandler DataReceived;
        internal event EventHandler Removed;

        private USBSpecifiedDevice(HidDevice device, HidStream stream)
        {
            _device = device;
            _stream = stream;
            _stream.ReadTimeout = ReadTimeout;
            _readThread = new Thread(ReadReports) { IsBackground = true, Name = "USBSpecifiedDevice " + device.DevicePath };
            _readThread.Start();
        }

        internal static USBSpecifiedDevice Open(HidDevice device)
        {
            HidStream stream;
            try
            {
                if (!device.TryOpen(out stream))
                {
                    return null;
                }
            }
            catch (Exception)
            {
                return null;
            }
            return new USBSpecifiedDevice(device, stream);
        }

        private void ReadReports()
        {
            while (!_isDisposed)
            {
                byte[] report;
                try
                {
                    report = _stream.Read();
                }
                catch (TimeoutException)
                {
                    // A timeout only means no report yet; loop back to look at _isDisposed.
                    continue;
                }
                catch (Exception)
                {
                    // A read failing because Dispose closed the stream is not a removal.
                    if (!_isDisposed)
                    {
                        Removed?.Invoke(this, EventArgs.Empty);
                    }
                    return;
                }

                lock (_inputLock)
                {
                    _lastInput = report;
                    _inputCount++;
                    Monitor.PulseAll(_inputLock);
                }
                // Raised outside the lock, on the read thread.
                DataReceived?.Invoke(this, new DataReceivedEventArgs(report));
            }
        }

        public void SendData(byte[] data)
        {
            // Padded with zeros to the device's output report length; longer data is kept whole.
            // Example: length 65 and 3 data bytes give 65 bytes.
            byte[] report = new byte[Math.Max(_device.GetMaxOutputReportLength(), data.Length)];
            Array.Copy(data, report, data.Length);
            lock (_inputLock)
            {
                // Taken before the write, so an answer that arrives right after Write still counts
                // as new.
                _inputCountAtSend = _inputCount;
            }
            _stream.Write(report);
        }

        public void GetInputData(ref byte[] data)
        {
            lock (_inputLock)
            {
                DateTime deadline = DateTime.Now.AddMilliseconds(AnswerTimeout);
                while (_inputCount == _inputCountAtSend && DateTime.Now < deadline)
                {
                    // At least 1 ms, so a remaining time truncated to 0 does not make Wait return
                    // at once and spin.
                    Monitor.Wait(_inputLock, Math.Max(1, (int)(deadline - DateTime.Now).TotalMilliseconds));
                }
                // On timeout data is left as it was.
                if (_inputCount != _inputCountAtSend)
                {
                    // Copies only as much as both hold; bytes of data past a shorter report stay
                    // unchanged.
                    Array.Copy(_lastInput, data, Math.Min(_lastInput.Length, data.Length));
                    // Marks the report as taken, so the next call waits for another one.
                    _inputCountAtSend = _inputCount;
                }
            }
        }

        public void Dispose()
        {
            // Set before Close, so the read failure that Close causes is not raised as Removed.
            _isDisposed = true;
            try
            {
                _stream.Close();
            }
            catch (Exception)
            {
            }
        }
    }
}
