// Sfb.Client.App.Noarch: the 32-bit launcher of the client. When only a 32-bit VLC can be used, the client copies
// this program beside itself (with its own config as this program's config) and restarts through it, so that the
// client runs in a 32-bit process and loads the 32-bit libvlc.
using System;
using System.IO;

namespace Sfb.Client.App.Noarch
{
    internal static class Program
    {
        [STAThread]
        private static int Main(string[] args)
        {
            return AppDomain.CurrentDomain.ExecuteAssembly(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Sfb.App.Client.exe"), args);
        }
    }
}
