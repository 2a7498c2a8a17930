// STAND-IN: the Jalvino platform (web services, VncProxy with its gateway, VTK host API) for local runs and tests.
using System;
using System.IO;

namespace Sfb.Stubs.Platform
{
    /// <summary>
    /// Starts the stand-ins from a data folder and runs until Enter is pressed.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// The entry point.
        /// </summary>
        /// <param name="args">The data folder (default: the Data folder beside the program), then the address of the platform's
        /// web services (default: the address in the data folder's Platform.xml).</param>
        public static void Main(string[] args)
        {
            var dataFolder = args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data");
            var platform = new PlatformHost(dataFolder, args.Length > 1 ? args[1] : null);
            var vm = Vm.VmSettings.FromAppSettings();
            var vncProxy = new VncProxy.VncProxyService(vm);
            var vtkHost = new Vtk.VtkHostApi(vm);
            platform.Start();
            vncProxy.Start();
            vtkHost.Start();
            Console.WriteLine($"Platform web services: {platform.Address}");

            Console.WriteLine("Press Enter to stop.");
            Console.ReadLine();
            vtkHost.Stop();
            vncProxy.Stop();
            platform.Stop();
        }
    }
}
