using System;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Documents;

namespace CommonWPFLib.ModelView.Helper
{
    /// <summary>
    /// Converts between plain text and the RTF that rich text boxes hold.
    /// </summary>
    public static class RichTextBoxPropertyExtender
    {
        /// <summary>
        /// Converts plain text into RTF, one paragraph a line.
        /// </summary>
        /// <param name="text">The text; null gives an empty string.</param>
        /// <returns>The RTF.</returns>
        public static string TextToRtf(this string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }

            return OnStaThread(() =>
            {
                var document = new FlowDocument();
                var range = new TextRange(document.ContentStart, document.ContentEnd) { Text = text };
                using (var stream = new MemoryStream())
                {
                    range.Save(stream, DataFormats.Rtf);
                    return Encoding.Default.GetString(stream.ToArray());
                }
            });
        }

        /// <summary>
        /// Converts RTF into plain text.
        /// </summary>
        /// <param name="rtf">The RTF; null gives an empty string.</param>
        /// <returns>The text.</returns>
        public static string RtfToText(this string rtf)
        {
            if (string.IsNullOrEmpty(rtf))
            {
                return string.Empty;
            }

            return OnStaThread(() =>
            {
                var document = new FlowDocument();
                using (var stream = new MemoryStream(Encoding.Default.GetBytes(rtf)))
                {
                    new TextRange(document.ContentStart, document.ContentEnd).Load(stream, DataFormats.Rtf);
                }

                return new TextRange(document.ContentStart, document.ContentEnd).Text;
            });
        }

        /// <summary>
        /// Runs the conversion on the calling thread, or on a short-lived STA thread when the caller is a worker thread, since WPF documents need an STA thread.
        /// </summary>
        private static string OnStaThread(Func<string> convert)
        {
            if (Thread.CurrentThread.GetApartmentState() == ApartmentState.STA)
            {
                return convert();
            }

            string result = null;
            ExceptionDispatchInfo error = null;
            var thread = new Thread(() =>
            {
                try
                {
                    result = convert();
                }
                catch (Exception e)
                {
                    error = ExceptionDispatchInfo.Capture(e);
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            error?.Throw();
            return result;
        }
    }
}
