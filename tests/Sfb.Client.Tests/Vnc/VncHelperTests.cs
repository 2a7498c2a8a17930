/*
 * Tests VncHelper against the shared Xvnc server of the Xvnc collection and against a scripted
 * server on a loopback TcpListener that plays the RFB handshake byte by byte. Client builds a
 * direct-connection helper whose Connected and Disconnected events set the given wait handles, and
 * VncProxyTests reuses it for gateway connections. Send and Read let the scripted tests write
 * server messages and read the client's replies in lockstep, so each Read also checks that the
 * client sent what the protocol expects at that point.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Input;
using System.Windows.Threading;
using Sfb.Shared.RfbUtil;
using Sfb.Shared.VncProxy;
using Xunit;

namespace Sfb.Client.Tests.Vnc
{
    [Collection("Xvnc")]
    public class VncHelperTests
    {
        private readonly XvncServer xvnc;

        public VncHelperTests(XvncServer xvnc)
        {
            this.xvnc = xvnc;
        }

        /// <summary>
        /// Makes a client for a direct connection that counts its Connected and Disconnected events.
        /// </summary>
        internal static VncHelper Client(int port, string password, ManualResetEventSlim connected, ManualResetEventSlim disconnected)
        {
            var vnc = new VncHelper { FrameBufferModel = null };
            vnc.Connected += (s, e) => connected.Set();
            vnc.Disconnected += (s, e) => disconnected.Set();
            var p = vnc.ConnectionProperties;
            p.ServerAddress = "localhost";
            p.ServerPort = (ushort)port;
            p.ServerPassword = password;
            // The shared flag is sent in ClientInit; the scripted test reads it back as 1.
            p.IsShared = true;
            p.Encoding = EncodingType.Zlib;
            return vnc;
        }

        [Fact]
        public void ConnectsWithThePasswordAndReceivesTheScreen()
        {
            var connected = new ManualResetEventSlim();
            var disconnected = new ManualResetEventSlim();
            var vnc = Client(this.xvnc.Port, XvncServer.Password, connected, disconnected);
            vnc.Connect();

            Assert.True(connected.Wait(10000));
            Assert.True(vnc.IsConnected);
            Assert.Equal(XvncServer.Width, vnc.FrameBufferWidth);
            Assert.Equal(XvncServer.Height, vnc.FrameBufferHeight);
            // Connected can fire before any screen data, so this waits separately for the first
            // decoded update.
            Assert.True(SpinWait.SpinUntil(() => vnc.UpdateCount > 0, 10000));

            vnc.Disconnect();
            // Checked without waiting: Disconnected must already have fired when Disconnect
            // returns.
            Assert.True(disconnected.IsSet);
            Assert.False(vnc.IsConnected);
        }

        [Fact]
        public void WrongPasswordNeverConnects()
        {
            var connected = new ManualResetEventSlim();
            var disconnected = new ManualResetEventSlim();
            var vnc = Client(this.xvnc.Port, "wrong", connected, disconnected);
            vnc.Connect();

            // A refused password ends in Disconnected only; Connected is never raised.
            Assert.True(disconnected.Wait(10000));
            Assert.False(connected.IsSet);
            Assert.False(vnc.IsConnected);
        }

        [Fact]
        public void AltTabReachesTheServerAndTheConnectionStays()
        {
            var connected = new ManualResetEventSlim();
            var disconnected = new ManualResetEventSlim();
            var vnc = Client(this.xvnc.Port, XvncServer.Password, connected, disconnected);
            vnc.Connect();
            Assert.True(connected.Wait(10000));

            // WPF reports Alt held with another key as Key.System, so this is Alt down, Tab down,
            // Tab up, Alt up.
            vnc.SendKeyBoardEvent(true, Key.System);
            vnc.SendKeyBoardEvent(true, Key.Tab);
            vnc.SendKeyBoardEvent(false, Key.Tab);
            vnc.SendKeyBoardEvent(false, Key.System);

            // No disconnect within a second means the server accepted the key events.
            Assert.False(disconnected.Wait(1000));
            Assert.True(vnc.IsConnected);
            vnc.Disconnect();
        }

        [Fact]
        public void ZlibRectanglesShareOneStreamAndTheConfiguredEncodingComesFirst()
        {
            // Port 0 lets the OS pick a free port, read back from LocalEndpoint below.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // No password: the scripted server offers only security type 1, which needs none.
            var vnc = Client(((IPEndPoint)listener.LocalEndpoint).Port, null, new ManualResetEventSlim(), new ManualResetEventSlim());
            vnc.Connect();
            using (var server = listener.AcceptTcpClient())
            {
                var s = server.GetStream();
                // Server version, then the client's 12-byte version reply, then a list of one
                // security type (1) that the client must choose back.
                Send(s, Encoding.ASCII.GetBytes("RFB 003.008\n"));
                Read(s, 12);
                Send(s, new byte[] { 1, 1 });
                Assert.Equal(1, Read(s, 1)[0]);
                // Four zero bytes are a successful SecurityResult; the client then sends
                // ClientInit with its shared flag set.
                Send(s, new byte[4]);
                Assert.Equal(1, Read(s, 1)[0]);
                // ServerInit for a 4 by 2 screen, followed by a 16-byte pixel format and a zero
                // name length; the client answers with a 20-byte SetPixelFormat.
                Send(s, new byte[] { 0, 4, 0, 2 }.Concat(new byte[20]).ToArray());
                Read(s, 20);
                // The inner Read takes the SetEncodings header, whose last byte is the low byte of
                // the count, enough for fewer than 256 encodings; each encoding is a big-endian
                // 32-bit value and the configured zlib (6) must come first.
                var encodings = Read(s, 4 * Read(s, 4)[3]);
                Assert.Equal(new[] { 6, 1, 0, -239 }, Enumerable.Range(0, encodings.Length / 4).Select(i => (encodings[4 * i] << 24) | (encodings[(4 * i) + 1] << 16) | (encodings[(4 * i) + 2] << 8) | encodings[(4 * i) + 3]));
                // The client's first 10-byte FramebufferUpdateRequest.
                Read(s, 10);

                // One zlib stream: row 0 is a stored block after the header, row 1 a fixed-Huffman block that copies
                // row 0 (length 16, distance 16), which only an inflater kept from row 0 can resolve.
                var payloads = new[]
                {
                    new byte[] { 0x78, 0x01, 0, 16, 0, 0xEF, 0xFF }.Concat(Enumerable.Range(0, 16).Select(i => (byte)i)).ToArray(),
                    new byte[] { 0x43, 0xE7, 0x03, 0x00 },
                };
                for (var row = 0; row < 2; row++)
                {
                    var length = payloads[row].Length;
                    // A FramebufferUpdate with one 4 by 1 rectangle at y = row in zlib encoding,
                    // its payload length as 4 big-endian bytes, then the payload.
                    Send(s, new byte[] { 0, 0, 0, 1, 0, 0, 0, (byte)row, 0, 4, 0, 1, 0, 0, 0, 6, 0, 0, (byte)(length >> 8), (byte)length }.Concat(payloads[row]).ToArray());
                    // The client asks again (message type 3) only after handling the rectangle, so
                    // this read also waits for that.
                    Assert.Equal(3, Read(s, 10)[0]);
                }

                // Both rows counted means the second block resolved against the first, which needs
                // one inflater kept across rectangles.
                Assert.Equal(2, vnc.UpdateCount);
                Assert.True(vnc.IsConnected);
                vnc.Disconnect();
            }

            listener.Stop();
        }

        [Fact]
        public void DroppedLinkIsReportedOnTheDispatcherThatMadeTheClient()
        {
            // The handlers of Disconnected (the automatic reconnect) change windows, so they must run on the UI thread.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var reported = new ManualResetEventSlim();
            Thread reportedOn = null;
            var ui = new Thread(() =>
            {
                var dispatcher = Dispatcher.CurrentDispatcher; // made before the client, as on the UI thread
                var vnc = Client(((IPEndPoint)listener.LocalEndpoint).Port, null, new ManualResetEventSlim(), new ManualResetEventSlim());
                vnc.Disconnected += (s, e) =>
                {
                    reportedOn = Thread.CurrentThread;
                    reported.Set();
                };
                vnc.Connect();
                // Dispatcher.Run pumps this thread so work posted to its dispatcher can run;
                // IsBackground lets the process end while it still pumps.
                Dispatcher.Run();
            }) { IsBackground = true };
            ui.Start();

            // Accepting and closing at once drops the link during the handshake, which raises
            // Disconnected.
            listener.AcceptTcpClient().Close();
            Assert.True(reported.Wait(10000));
            // The handler ran on the thread that made the client, not on the socket thread.
            Assert.Same(ui, reportedOn);
            listener.Stop();
        }

        private static void Send(Stream stream, byte[] bytes)
        {
            stream.Write(bytes, 0, bytes.Length);
        }

        private static byte[] Read(Stream stream, int count)
        {
            var buffer = new byte[count];
            // Stream.Read may return fewer bytes than asked, so this loops until count; 0 means
            // the client closed.
            for (var read = 0; read < count;)
            {
                var n = stream.Read(buffer, read, count - read);
                Assert.True(n > 0, "the client closed the connection");
                read += n;
            }

            return buffer;
        }
    }
}
