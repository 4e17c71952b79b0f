// Stand-in for the Melravel USB 2 Waiter Lock, a pin-lock reader on a USB CDC serial port. Plugged
// in, it opens a pseudo-terminal, links the slave at the port name (default /dev/ttyACM0) and adds
// the port to the WMI stand-in's table (Win32_SerialPort.txt in the temp folder) with the reader's
// VID and PID. It answers each "1" with the ENQ1 frame and each "9" with the ENQ9 frame set so far,
// and sends text lines as the reader does in Standard mode. Unplugging removes link and table line.
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace WaiterLock
{
    public class WaiterLockReader : IDisposable
    {
        const string PnpDeviceId = @"USB\VID_04D8&PID_FDD3\WAITERLOCK";
        static readonly string SerialPortTable = Path.Combine(Path.GetTempPath(), "Win32_SerialPort.txt");

        const int O_RDWR = 2, O_NOCTTY = 0x100, POLLIN = 1;

        public readonly string PortName;
        public byte[] Enq1, Enq9;
        int master = -1, slave = -1;
        volatile bool plugged;
        Thread answering;

        public WaiterLockReader(string portName = "/dev/ttyACM0")
        {
            PortName = portName;
        }

        public void Plug()
        {
            // A link left by a stand-in that was killed is replaced; anything else stays.
            if (File.Exists(PortName) && !new FileInfo(PortName).Attributes.HasFlag(FileAttributes.ReparsePoint))
                throw new IOException(PortName + " exists already");
            File.Delete(PortName);
            RemoveFromTable();
            master = posix_openpt(O_RDWR | O_NOCTTY);
            if (master < 0 || grantpt(master) != 0 || unlockpt(master) != 0)
                throw new IOException("No pseudo-terminal: errno " + Marshal.GetLastWin32Error());
            string slavePath = Marshal.PtrToStringAnsi(ptsname(master));
            // Kept open so that the master sees no hang-up while the program closes and reopens the port.
            slave = open(slavePath, O_RDWR | O_NOCTTY);
            if (slave < 0 || symlink(slavePath, PortName) != 0)
                throw new IOException("Cannot link " + PortName + ": errno " + Marshal.GetLastWin32Error());
            lock (typeof(WaiterLockReader))
                File.AppendAllText(SerialPortTable, PortName + "\t" + PnpDeviceId + "\n");
            plugged = true;
            answering = new Thread(Answer) { IsBackground = true };
            answering.Start();
        }

        public void Unplug()
        {
            if (!plugged)
                return;
            plugged = false;
            answering.Join();
            File.Delete(PortName);
            RemoveFromTable();
            close(slave);
            close(master);
        }

        void RemoveFromTable()
        {
            lock (typeof(WaiterLockReader))
            {
                if (!File.Exists(SerialPortTable))
                    return;
                string[] others = File.ReadAllLines(SerialPortTable).Where(l => !l.StartsWith(PortName + "\t")).ToArray();
                if (others.Length > 0)
                    File.WriteAllLines(SerialPortTable, others);
                else
                    File.Delete(SerialPortTable);
            }
        }

        public void Dispose()
        {
            Unplug();
        }

        /// <summary>Sends a reading as the reader does in Standard mode: the text, CR, LF.</summary>
        public void Send(string text)
        {
            Write(Encoding.ASCII.GetBytes(text + "\r\n"));
        }

        void Write(byte[] data)
        {
            if (write(master, data, (IntPtr)data.Length).ToInt64() != data.Length)
                throw new IOException("Write to " + PortName + " failed: errno " + Marshal.GetLastWin32Error());
        }

        void Answer()
        {
            byte[] request = new byte[64];
            var fds = new[] { new PollFd { fd = master, events = POLLIN } };
            while (plugged)
            {
                if (poll(fds, 1, 50) <= 0)
                    continue;
                long count = read(master, request, (IntPtr)request.Length).ToInt64();
                for (int i = 0; i < count; i++)
                {
                    byte[] frame = request[i] == '1' ? Enq1 : request[i] == '9' ? Enq9 : null;
                    if (frame != null)
                        Write(frame);
                }
            }
        }

        /// <summary>Reads a frame given as 9 hex bytes, e.g. "01 02 03 04 05 0A 1B 08 09".</summary>
        public static byte[] ParseFrame(string hex)
        {
            byte[] frame = hex.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(b => Convert.ToByte(b, 16)).ToArray();
            if (frame.Length != 9)
                throw new FormatException("A frame is 9 hex bytes: " + hex);
            return frame;
        }

        [StructLayout(LayoutKind.Sequential)]
        struct PollFd { public int fd; public short events, revents; }

        [DllImport("libc", SetLastError = true)] static extern int posix_openpt(int flags);
        [DllImport("libc", SetLastError = true)] static extern int grantpt(int fd);
        [DllImport("libc", SetLastError = true)] static extern int unlockpt(int fd);
        [DllImport("libc", SetLastError = true)] static extern IntPtr ptsname(int fd);
        [DllImport("libc", SetLastError = true)] static extern int open(string path, int flags);
        [DllImport("libc", SetLastError = true)] static extern int close(int fd);
        [DllImport("libc", SetLastError = true)] static extern int symlink(string target, string link);
        [DllImport("libc", SetLastError = true)] static extern int poll([In, Out] PollFd[] fds, uint count, int timeout);
        [DllImport("libc", SetLastError = true)] static extern IntPtr read(int fd, byte[] buffer, IntPtr count);
        [DllImport("libc", SetLastError = true)] static extern IntPtr write(int fd, byte[] buffer, IntPtr count);
    }
}
