// STAND-IN: the Jalvino platform (web services, VncProxy with its gateway, VTK host API) for local runs and tests.
using System;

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
        /// <param name="args">The data folder (default: the Data folder beside the program).</param>
        public static void Main(string[] args)
        {
            var vm = Vm.VmSettings.FromAppSettings();
            var vncProxy = new VncProxy.VncProxyService(vm);
            var vtkHost = new Vtk.VtkHostApi(vm);
            vncProxy.Start();
            vtkHost.Start();
            Console.WriteLine("Press Enter to stop.");
            Console.ReadLine();
            vtkHost.Stop();
            vncProxy.Stop();
        }
    }
}
