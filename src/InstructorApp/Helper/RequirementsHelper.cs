/*
 * Checks free physical memory, read from the Windows "Memory"/"Available MBytes" performance
 * counter, against a 500 MB minimum and builds a prompt asking whether to start anyway.
 * TestMachine clears and refills one shared static buffer, and ErrorMessage returns its text, so
 * read ErrorMessage after TestMachine; it reflects only the latest call.
 */
using System;
using System.Diagnostics;
using System.Text;
using Sfb.Shared.Logging;

namespace InstructorApp.Helper
{
    /// <summary>
    /// Helper class to test if requirements are met
    /// (enough free RAM available)
    /// </summary>
    public class RequirementsHelper
    {
        private static readonly Log Log = Log.GetLog(typeof(RequirementsHelper));
        private const long MinMemory = 500;     //In MByte
        private static StringBuilder errorMessage = new StringBuilder();

        public static string ErrorMessage
        {
            get { return errorMessage.ToString(); }
        }

        /// <summary>
        /// Tests the machine for requirements for JalviNo client
        /// If the machine is not perfect, still start, but show Warning
        /// </summary>
        public static bool TestMachine()
        {
            errorMessage.Clear();
            var result = true;

            try
            {
                // Header and closing prompt are added even when memory suffices, so the text is
                // not empty after a normal run; rely on the return value instead.
                errorMessage.AppendLine("Insufficient system resources");
                errorMessage.AppendLine("");

                //Free RAM
                using (var ramAvailable = new PerformanceCounter("Memory", "Available MBytes"))
                {
                    // Example: 420 available is below 500, so details are added and false is
                    // returned; exactly 500 passes.
                    if (ramAvailable.RawValue < MinMemory)
                    {
                        errorMessage.AppendLine("The Jalvino Client requires a minimum of " + MinMemory + " MB of free RAM.");
                        errorMessage.AppendLine(string.Format("Your system only shows a total amount of {0} MB of free RAM", ramAvailable.RawValue));
                        errorMessage.AppendLine("You can increase the free RAM by closing other applications");
                        errorMessage.AppendLine("");
                        result = false;
                    }
                }

                errorMessage.AppendLine("Your system does not meet one or more requirement(s).");
                errorMessage.AppendLine("You can start the client anyway");
                errorMessage.AppendLine("but the system may run slow or even be unusable.");
                errorMessage.AppendLine("");
                errorMessage.AppendLine("Do you want to start the client anyway?");
                errorMessage.AppendLine("     (Click YES to start anyway");
                errorMessage.Append("      Click NO to exit)");
            }
            catch (Exception ex)
            {
                // A failure is only logged: result keeps its current value and the message may
                // stop part-way.
                Log.Warn("Not Possible to check system Ressources,\r\nMessage: " + ex.Message);
            }
            return result;
        }
    }
}
