using System;
using System.IO;
using System.Xml.Serialization;
using Microsoft.Win32;
using Sfb.Shared.Logging;

namespace Sfb.Shared.Offline.Helper
{
    /// <summary>
    /// Loads and saves offline user-data packages as XML files, and makes the file dialogs to pick them.
    /// </summary>
    public static class OfflineDataFileHelper
    {
        private const string Filter = "Offline user data (*.xml)|*.xml";

        private static readonly Log Log = Log.GetLog(typeof(OfflineDataFileHelper));

        /// <summary>
        /// Loads an XML file.
        /// </summary>
        /// <typeparam name="T">The type stored in the file.</typeparam>
        /// <param name="fileName">The file.</param>
        /// <param name="throwOnError">false to get null (the default of <typeparamref name="T"/>) instead of an exception
        /// when the file can not be read or is no <typeparamref name="T"/>.</param>
        /// <returns>The loaded object.</returns>
        public static T LoadOfflineData<T>(string fileName, bool throwOnError = true)
        {
            try
            {
                using (var stream = File.OpenRead(fileName))
                {
                    return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
                }
            }
            catch (Exception exception) when (!throwOnError)
            {
                Log.Error($"Could not load {fileName}", exception);
                return default(T);
            }
        }

        /// <summary>
        /// Saves a package as an XML file.
        /// </summary>
        /// <param name="data">The package.</param>
        /// <param name="fileName">The file.</param>
        public static void SaveOfflineData(OfflineData data, string fileName)
        {
            using (var stream = File.Create(fileName))
            {
                new XmlSerializer(typeof(OfflineData)).Serialize(stream, data);
            }
        }

        /// <summary>
        /// Creates the dialog to save a package, suggesting its store file name.
        /// </summary>
        /// <param name="data">The package.</param>
        /// <returns>The dialog.</returns>
        public static SaveFileDialog CreateW32SaveFileDialog(OfflineData data)
        {
            return new SaveFileDialog { FileName = OfflineUserDataHelper.ComposeFileName(data), DefaultExt = ".xml", Filter = Filter };
        }

        /// <summary>
        /// Creates the dialog to pick a package to import.
        /// </summary>
        /// <returns>The dialog.</returns>
        public static OpenFileDialog CreateW32OpenFileDialog()
        {
            return new OpenFileDialog { Filter = Filter, CheckFileExists = true, Multiselect = false };
        }
    }
}
