using System;
using System.Net;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using CommonWPFLib.Windows;
using InstructorApp;

namespace Sfb.App.Client.Helper
{
	public class VcRuntimeHelper
	{
		/**
		 * see http://www.microsoft.com/de-at/download/details.aspx?id=30679
		 */
		[DllImport("msi.dll", SetLastError = true)]
		static extern INSTALLSTATE MsiQueryProductState(string product);

		public enum INSTALLSTATE : int
		{
			INSTALLSTATE_NOTUSED = -7,  // component disabled
			INSTALLSTATE_BADCONFIG = -6,  // configuration data corrupt
			INSTALLSTATE_INCOMPLETE = -5,  // installation suspended or in progress
			INSTALLSTATE_SOURCEABSENT = -4,  // run from source, source is unavailable
			INSTALLSTATE_MOREDATA = -3,  // return buffer overflow
			INSTALLSTATE_INVALIDARG = -2,  // invalid function argument
			INSTALLSTATE_UNKNOWN = -1,  // unrecognized product or feature
			INSTALLSTATE_BROKEN = 0,  // broken
			INSTALLSTATE_ADVERTISED = 1, // advertised feature
			/// <summary>
			/// Shares value 1 with INSTALLSTATE_ADVERTISED, so a returned state cannot tell the two
			/// apart.
			/// </summary>
			INSTALLSTATE_REMOVED = 1,  // component being removed (action state, not settable)
			INSTALLSTATE_ABSENT = 2,  // uninstalled (or action state absent but clients remain)
			INSTALLSTATE_LOCAL = 3,  // installed on local drive
			INSTALLSTATE_SOURCE = 4,  // run from source, CD or net
			INSTALLSTATE_DEFAULT = 5  // use default, local or source
		}

		private const string vcProdCodeX86 = @"{2F73A7B2-E50E-39A6-9ABC-EF89E4C62E36}";
		private const string vcProdCodeX64 = @"{A2CB1ACB-94A2-32BA-A15E-7D80319F7589}";

		private static readonly Uri vcProdUrlX86 = new Uri(@"https://www.microsoft.com/en-us/download/details.aspx?id=30679");
		private static readonly Uri vcDownloadUrlX86 = new Uri(@"https://download.microsoft.com/download/1/6/B/16B06F60-3B20-4FF2-B699-5E9B7962F9AE/VSU3/vcredist_x86.exe");

		private static readonly Uri vcProdUrlX64 = new Uri(@"https://www.microsoft.com/en-us/download/details.aspx?id=30679");
		private static readonly Uri vcDownloadUrlX64 = new Uri(@"https://download.microsoft.com/download/1/6/B/16B06F60-3B20-4FF2-B699-5E9B7962F9AE/VSU3/vcredist_x64.exe");

		private const string vcProdTitle = @"Visual C++ 2012 Update 3 Redistributable Package";

		/// <summary>
		/// Returns null when the runtime is reported as INSTALLSTATE_DEFAULT, true when the user
		/// accepted the download, and false when the user declined. Only INSTALLSTATE_DEFAULT
		/// counts as present; every other state shows the prompt.
		/// </summary>
		public static bool? CheckVisualCPlusPlusRuntime()
		{
			string vcProdCode = null;
			Uri vcProdUrl = null;
			Uri vcDownloadUrl = null;
		
			// check the runtime version - we use a different one for x86 and x64, we don't necessarily
			// know who is using what, so need to get it by the product code
			if (IntPtr.Size == 4)
			{
				// IntPtr.Size is 4 in a 32-bit process, so a 32-bit process on a 64-bit OS still
				// checks for and downloads the x86 package.
				vcProdCode = vcProdCodeX86;
				vcProdUrl = vcProdUrlX86;
				vcDownloadUrl = vcDownloadUrlX86;
			}
			else
			{
				vcProdCode = vcProdCodeX64;
				vcProdUrl = vcProdUrlX64;
				vcDownloadUrl = vcDownloadUrlX64;
			}

			INSTALLSTATE vcState = MsiQueryProductState(vcProdCode);
			if (vcState == INSTALLSTATE.INSTALLSTATE_UNKNOWN)
			{
				// INSTALLSTATE_UNKNOWN is read as "could not query", which adds the permissions
				// text to the prompt.
				return HandleMissingVcRuntime(vcProdUrl, vcDownloadUrl, false);
			}
			else if (vcState != INSTALLSTATE.INSTALLSTATE_DEFAULT)
			{
				return HandleMissingVcRuntime(vcProdUrl, vcDownloadUrl, true);
			}
			return null; // all seems well, there's no conflicts
		}

