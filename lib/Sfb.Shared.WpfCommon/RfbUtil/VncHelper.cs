using System;
using System.IO;
using System.IO.Compression;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows.Input;
using System.Windows.Threading;
using Sfb.Shared.Logging;
using Sfb.Shared.VncProxy;

namespace Sfb.Shared.RfbUtil
{
    /// <summary>
    /// An RFB 3.8 (VNC) client. It connects to the server directly or through the gateway, keeps the remote screen in a
    /// 32-bit frame buffer shown by <see cref="FrameBufferModel"/>, and sends keys and the presenter's mouse to the server.
    /// The connection runs on a background thread, where <see cref="Connected"/> is raised; <see cref="Disconnected"/> is raised on
    /// the dispatcher of the thread that created the client (the UI thread), as its handlers change the windows.
    /// </summary>
    public class VncHelper : IDisposable
    {
        private const int CursorPseudoEncoding = -239;

        private readonly Log log = Log.GetLog<VncHelper>();

        private readonly object sync = new object();

        private readonly object writeSync = new object();

        /// <summary>The dispatcher of the creating thread; <c>null</c> where that thread has none.</summary>
        private readonly Dispatcher dispatcher = Dispatcher.FromThread(Thread.CurrentThread);

        /// <summary>The socket of the current connection; replaced by Connect, cleared by Disconnect.</summary>
        private TcpClient tcp;

        private Stream output;

        private bool shift;

        /// <summary>
        /// Initializes a new instance of the <see cref="VncHelper"/> class.
        /// </summary>
        public VncHelper()
        {
            this.ConnectionProperties = new ConnectionProperties();
        }

        /// <summary>
        /// Occurs when the session with the server is up (after the handshake).
        /// </summary>
        public event EventHandler Connected;

        /// <summary>
        /// Occurs when a connection ends: by <see cref="Disconnect"/>, a dropped link, or a failed connection attempt.
        /// </summary>
        public event EventHandler Disconnected;

        /// <summary>
        /// Gets or sets the view model that shows the screen; without one the protocol runs and nothing is shown.
        /// </summary>
        public IFrameBufferViewModel FrameBufferModel { get; set; }

        /// <summary>
        /// Gets where and how <see cref="Connect"/> connects.
        /// </summary>
        public ConnectionProperties ConnectionProperties { get; }

        /// <summary>
        /// Gets a value indicating whether a session with the server is up.
        /// </summary>
        public bool IsConnected { get; private set; }

        /// <summary>
        /// Gets the width of the remote screen, as the server announced it.
        /// </summary>
        public int FrameBufferWidth { get; private set; }

        /// <summary>
        /// Gets the height of the remote screen, as the server announced it.
        /// </summary>
        public int FrameBufferHeight { get; private set; }

        /// <summary>
        /// Gets the number of screen updates received on the current connection.
        /// </summary>
        public int UpdateCount { get; private set; }

        /// <summary>
        /// Connects with the current <see cref="ConnectionProperties"/> on a background thread; a running connection is
        /// dropped first without raising <see cref="Disconnected"/>.
        /// </summary>
        public void Connect()
        {
            var client = new TcpClient { NoDelay = true };
            TcpClient old;
            lock (this.sync)
            {
                old = this.tcp;
                this.tcp = client;
                this.output = null;
                this.IsConnected = false;
            }

            old?.Close();
            new Thread(() => this.Run(client)) { IsBackground = true, Name = "VncHelper" }.Start();
        }

        /// <summary>
        /// Closes the connection and raises <see cref="Disconnected"/> if there was one.
        /// </summary>
        public void Disconnect()
        {
            TcpClient client;
            lock (this.sync)
            {
                client = this.tcp;
                this.tcp = null;
                this.output = null;
                this.IsConnected = false;
            }

            if (client != null)
            {
                client.Close();
                this.OnDisconnected();
            }
        }

        /// <summary>
        /// Closes the connection.
        /// </summary>
        public void Dispose()
        {
            this.Disconnect();
        }

