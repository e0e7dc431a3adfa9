/*
 * Closes running NormeroDesktop processes before install and before uninstall, starts
 * NormeroDesktop.exe from the installer assembly's folder once the install commits, and deletes a
 * per-user registry tree on uninstall. Errors in each step are caught so they don't abort the
 * installer.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.Reflection;
using Microsoft.Win32;
using System.Diagnostics;
using System.Windows.Forms;
using System.IO;

namespace PelriTo
{
	[RunInstaller(true)]
	public class PelriTo : Installer
	{
		private const string procName = "NormeroDesktop";

		#region Component Designer generated code

		private System.ComponentModel.IContainer components;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}
		#endregion

		public PelriTo()
		{
			InitializeComponent();

			// Add initialization code after the call to InitializeComponent
			this.BeforeInstall += new InstallEventHandler(CustomInstaller_BeforeInstall);
			this.Committed += new InstallEventHandler(CustomInstaller_Committed);
			this.BeforeUninstall += new InstallEventHandler(CustomInstaller_BeforeUninstall);
		}

		/// <summary>
		/// For each match, asks the main window to close and kills the process if that request
		/// fails, then waits up to 500 ms and prompts the user if it is still running; exceptions
		/// are swallowed per process so the loop continues.
		/// </summary>
		private void closeNormeroProcesses()
		{
			foreach (Process p in Process.GetProcessesByName(procName))
			{
				try
				{
					if (!p.CloseMainWindow())
						p.Kill();

					if (!p.WaitForExit(500))
					{
						System.Windows.Forms.MessageBox.Show("Please exit any running Normero applications");

					}
				}
				catch (Exception)
				{
				}
			}
		}

		void CustomInstaller_BeforeInstall(object sender, InstallEventArgs e)
		{
			closeNormeroProcesses();
		}

		void CustomInstaller_Committed(object sender, InstallEventArgs e)
		{
			try
			{
				string appDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
				string appPath = Path.Combine(appDir, "NormeroDesktop.exe");
				System.Diagnostics.Process.Start( appPath );
			}
			catch (Exception)
			{
			}
		}

		void CustomInstaller_BeforeUninstall(object sender, InstallEventArgs e)
		{
			closeNormeroProcesses();
		}

		public override void Uninstall(IDictionary savedState)
		{
			base.Uninstall(savedState);
			// Base uninstall runs first; a missing key makes this throw, which is ignored.
			try
			{
				Registry.CurrentUser.DeleteSubKeyTree("Software\\Normero\\Hotspot");
			}
			catch
			{
			}
		}
	}
}
