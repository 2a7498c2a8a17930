using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace CommonWPFLib.Components
{
    /// <summary>
    /// The head-up display of the stage: while blocked it covers the virtual machine's picture and takes the mouse input meant for it.
    /// </summary>
    public class Hud : Border
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Hud"/> class, unblocked.
        /// </summary>
        public Hud()
        {
            this.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Blocks the input to the virtual machine.
        /// </summary>
        /// <param name="hideVm">if set to <c>true</c> the virtual machine's picture is hidden as well.</param>
        public void Block(bool hideVm)
        {
            this.Background = hideVm ? Brushes.Black : Brushes.Transparent;
            this.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Unblocks the input to the virtual machine and shows its picture again.
        /// </summary>
        public void UnBlock()
        {
            this.Visibility = Visibility.Collapsed;
        }
    }
}
