/*
 * Shows a remote screen in WPF and sends the local input back to it. The constructor creates an
 * unnamed memory section of width × height × 4 bytes, maps it, and builds a Bgr32 bitmap over it
 * on the presenter's dispatcher; it then binds that bitmap to the presenter and hooks up its mouse
 * and key handlers. ShowRows can be called from any thread: it copies rows into the mapped view
 * and keeps at most one refresh queued at a time. Close unhooks the input and releases the
 * mapping.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;

namespace Sfb.Shared.RfbUtil
{
    /// <summary>
    /// Shows the frame buffer of a <see cref="VncHelper"/> on its model's presenter: an InteropBitmap over a memory section,
    /// refreshed after each update, and the presenter's mouse and keys sent to the server.
    /// </summary>
    internal sealed class FrameBufferDisplay
    {
        private readonly VncHelper helper;

        private readonly IFrameBufferViewModel model;

        private readonly Image presenter;

        private readonly int width;

        private readonly int height;

        private readonly IntPtr section;

        private readonly IntPtr view;

        private int refreshPending;

        /// <summary>
        /// Initializes a new instance of the <see cref="FrameBufferDisplay"/> class: creates the section and, on the
        /// presenter's dispatcher, the bitmap shown by the presenter.
        /// </summary>
        public FrameBufferDisplay(VncHelper helper, IFrameBufferViewModel model, int width, int height)
        {
            this.helper = helper;
            this.model = model;
            this.presenter = model.FrameBufferPresenter;
            this.width = width;
            this.height = height;
            // Four bytes per pixel matches Bgr32 and the stride of width * 4. For example, 1024 ×
            // 768 gives 3,145,728 bytes.
            var size = (uint)(width * height * 4);
            // A file handle of -1 makes the section backed by the page file instead of a file, and
            // 0x04 is PAGE_READWRITE. The high size word is 0, so the size must fit in 32 bits.
            this.section = CreateFileMapping(new IntPtr(-1), IntPtr.Zero, 0x04, 0, size, null);
            // 0x000F001F is FILE_MAP_ALL_ACCESS, which maps the whole section for reading and
            // writing.
            this.view = MapViewOfFile(this.section, 0x000F001F, 0, 0, (UIntPtr)size);
            // Invoke waits, so the bitmap and the binding exist before the constructor returns and
            // ShowRows can refresh them.
            this.presenter.Dispatcher.Invoke(() =>
            {
                this.model.FrameBuffer = (InteropBitmap)Imaging.CreateBitmapSourceFromMemorySection(this.section, width, height, PixelFormats.Bgr32, width * 4, 0);
                this.presenter.SetBinding(Image.SourceProperty, new Binding("FrameBuffer") { Source = this.model });
                this.presenter.Focusable = true;
                this.presenter.MouseMove += this.OnMouse;
                this.presenter.MouseDown += this.OnMouse;
                this.presenter.MouseUp += this.OnMouse;
                this.presenter.MouseWheel += this.OnMouse;
                this.presenter.KeyDown += this.OnKey;
                this.presenter.KeyUp += this.OnKey;
            });
        }

        /// <summary>
        /// Copies the changed rows into the section and lets the model refresh the view.
        /// </summary>
        public void ShowRows(byte[] pixels, int top, int bottom)
        {
            var stride = this.width * 4;
            // The pixels array must hold the whole frame in the same layout, and only rows top
            // through bottom - 1 are copied. For example, width 800 gives a stride of 3200, so top
            // 10 and bottom 12 copy 6400 bytes at offset 32000.
            Marshal.Copy(pixels, top * stride, IntPtr.Add(this.view, top * stride), (bottom - top) * stride);
            // Only the call that switches the flag from 0 to 1 queues a refresh. Later calls only
            // copy their rows, which the queued refresh will show.
            if (Interlocked.Exchange(ref this.refreshPending, 1) == 0)
            {
                this.presenter.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // The flag is cleared before refreshing, so rows copied during the refresh
                    // queue another one.
                    Volatile.Write(ref this.refreshPending, 0);
                    this.model.OnFrameBufferChanged();
                }));
            }
        }

        /// <summary>
        /// Stops sending the presenter's input and frees the section (the bitmap keeps its own view of it).
        /// </summary>
        public void Close()
        {
            // Handlers must be removed on the presenter's thread. BeginInvoke does not wait for
            // this, so the section is freed right away.
            this.presenter.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.presenter.MouseMove -= this.OnMouse;
                this.presenter.MouseDown -= this.OnMouse;
                this.presenter.MouseUp -= this.OnMouse;
                this.presenter.MouseWheel -= this.OnMouse;
                this.presenter.KeyDown -= this.OnKey;
                this.presenter.KeyUp -= this.OnKey;
            }));
            UnmapViewOfFile(this.view);
            CloseHandle(this.section);
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr CreateFileMapping(IntPtr file, IntPtr attributes, uint protect, uint sizeHigh, uint sizeLow, string name);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr MapViewOfFile(IntPtr mapping, uint access, uint offsetHigh, uint offsetLow, UIntPtr size);

        [DllImport("kernel32.dll")]
        private static extern bool UnmapViewOfFile(IntPtr address);

        [DllImport("kernel32.dll")]
        private static extern bool CloseHandle(IntPtr handle);

        private void OnMouse(object sender, MouseEventArgs e)
        {
            var position = e.GetPosition(this.presenter);
            // Scales presenter units to frame buffer pixels. For example, width 1024, ActualWidth
            // 512 and X 100 give x 200.
            var x = (int)(position.X * this.width / this.presenter.ActualWidth);
            var y = (int)(position.Y * this.height / this.presenter.ActualHeight);
            // These are the RFB button mask bits: 1 for left, 2 for middle and 4 for right.
            var buttons = (e.LeftButton == MouseButtonState.Pressed ? 1 : 0)
                | (e.MiddleButton == MouseButtonState.Pressed ? 2 : 0)
                | (e.RightButton == MouseButtonState.Pressed ? 4 : 0);
            if (e is MouseButtonEventArgs)
            {
                // A click gives the presenter keyboard focus, so its key handlers receive keys.
                this.presenter.Focus();
            }

            if (e is MouseWheelEventArgs wheel)
            {
                // Bit 8 is wheel up and bit 16 is wheel down. The plain mask sent next releases
                // the wheel bit.
                this.helper.SendPointerEvent(x, y, buttons | (wheel.Delta > 0 ? 8 : 16));
            }

            this.helper.SendPointerEvent(x, y, buttons);
        }

        private void OnKey(object sender, KeyEventArgs e)
        {
            // Keys pressed with Alt arrive as Key.System, with the real key in SystemKey.
            this.helper.SendKeyBoardEvent(e.IsDown, e.Key == Key.System ? e.SystemKey : e.Key);
            e.Handled = true;
        }
    }
}
