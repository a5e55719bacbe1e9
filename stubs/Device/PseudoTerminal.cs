// Tracker stand-in (the device is not rebuilt): a pseudo-terminal whose slave side is linked as
// COM<n> in the working folder, so that a serial port named "COM<n>" reaches its master side.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace DeviceStandIn
{
    /// <summary>
    /// A pseudo-terminal linked as COM&lt;n&gt;; on its own, a port where no device answers. The
    /// slave side stays open here, in raw mode, so a client may close and reopen the port.
    /// </summary>
    public sealed class PseudoTerminal : IDisposable
    {
        private const int ReadWrite = 0x2, NoControllingTty = 0x100, NonBlocking = 0x800;
        private int _master;
        private readonly int _slave;

        private PseudoTerminal(int master, int slave, string slavePath, string linkPath)
        {
            _master = master;
            _slave = slave;
            SlavePath = slavePath;
            LinkPath = linkPath;
        }

        /// <summary>E.g. /dev/pts/3.</summary>
        public string SlavePath { get; }

        /// <summary>The full path of COM&lt;n&gt;.</summary>
        public string LinkPath { get; }

        /// <summary>Opens one and links COM&lt;portNumber&gt; ("7" or "COM7") in the current folder, replacing a stale link.</summary>
        public static PseudoTerminal Open(string portNumber)
        {
            string name = portNumber.StartsWith("COM", StringComparison.OrdinalIgnoreCase) ? portNumber.Substring(3) : portNumber;
            string linkPath = Path.Combine(Directory.GetCurrentDirectory(), "COM" + name);
            int master = Check(posix_openpt(ReadWrite | NoControllingTty | NonBlocking), "posix_openpt");
            int slave = -1;
            try
            {
                Check(grantpt(master), "grantpt");
                Check(unlockpt(master), "unlockpt");
                var buffer = new byte[256];
                Check(-ptsname_r(master, buffer, (nuint)buffer.Length), "ptsname_r");
                string slavePath = Encoding.ASCII.GetString(buffer, 0, Array.IndexOf(buffer, (byte)0));
                slave = Check(open(slavePath, ReadWrite | NoControllingTty), "open " + slavePath);
                var termios = new byte[256];
                Check(tcgetattr(slave, termios), "tcgetattr");
                cfmakeraw(termios);
                Check(tcsetattr(slave, 0, termios), "tcsetattr");
                var existing = new FileInfo(linkPath);
                if (existing.LinkTarget != null)
                {
                    existing.Delete();
                }
                File.CreateSymbolicLink(linkPath, slavePath);
                return new PseudoTerminal(master, slave, slavePath, linkPath);
            }
            catch
            {
                close(slave);
                close(master);
                throw;
            }
        }

        /// <summary>Reads what the client wrote; 0 when nothing came within the timeout.</summary>
        public int Read(byte[] buffer, int timeoutMs) =>
            Poll(1, timeoutMs) ? Math.Max(0, (int)read(_master, buffer, (nuint)buffer.Length)) : 0;

        /// <summary>Writes all bytes for the client; false when they did not fit within the timeout.</summary>
        public bool Write(byte[] bytes, int timeoutMs = 2000)
        {
            for (int offset = 0; offset < bytes.Length;)
            {
                if (!Poll(4, timeoutMs))
                {
                    return false;
                }
                offset += Math.Max(0, (int)write(_master, bytes[offset..], (nuint)(bytes.Length - offset)));
            }
            return true;
        }

        /// <summary>Removes the link (when it is still this terminal's) and closes both sides.</summary>
        public void Dispose()
        {
            if (_master < 0)
            {
                return;
            }
            var link = new FileInfo(LinkPath);
            if (link.LinkTarget == SlavePath)
            {
                link.Delete();
            }
            close(_slave);
            close(_master);
            _master = -1;
        }

        private bool Poll(short events, int timeoutMs)
        {
            var fd = new PollFd { Fd = _master, Events = events };
            return _master >= 0 && poll(ref fd, 1, timeoutMs) > 0 && (fd.Revents & events) != 0;
        }

        private static int Check(int result, string call) =>
            result >= 0 ? result : throw new IOException(call + " failed, errno " + Marshal.GetLastPInvokeError());

        private struct PollFd
        {
            public int Fd;
            public short Events;
            public short Revents;
        }

        [DllImport("libc", SetLastError = true)] private static extern int posix_openpt(int flags);
        [DllImport("libc", SetLastError = true)] private static extern int grantpt(int fd);
        [DllImport("libc", SetLastError = true)] private static extern int unlockpt(int fd);
        [DllImport("libc")] private static extern int ptsname_r(int fd, byte[] buffer, nuint length);
        [DllImport("libc", SetLastError = true)] private static extern int open([MarshalAs(UnmanagedType.LPUTF8Str)] string path, int flags);
        [DllImport("libc")] private static extern int close(int fd);
        [DllImport("libc")] private static extern nint read(int fd, byte[] buffer, nuint count);
        [DllImport("libc")] private static extern nint write(int fd, byte[] buffer, nuint count);
        [DllImport("libc")] private static extern int poll(ref PollFd fds, nuint count, int timeoutMs);
        [DllImport("libc", SetLastError = true)] private static extern int tcgetattr(int fd, byte[] termios);
        [DllImport("libc")] private static extern void cfmakeraw(byte[] termios);
        [DllImport("libc", SetLastError = true)] private static extern int tcsetattr(int fd, int optionalActions, byte[] termios);
    }
}
