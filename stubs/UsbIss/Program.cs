// Stand-in for the USB-ISS USB-to-SPI adapter and the OPC-R1 sensor behind it: a plain program
// that opens a pseudo-terminal, links /dev/ttyUSB<N> and ./COM<N> to it and answers the bytes
// that OPC3 sends, keeping the sensor's state. It ends, removing the links, when its standard
// input closes.
// Usage: mono UsbIssStandIn.exe N [--bad-crc K | --no-sensor | --mute C K]
//   --bad-crc K: the K-th histogram read gets a wrong checksum; --no-sensor: only the adapter answers;
//   --mute C K: the data phase of the K-th sensor command C (hex) gets no answer.
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace UsbIssStandIn
{
    static class Program
    {
        [DllImport("libc", SetLastError = true)] static extern int posix_openpt(int flags);
        [DllImport("libc", SetLastError = true)] static extern int grantpt(int fd);
        [DllImport("libc", SetLastError = true)] static extern int unlockpt(int fd);
        [DllImport("libc", SetLastError = true)] static extern IntPtr ptsname(int fd);
        [DllImport("libc", SetLastError = true)] static extern int read(int fd, byte[] buffer, IntPtr count);
        [DllImport("libc", SetLastError = true)] static extern int write(int fd, byte[] buffer, IntPtr count);
        [DllImport("libc", SetLastError = true)] static extern int tcgetattr(int fd, byte[] termios);
        [DllImport("libc", SetLastError = true)] static extern int tcsetattr(int fd, int action, byte[] termios);
        [DllImport("libc")] static extern void cfmakeraw(byte[] termios);
        [DllImport("libc", SetLastError = true)] static extern int symlink(string target, string link);
        [DllImport("libc")] static extern int unlink(string path);

        static int Main(string[] args)
        {
            int number = int.Parse(args[0]);
            int badHistogram = args.Length > 2 && args[1] == "--bad-crc" ? int.Parse(args[2]) : 0;
            int master = posix_openpt(2 | 0x100); // O_RDWR | O_NOCTTY
            if (master < 0 || grantpt(master) != 0 || unlockpt(master) != 0)
            {
                Console.Error.WriteLine("No pseudo-terminal: errno " + Marshal.GetLastWin32Error());
                return 1;
            }
            byte[] termios = new byte[256];
            tcgetattr(master, termios);
            cfmakeraw(termios);
            tcsetattr(master, 0, termios);
            string slave = Marshal.PtrToStringAnsi(ptsname(master));
            string[] links = { "/dev/ttyUSB" + number, Path.Combine(Environment.CurrentDirectory, "COM" + number) };
            foreach (string link in links)
            {
                unlink(link);
                if (symlink(slave, link) != 0)
                    Console.Error.WriteLine("Cannot link " + link + ": errno " + Marshal.GetLastWin32Error());
            }
            Console.WriteLine("USB-ISS stand-in on " + slave + " as COM" + number);

            int mute = Array.IndexOf(args, "--mute");
            Device device = new Device(badHistogram, args.Contains("--no-sensor"),
                mute > 0 ? Convert.ToByte(args[mute + 1], 16) : (byte)0, mute > 0 ? int.Parse(args[mute + 2]) : 0);
            new Thread(() =>
            {
                byte[] frame = new byte[1024];
                while (true)
                {
                    int count = read(master, frame, (IntPtr)frame.Length);
                    if (count <= 0)
                    {
                        // EIO while the program has its side of the pty closed.
                        Thread.Sleep(20);
                        continue;
                    }
                    byte[] reply = device.Answer(frame, count);
                    if (reply.Length > 0)
                        write(master, reply, (IntPtr)reply.Length);
                }
            }) { IsBackground = true }.Start();

            Console.In.ReadToEnd();
            foreach (string link in links)
                unlink(link);
            return 0;
        }
    }
}