        /// <summary>
        /// Sends a key press or release. <see cref="Key.System"/> is Alt; a key that types a character and is not a letter sends
        /// that character's keysym (on Windows); keys without an X keysym are not sent.
        /// </summary>
        /// <param name="pressed"><c>true</c> for a press, <c>false</c> for a release.</param>
        /// <param name="key">The key.</param>
        public void SendKeyBoardEvent(bool pressed, Key key)
        {
            if (key == Key.LeftShift || key == Key.RightShift)
            {
                this.shift = pressed;
            }

            var keySym = KeySym(key, this.shift);
            if (keySym != 0)
            {
                this.Send(new byte[] { 4, (byte)(pressed ? 1 : 0), 0, 0, (byte)(keySym >> 24), (byte)(keySym >> 16), (byte)(keySym >> 8), (byte)keySym });
            }
        }

        /// <summary>
        /// Sends the pointer position and the pressed buttons (1 left, 2 middle, 4 right, 8/16 wheel up/down).
        /// </summary>
        /// <param name="x">The x position on the remote screen.</param>
        /// <param name="y">The y position on the remote screen.</param>
        /// <param name="buttons">The button mask.</param>
        internal void SendPointerEvent(int x, int y, int buttons)
        {
            this.Send(new byte[] { 5, (byte)buttons, (byte)(x >> 8), (byte)x, (byte)(y >> 8), (byte)y });
        }

        private static uint KeySym(Key key, bool shift)
        {
            if (key >= Key.A && key <= Key.Z)
            {
                return (uint)((shift ? 'A' : 'a') + (key - Key.A));
            }

            if (key >= Key.D0 && key <= Key.D9)
            {
                return OnWindows ? TypedKeySym(key, shift) : (uint)('0' + (key - Key.D0));
            }

            if (key >= Key.NumPad0 && key <= Key.NumPad9)
            {
                return (uint)(0xFFB0 + (key - Key.NumPad0));
            }

            if (key >= Key.F1 && key <= Key.F24)
            {
                return (uint)(0xFFBE + (key - Key.F1));
            }

            switch (key)
            {
                case Key.System:
                case Key.LeftAlt: return 0xFFE9;
                case Key.RightAlt: return 0xFFEA;
                case Key.LeftShift: return 0xFFE1;
                case Key.RightShift: return 0xFFE2;
                case Key.LeftCtrl: return 0xFFE3;
                case Key.RightCtrl: return 0xFFE4;
                case Key.LWin: return 0xFFEB;
                case Key.RWin: return 0xFFEC;
                case Key.CapsLock: return 0xFFE5;
                case Key.Back: return 0xFF08;
                case Key.Tab: return 0xFF09;
                case Key.Return: return 0xFF0D;
                case Key.Escape: return 0xFF1B;
                case Key.Space: return 0x20;
                case Key.Insert: return 0xFF63;
                case Key.Delete: return 0xFFFF;
                case Key.Home: return 0xFF50;
                case Key.End: return 0xFF57;
                case Key.PageUp: return 0xFF55;
                case Key.PageDown: return 0xFF56;
                case Key.Left: return 0xFF51;
                case Key.Up: return 0xFF52;
                case Key.Right: return 0xFF53;
                case Key.Down: return 0xFF54;
                case Key.Multiply: return 0xFFAA;
                case Key.Add: return 0xFFAB;
                case Key.Subtract: return 0xFFAD;
                case Key.Decimal: return 0xFFAE;
                case Key.Divide: return 0xFFAF;
                default: return OnWindows ? TypedKeySym(key, shift) : 0;
            }
        }

        private static bool OnWindows => Environment.OSVersion.Platform == PlatformID.Win32NT;