		/// <summary>
		/// The YES path needs the WPF dispatcher for the dialogs and the completion handler.
		/// </summary>
		static bool HandleMissingVcRuntime(Uri prodUrl, Uri downUrl, bool couldQuery)
		{
			StringBuilder msg = new StringBuilder();
			msg.AppendLine(@"Visual C++ 2012 Update 3 Redistributable Package is needed in order");
			msg.AppendLine(@"to use Webcam Authentication & Vnc Connection");
			if (!couldQuery)
			{
				msg.AppendLine();
				msg.AppendLine(@"Could not query Installation State of Visual C++ Runtime");
				msg.AppendLine(@"This happens because of missing Permissions on MSI and/or WMI Interfaces");
				msg.AppendLine(@"Please Ensure the component is installed on your Computer and try again");
			}

			msg.AppendLine();
			msg.AppendLine(@"Please download and install");
			msg.AppendLine($@"{vcProdTitle} from");
			msg.AppendLine(prodUrl.ToString());
			msg.AppendLine();
			msg.AppendLine(@"or press YES to install now.");
			msg.AppendLine(@"(en-US package only)");
			msg.AppendLine(@"(Administrator privileges for installation needed,");
			msg.AppendLine(@"(the client will be closed for installation)");
			msg.AppendLine(@"");
			msg.AppendLine(@"press NO if you do not want to continue installation");

			var dlgResult = CommonWPFLib.Windows.StatusDialog.ShowStatusDialog(msg.ToString(), @"Missing required component ",
				CommonWPFLib.ModelView.StatusDialog.StatusBoxButtons.YesNo, CommonWPFLib.ModelView.StatusDialog.StatusBoxIcons.Question);

			if (dlgResult == true)
			{
				CommonWPFLib.Windows.StatusDialog.ShowStatus("Please Wait while Downloading Installation Package" +
					"\r\n" + "from Microsoft web site", "Downloading",
					CommonWPFLib.ModelView.StatusDialog.StatusBoxIcons.Question);

				var wc = new WebClient();
				wc.DownloadProgressChanged += (s1, e1) =>
				{
					CommonWPFLib.Windows.StatusDialog.SetStatusProgress(e1.ProgressPercentage);
				};
				wc.DownloadFileCompleted += (s1, e1) =>
				{

					// the webclient needs to be shutdown and disposed after the download, else
					// the new Thread (Task) that was generated by DownloadFileAsync() will
					// still linger after the process termination
					CommonWPFLib.Windows.StatusDialog.HideStatus();
					if (s1 is WebClient) (s1 as WebClient).Dispose();

					if (e1.Cancelled || e1.Error != null)
					{
						if (e1.Error != null)
						{
							System.Windows.MessageBox.Show(
								$"{e1.Error.GetType()}{Environment.NewLine}{e1.Error.Message}"
								);
						}
						// On cancel or error the client stays open and nothing is retried.
						return;
					}

					try
					{
						// Must match the target path passed to DownloadFileAsync. A fixed name in
						// the temp folder means each download overwrites the last one.
						Process.Start(Path.Combine(Path.GetTempPath(), @"vcRedist.exe"));
						// Exits only after Process.Start succeeded. If it throws, the client keeps
						// running and shows the error.
						Instructor.Instance.ExitApplication(true);
	
					}
					catch (Exception ex)
					{
						System.Windows.MessageBox.Show(
							$"{ex.GetType()}{Environment.NewLine}{ex.Message}"
							);
					}
				};

				wc.DownloadFileAsync(downUrl, Path.Combine(Path.GetTempPath(), @"vcRedist.exe"));

				// Returns true as soon as the download starts. Installing and exiting happen later
				// in DownloadFileCompleted.
				return true;
			}
			return false;
		}
	}
}
