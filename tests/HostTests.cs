/*
 * Runs the host end to end: each test copies Host.exe, Subassembly.dll and the template into a
 * fresh temporary folder, starts the host there under mono, and checks its exit code, its standard
 * output and the proxy library left in the folder. The constructor prepares the folder, RunHost
 * runs one process, and Dispose deletes the folder with everything in it.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Subassembly.Tests
{
	/// <summary>
	/// Runs the host in a folder of its own for each test, since the static constructor runs once a process.
	/// </summary>
	public class HostTests : IDisposable
	{
		private readonly string _dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
		private string TemplatePath { get { return Path.Combine(_dir, "ProxyDllTemplate.tpl"); } }
		private string LibraryPath { get { return Path.Combine(_dir, "8f14f18051054a27b5c28794ca0e3e14_Proxy.dll"); } }

		public HostTests()
		{
			Directory.CreateDirectory(_dir);
			foreach (string file in new string[] { "Host.exe", "Subassembly.dll", "ProxyDllTemplate.tpl" })
				File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file), Path.Combine(_dir, file));
		}

		public void Dispose()
		{
			Directory.Delete(_dir, true);
		}

		private int RunHost(out string[] lines)
		{
			ProcessStartInfo startInfo = new ProcessStartInfo("mono", "Host.exe");
			startInfo.WorkingDirectory = _dir;
			startInfo.UseShellExecute = false;
			startInfo.RedirectStandardOutput = true;
			using (Process host = Process.Start(startInfo))
			{
				// Output is read to the end before WaitForExit, so a full output pipe cannot stall
				// the child; lines are split on '\n' and empty entries dropped.
				lines = host.StandardOutput.ReadToEnd().Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
				host.WaitForExit();
				return host.ExitCode;
			}
		}

		private static string[] Expected(string version)
		{
			string values = " Bordstein_mit_Rundung_und_Betonmulde 8f14f18051054a27b5c28794ca0e3e14 " + version;
			return new string[] { "GetLogicalNames" + values, "GetInputParameters" + values, "GetOutputParameters" + values, "Draw" + values };
		}

		[Fact]
		public void FirstRunCompilesTheProxyAndForwardsTheFourCalls()
		{
			string[] lines;
			Assert.Equal(0, RunHost(out lines));
			Assert.True(File.Exists(LibraryPath));
			Assert.Equal(Expected("10.5.604.0"), lines);
		}

		[Fact]
		public void TemplateIsCompiledAgainOnlyWhenNewerThanTheLibrary()
		{
			string[] lines;
			RunHost(out lines);
			// Appending " edited" after the version placeholder makes any recompiled library
			// report a different version.
			File.WriteAllText(TemplatePath, File.ReadAllText(TemplatePath).Replace("%Version_Proxy%", "%Version_Proxy% edited"));
			// The template was just written, so its time is set a minute before the library's; the
			// next run must still report the old version.
			File.SetLastWriteTime(TemplatePath, File.GetLastWriteTime(LibraryPath).AddMinutes(-1));
			RunHost(out lines);
			Assert.Equal(Expected("10.5.604.0"), lines);
			File.SetLastWriteTime(TemplatePath, File.GetLastWriteTime(LibraryPath).AddMinutes(1));
			RunHost(out lines);
			Assert.Equal(Expected("10.5.604.0 edited"), lines);
			// With the template gone, the host keeps using the existing library.
			File.Delete(TemplatePath);
			RunHost(out lines);
			Assert.Equal(Expected("10.5.604.0 edited"), lines);
		}

		[Fact]
		public void TemplateThatDoesNotCompileFailsTheHostAndLeavesNoLibrary()
		{
			string[] lines;
			RunHost(out lines);
			File.WriteAllText(TemplatePath, "not C#");
			// Dated after the library so the bad template is compiled.
			File.SetLastWriteTime(TemplatePath, File.GetLastWriteTime(LibraryPath).AddMinutes(1));
			Assert.NotEqual(0, RunHost(out lines));
			Assert.False(File.Exists(LibraryPath));
		}
	}
}
