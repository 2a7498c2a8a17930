using System.IO;
using System.Windows.Input;

namespace Sfb.Shared.Wpf.Helper
{
    /// <summary>
    /// Cursors of the client.
    /// </summary>
    public static class CursorHelper
    {
        private const int Size = 16;

        private const int Centre = 7;

        /// <summary>
        /// Creates a small dot cursor (a black dot with a white rim, the hot spot in its centre), shown over the virtual machine's screen.
        /// </summary>
        /// <returns>The cursor.</returns>
        public static Cursor GetDotCursor()
        {
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                const int maskStride = (Size + 31) / 32 * 4;
                const int imageBytes = 40 + (Size * Size * 4) + (maskStride * Size);

                // CUR header and its one entry: size, hot spot, length and offset of the image.
                writer.Write((short)0);
                writer.Write((short)2);
                writer.Write((short)1);
                writer.Write((byte)Size);
                writer.Write((byte)Size);
                writer.Write((short)0);
                writer.Write((short)Centre);
                writer.Write((short)Centre);
                writer.Write(imageBytes);
                writer.Write(6 + 16);

                // BITMAPINFOHEADER of a 32-bit image; the height counts the colour rows and the mask rows.
                writer.Write(40);
                writer.Write(Size);
                writer.Write(Size * 2);
                writer.Write((short)1);
                writer.Write((short)32);
                writer.Write(new byte[24]);

                // The BGRA rows, bottom row first.
                for (var y = Size - 1; y >= 0; y--)
                {
                    for (var x = 0; x < Size; x++)
                    {
                        var distance = ((x - Centre) * (x - Centre)) + ((y - Centre) * (y - Centre));
                        var shade = distance <= 2 ? (byte)0 : (byte)255;
                        writer.Write(new[] { shade, shade, shade, distance <= 6 ? (byte)255 : (byte)0 });
                    }
                }

                // The AND mask stays clear: the alpha channel decides what is drawn.
                writer.Write(new byte[maskStride * Size]);
                writer.Flush();

                stream.Position = 0;
                return new Cursor(stream);
            }
        }
    }
}
