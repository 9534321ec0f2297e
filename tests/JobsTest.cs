using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace CommonConfigUpdate.Tests
{
	/// <summary>
	/// Each test runs a copy of the built exe under Mono, as a user starts it, on a registry key
	/// and an install folder that it writes in a temporary folder of its own.
	/// </summary>
	public class JobsTest : IDisposable
	{
		static readonly string ExeDir = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "..", "src", "bin", "Debug", "net48"));

		// getInstallDir lowercases the folder, so it must be lower case on disk.
		readonly string dir = Path.Combine(Path.GetTempPath(), "ccu" + Guid.NewGuid().ToString("N"));
		string Install => Path.Combine(dir, "install");

		public void Dispose()
		{
			Directory.Delete(dir, true);
		}

		[Fact]
		public void StartReadsInstallFolderFromRegistry()
		{
			string log = Run(null, null, null);
			Assert.Contains("INSTALLDIR: " + Install, log);
		}

		void Write(string path, string text)
		{
			if (text != null)
			{
				Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(Install, path)));
				File.WriteAllText(Path.Combine(Install, path), text);
			}
		}

		// Writes the three files (null: none) and the registry key (platform null: no Platform
		// value), runs a copy of the exe, which must end with exit code 0, and returns its log.
		string Run(string car, string truck, string common, string platform = "2")
		{
			string key = Path.Combine(dir, "registry", "LocalMachine", "software", "texaidc3", "pathinstallidc3");
			Directory.CreateDirectory(key);
			File.WriteAllText(Path.Combine(key, "values.xml"), "<values><value name=\"\" type=\"string\">" + Install + "</value>"
				+ (platform == null ? "" : "<value name=\"Platform\" type=\"string\">" + platform + "</value>") + "</values>");
			Write("car/wizard/ConfigurationWizard.xml", car);
			Write("truck/wizard/ConfigurationWizard.xml", truck);
			Write("common/CommonConfig.xml", common);
			string bin = Path.Combine(dir, "bin");
			Directory.CreateDirectory(bin);
			foreach (string file in Directory.GetFiles(ExeDir))
			{
				File.Copy(file, Path.Combine(bin, Path.GetFileName(file)));
			}
			ProcessStartInfo start = new ProcessStartInfo("mono", Path.Combine(bin, "CommonConfigUpdate.exe"));
			start.Environment["MONO_IOMAP"] = "all";
			start.Environment["MONO_REGISTRY_PATH"] = Path.Combine(dir, "registry");
			start.Environment["LC_ALL"] = "C";
			using (Process process = Process.Start(start))
			{
				Assert.True(process.WaitForExit(60000));
				Assert.Equal(0, process.ExitCode);
			}
			return File.ReadAllText(Path.Combine(bin, "commonconfig.log"));
		}
	}
}