        /// <summary>
        /// The keysym of the character a key types with the keyboard layout in use and the shift state (a Latin-1 character is
        /// its own keysym, another one 0x01000000 plus its code point); 0 for a key that types no single character.
        /// </summary>
        private static uint TypedKeySym(Key key, bool shift)
        {
            var keyState = new byte[256];
            keyState[0x10] = (byte)(shift ? 0x80 : 0);
            var text = new StringBuilder(4);

            // Flag 4: leave the keyboard state (a pending dead key) as it is.
            if (ToUnicodeEx((uint)KeyInterop.VirtualKeyFromKey(key), 0, keyState, text, text.Capacity, 4, GetKeyboardLayout(0)) != 1)
            {
                return 0;
            }

            return text[0] < 0x100 ? text[0] : 0x01000000u + text[0];
        }

        [DllImport("user32.dll")]
        private static extern IntPtr GetKeyboardLayout(uint threadId);

        [DllImport("user32.dll")]
        private static extern int ToUnicodeEx(uint virtualKey, uint scanCode, byte[] keyState, [Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder text, int textSize, uint flags, IntPtr layout);

        /// <summary>
        /// The VNC authentication answer: the challenge DES-encrypted with the password (8 bytes, each bit-reversed) as key.
        /// </summary>
        private static byte[] VncAuthResponse(byte[] challenge, string password)
        {
            var key = new byte[8];
            var bytes = Encoding.ASCII.GetBytes(password ?? string.Empty);
            for (var i = 0; i < key.Length && i < bytes.Length; i++)
            {
                var b = bytes[i];
                for (var bit = 0; bit < 8; bit++)
                {
                    key[i] |= (byte)(((b >> bit) & 1) << (7 - bit));
                }
            }

            using (var des = DES.Create())
            {
                des.Mode = CipherMode.ECB;
                des.Padding = PaddingMode.None;
                using (var encryptor = des.CreateEncryptor(key, new byte[8]))
                {
                    return encryptor.TransformFinalBlock(challenge, 0, challenge.Length);
                }
            }
        }

        private static void ReadFully(Stream input, byte[] buffer, int offset, int count)
        {
            while (count > 0)
            {
                var read = input.Read(buffer, offset, count);
                if (read <= 0)
                {
                    throw new EndOfStreamException("The server closed the connection");
                }

                offset += read;
                count -= read;
            }
        }

        private static byte[] Read(Stream input, int count)
        {
            var buffer = new byte[count];
            ReadFully(input, buffer, 0, count);
            return buffer;
        }

        private static int ReadU16(Stream input)
        {
            var b = Read(input, 2);
            return (b[0] << 8) | b[1];
        }

        private static int ReadS32(Stream input)
        {
            var b = Read(input, 4);
            return (b[0] << 24) | (b[1] << 16) | (b[2] << 8) | b[3];
        }

        private static string ReadString(Stream input)
        {
            return Encoding.UTF8.GetString(Read(input, ReadS32(input)));
        }

        private static byte[] UpdateRequest(bool incremental, int width, int height)
        {
            return new byte[] { 3, (byte)(incremental ? 1 : 0), 0, 0, 0, 0, (byte)(width >> 8), (byte)width, (byte)(height >> 8), (byte)height };
        }

        private void Send(byte[] message)
        {
            this.Write(this.output, message);
        }

        private void Write(Stream stream, byte[] message)
        {
            lock (this.writeSync)
            {
                try
                {
                    stream?.Write(message, 0, message.Length);
                }
                catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException)
                {
                    // A dropped link ends the reading thread, which reports it.
                }
            }
        }

