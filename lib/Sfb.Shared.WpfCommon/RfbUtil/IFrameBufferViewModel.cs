using System.Windows.Controls;
using System.Windows.Interop;

namespace Sfb.Shared.RfbUtil
{
    /// <summary>
    /// The view model that shows the screen of a <see cref="VncHelper"/>.
    /// </summary>
    public interface IFrameBufferViewModel
    {
        /// <summary>
        /// Gets or sets the bitmap over the frame buffer; set by the <see cref="VncHelper"/> once the screen size is known.
        /// </summary>
        InteropBitmap FrameBuffer { get; set; }

        /// <summary>
        /// Gets the image that presents the frame buffer; its mouse and keyboard go to the remote screen.
        /// </summary>
        Image FrameBufferPresenter { get; }

        /// <summary>
        /// Tells the view that the frame buffer has changed (called on the presenter's dispatcher).
        /// </summary>
        void OnFrameBufferChanged();
    }
}
