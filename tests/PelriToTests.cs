/*
 * Tests run the PelriTo installer's lifecycle against a real client process and the current user's
 * registry. Each test calls a protected Installer hook by reflection before or after the public
 * Install, Commit or Uninstall call. All of these share one state Hashtable, and Dispose kills
 * leftover clients.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using Microsoft.Win32;
using Xunit;

namespace PelriTo.Tests
{
	public class PelriToTests : IDisposable
	{
		private const string keyName = "Software\\Normero\\Hotspot";
		private static readonly string clientPath = Path.Combine(Path.GetDirectoryName(typeof(PelriTo).Assembly.Location), "NormeroDesktop.exe");
		private readonly PelriTo installer = new PelriTo();
		private readonly Hashtable state = new Hashtable();

		private void raise(string step)
		{
			// Looks up the non-public hook on the Installer base type, so a PelriTo override still
			// runs through virtual dispatch.
			typeof(Installer).GetMethod(step, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(installer, new object[] { state });
		}

		public void Dispose()
		{
			foreach (Process p in Process.GetProcessesByName("NormeroDesktop"))
				p.Kill();
		}

		[Fact]
		public void InstallClosesRunningClient()
		{
			Process client = Process.Start(clientPath);
			raise("OnBeforeInstall");
			installer.Install(state);
			// Checked at once with no wait, so Install must block until the client has exited.
			Assert.True(client.HasExited);
		}

		[Fact]
		public void CommitStartsClient()
		{
			installer.Commit(state);
			raise("OnCommitted");
			// The client may start after OnCommitted returns, so this polls for up to 5000 ms.
			Assert.True(SpinWait.SpinUntil(() => Process.GetProcessesByName("NormeroDesktop").Length > 0, 5000));
		}

		[Fact]
		public void UninstallClosesClientAndRemovesKey()
		{
			Process client = Process.Start(clientPath);
			using (RegistryKey key = Registry.CurrentUser.CreateSubKey(keyName))
				key.SetValue("Hotspot", 1);
			raise("OnBeforeUninstall");
			installer.Uninstall(state);
			Assert.True(client.HasExited);
			Assert.Null(Registry.CurrentUser.OpenSubKey(keyName));
		}

		[Fact]
		public void UninstallWithoutKeyFinishes()
		{
			// Passing false means a missing key does not throw.
			Registry.CurrentUser.DeleteSubKeyTree(keyName, false);
			Assert.Null(Record.Exception(() => installer.Uninstall(state)));
		}
	}
}