        /// <summary>
        /// Raises <see cref="Disconnected"/> on the creating thread's dispatcher, at once when called there or without one.
        /// </summary>
        private void OnDisconnected()
        {
            if (this.dispatcher == null || this.dispatcher.CheckAccess())
            {
                this.Disconnected?.Invoke(this, EventArgs.Empty);
            }
            else
            {
                this.dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => this.Disconnected?.Invoke(this, EventArgs.Empty)));
            }
        }

        private void Run(TcpClient client)
        {
            object display = null;
            try
            {
                var p = this.ConnectionProperties;
                var repeater = p.IsUsingRepeater;
                client.Connect(repeater ? p.GatewayHost : p.ServerAddress, repeater ? p.GatewayPort : p.ServerPort);
                var net = client.GetStream();
                var input = new BufferedStream(net, 1 << 16);
                if (repeater)
                {
                    var id = new byte[250];
                    Encoding.ASCII.GetBytes("ID:" + p.AuthToken, 0, 3 + (p.AuthToken ?? string.Empty).Length, id, 0);
                    net.Write(id, 0, id.Length);
                }

                var pixels = this.Handshake(input, net, p);
                lock (this.sync)
                {
                    if (this.tcp != client)
                    {
                        return;
                    }

                    this.output = net;
                    this.IsConnected = true;
                }

                if (this.FrameBufferModel != null)
                {
                    display = this.CreateDisplay(this.FrameBufferModel, this.FrameBufferWidth, this.FrameBufferHeight);
                }

                this.log.Debug($"Connected to {client.Client.RemoteEndPoint}, screen {this.FrameBufferWidth}x{this.FrameBufferHeight}");
                this.Connected?.Invoke(this, EventArgs.Empty);
                this.ReadMessages(input, net, pixels, display);
            }
            catch (Exception ex)
            {
                this.log.Warn($"VNC connection ended: {ex.GetType().Name}: {ex.Message}");
            }
            finally
            {
                if (display != null)
                {
                    CloseDisplay(display);
                }

                bool current;
                lock (this.sync)
                {
                    current = this.tcp == client;
                    if (current)
                    {
                        this.tcp = null;
                        this.output = null;
                        this.IsConnected = false;
                    }
                }

                client.Close();
                if (current)
                {
                    this.OnDisconnected();
                }
            }
        }

        /// <summary>
        /// Version, security, ClientInit and ServerInit, then the pixel format, the encodings and the first update request.
        /// </summary>
        /// <returns>The frame buffer (4 bytes a pixel: blue, green, red, unused).</returns>
        private byte[] Handshake(Stream input, Stream net, ConnectionProperties p)
        {
            Read(input, 12);
            net.Write(Encoding.ASCII.GetBytes("RFB 003.008\n"), 0, 12);

            var types = Read(input, input.ReadByte());
            if (types.Length == 0)
            {
                throw new IOException("The server refused the connection: " + ReadString(input));
            }

            var type = Array.IndexOf(types, (byte)1) >= 0 ? (byte)1 : Array.IndexOf(types, (byte)2) >= 0 ? (byte)2 : throw new IOException("No supported security type");
            net.WriteByte(type);
            if (type == 2)
            {
                var answer = VncAuthResponse(Read(input, 16), p.ServerPassword);
                net.Write(answer, 0, answer.Length);
            }

            if (ReadS32(input) != 0)
            {
                throw new IOException("Authentication failed: " + ReadString(input));
            }

            net.WriteByte((byte)(p.IsShared ? 1 : 0));
            this.FrameBufferWidth = ReadU16(input);
            this.FrameBufferHeight = ReadU16(input);
            this.UpdateCount = 0;
            Read(input, 16);
            ReadString(input);

            // 32 bits a pixel, depth 24, little endian, true colour, 8 bits a colour: red at 16, green at 8, blue at 0.
            net.Write(new byte[] { 0, 0, 0, 0, 32, 24, 0, 1, 0, 255, 0, 255, 0, 255, 16, 8, 0, 0, 0, 0 }, 0, 20);

            var encodings = new System.Collections.Generic.List<int>();
            if (p.Encoding == EncodingType.Raw || p.Encoding == EncodingType.CopyRect || p.Encoding == EncodingType.Zlib)
            {
                encodings.Add(p.Encoding);
            }

            foreach (var encoding in new[] { EncodingType.Zlib, EncodingType.CopyRect, EncodingType.Raw })
            {
                if (!encodings.Contains(encoding))
                {
                    encodings.Add(encoding);
                }
            }

            if (!p.UseCursorRemotely)
            {
                encodings.Add(CursorPseudoEncoding);
            }

            var message = new byte[4 + (4 * encodings.Count)];
            message[0] = 2;
            message[3] = (byte)encodings.Count;
            for (var i = 0; i < encodings.Count; i++)
            {
                var e = encodings[i];
                message[4 + (4 * i)] = (byte)(e >> 24);
                message[5 + (4 * i)] = (byte)(e >> 16);
                message[6 + (4 * i)] = (byte)(e >> 8);
                message[7 + (4 * i)] = (byte)e;
            }

            net.Write(message, 0, message.Length);
            net.Write(UpdateRequest(false, this.FrameBufferWidth, this.FrameBufferHeight), 0, 10);
            return new byte[this.FrameBufferWidth * this.FrameBufferHeight * 4];
        }

        /// <summary>
        /// Reads the server's messages until the connection ends; after each screen update the next one is requested.
        /// </summary>
        private void ReadMessages(Stream input, Stream net, byte[] pixels, object display)
        {
            int width = this.FrameBufferWidth, height = this.FrameBufferHeight;
            var compressed = new MemoryStream();
            DeflateStream inflater = null;
            while (true)
            {
                var type = input.ReadByte();
                if (type == 2)
                {
                    continue; // bell
                }

                if (type == 3)
                {
                    Read(input, 3);
                    Read(input, ReadS32(input)); // cut text
                    continue;
                }

                if (type != 0)
                {
                    throw new IOException(type < 0 ? "The server closed the connection" : "Unsupported server message " + type);
                }

                Read(input, 1);
                int rects = ReadU16(input), top = height, bottom = 0;
                for (var r = 0; r < rects; r++)
                {
                    int x = ReadU16(input), y = ReadU16(input), w = ReadU16(input), h = ReadU16(input), encoding = ReadS32(input);
                    if (encoding == CursorPseudoEncoding)
                    {
                        // The shape of the remote cursor; the presenter shows its own cursor.
                        Read(input, (w * h * 4) + ((w + 7) / 8 * h));
                        continue;
                    }

                    if (encoding == EncodingType.Raw)
                    {
                        for (var row = 0; row < h; row++)
                        {
                            ReadFully(input, pixels, (((y + row) * width) + x) * 4, w * 4);
                        }
                    }
                    else if (encoding == EncodingType.CopyRect)
                    {
                        int sx = ReadU16(input), sy = ReadU16(input);
                        for (var i = 0; i < h; i++)
                        {
                            var row = sy < y ? h - 1 - i : i;
                            Array.Copy(pixels, (((sy + row) * width) + sx) * 4, pixels, (((y + row) * width) + x) * 4, w * 4);
                        }
                    }
                    else if (encoding == EncodingType.Zlib)
                    {
                        // One zlib stream runs through the whole connection; its 2-byte header comes with the first rectangle.
                        var data = Read(input, ReadS32(input));
                        var skip = inflater == null ? 2 : 0;
                        var rest = (int)(compressed.Length - compressed.Position);
                        Buffer.BlockCopy(compressed.GetBuffer(), (int)compressed.Position, compressed.GetBuffer(), 0, rest);
                        compressed.SetLength(rest);
                        compressed.Position = rest;
                        compressed.Write(data, skip, data.Length - skip);
                        compressed.Position = 0;
                        inflater = inflater ?? new DeflateStream(compressed, CompressionMode.Decompress, true);
                        for (var row = 0; row < h; row++)
                        {
                            ReadFully(inflater, pixels, (((y + row) * width) + x) * 4, w * 4);
                        }
                    }
                    else
                    {
                        throw new IOException("Unsupported encoding " + encoding);
                    }

                    top = Math.Min(top, y);
                    bottom = Math.Max(bottom, y + h);
                }

                this.UpdateCount++;
                if (display != null && bottom > top)
                {
                    ShowRows(display, pixels, top, bottom);
                }

                this.Write(net, UpdateRequest(true, width, height));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private object CreateDisplay(IFrameBufferViewModel model, int width, int height)
        {
            return new FrameBufferDisplay(this, model, width, height);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ShowRows(object display, byte[] pixels, int top, int bottom)
        {
            ((FrameBufferDisplay)display).ShowRows(pixels, top, bottom);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void CloseDisplay(object display)
        {
            ((FrameBufferDisplay)display).Close();
        }
    }
}
