/*
 * Tests the built program end to end by running a fresh copy of it under Mono for each test,
 * against an install folder and a file-based registry key written inside a temporary folder. Run
 * is the hub: it writes the registry key and up to three XML files built by Wizard, Common and
 * Customer, then runs the exe and returns its log. Tests then check the rewritten files with Read
 * and the log with BackupLine. Each test instance owns its own folder through the dir field, and
 * Dispose deletes that folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml;
using Xunit;

namespace CommonConfigUpdate.Tests
{
	/// <summary>
	/// Each test runs a copy of the built exe under Mono, as a user starts it, on a registry key
	/// and an install folder that it writes in a temporary folder of its own.
	/// </summary>
	public class Form1Test : IDisposable
	{
		/// <summary>
		/// Climbs four levels from the test output folder, then into the program's Debug build
		/// output; every file found there is copied for each run.
		/// </summary>
		static readonly string ExeDir = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "..", "src", "bin", "Debug", "net48"));
		/// <summary>
		/// Customer writes these elements in this order, and AssertMoved checks each one; only
		/// stato also carries a code attribute.
		/// </summary>
		static readonly string[] Fields = { "ragioneSociale", "indirizzo", "civico", "cap", "citta", "provincia", "stato", "telefono", "cellulare", "fax", "email" };
		/// <summary>
		/// A complete language element, used wherever a test does not vary the language.
		/// </summary>
		const string Lang = "ISOname=\"it-IT\" name=\"Italian (Italy)\" code=\"1040\"";

		// getInstallDir lowercases the folder, so it must be lower case on disk.
		readonly string dir = Path.Combine(Path.GetTempPath(), "ccu" + Guid.NewGuid().ToString("N"));
		string Install => Path.Combine(dir, "install");
		string CarFile => Path.Combine(Install, "car", "wizard", "ConfigurationWizard.xml");
		string TruckFile => Path.Combine(Install, "truck", "wizard", "ConfigurationWizard.xml");
		string CommonFile => Path.Combine(Install, "common", "CommonConfig.xml");

		public void Dispose()
		{
			// Recursive, so the copied exe, the fake registry and the install tree all go.
			Directory.Delete(dir, true);
		}

		[Fact]
		public void StartReadsInstallFolderFromRegistry()
		{
			// With no XML files at all, the log must still show the install folder taken from the
			// registry value.
			string log = Run(null, null, null);
			Assert.Contains("INSTALLDIR: " + Install, log);
		}

		[Theory]
		[InlineData("ISOname=\"it-IT\" name=\"\" code=\"1040\"", "name", "Italian (Italy)")]
		[InlineData("ISOname=\"\" name=\"\" code=\"1040\"", "ISOname", "it-IT")]
		[InlineData("name=\"\" code=\"1040\"", "ISOname", "it-IT")]
		public void CarWizardLanguage(string language, string attribute, string expected)
		{
			// The car wizard has a blank or missing language attribute. The common file supplies
			// Lang, so for example name="" must come back as "Italian (Italy)".
			Run(Wizard(language, "car"), null, Common(Lang, ""));
			Assert.Equal(expected, Read(CarFile, "//language/@" + attribute));
		}

		[Theory]
		[InlineData("0", "Axone3Mobile")]
		[InlineData("1", "PegasoMobile")]
		[InlineData("2", "PC")]
		[InlineData("3", "PegasoExpander")]
		[InlineData("4", "undefined")]
		[InlineData(null, "undefined")]
		public void CommonConfigLanguageAndPlatform(string platform, string expected)
		{
			// The registry Platform value selects the name, for example "3" gives PegasoExpander,
			// and "4" or no value gives undefined. The ISOname comes from the car wizard's Lang.
			Run(Wizard(Lang, "car"), null, Common("ISOname=\"\" name=\"\" code=\"1040\"", ""), platform);
			Assert.Equal("it-IT", Read(CommonFile, "//language/@ISOname"));
			Assert.Equal(expected, Read(CommonFile, "//platform/@name"));
		}

		[Fact]
		public void CustomerDetailsMoveFromCarWizard()
		{
			// Removing "car-fax" empties only the car fax, so the common file must keep old-fax.
			// The car wizard wins over the truck wizard.
			string log = Run(Wizard(Lang, "car").Replace("car-fax", ""), Wizard(Lang, "truck"), Common(Lang, "old"));
			AssertMoved("car", CarFile);
			Assert.Contains("car", BackupLine(log));
		}

		[Fact]
		public void CustomerDetailsMoveFromTruckWizardWhenNoCarWizard()
		{
			string log = Run(null, Wizard(Lang, "truck").Replace("truck-fax", ""), Common(Lang, "old"));
			AssertMoved("truck", TruckFile);
			Assert.Contains("truck", BackupLine(log));
			Assert.DoesNotContain("car", BackupLine(log));
		}

		[Theory]
		[InlineData("ISOname=\"it-IT\" name=\"\" code=\"1040\"", "name", "Italian (Italy)")]
		[InlineData("ISOname=\"\" name=\"\" code=\"1040\"", "ISOname", "it-IT")]
		[InlineData("name=\"\" code=\"1040\"", "ISOname", "it-IT")]
		public void TruckWizardLanguageIsSaved(string language, string attribute, string expected)
		{
			string log = Run(Wizard(Lang, "car"), Wizard(language, "truck"), Common(Lang, ""));
			Assert.Equal(expected, Read(TruckFile, "//language/@" + attribute));
			Assert.Contains("truck", BackupLine(log));
			Assert.DoesNotContain("car", BackupLine(log));
		}

		[Fact]
		public void CommonConfigIsSavedWhenThereIsNoWizard()
		{
			Run(null, null, Common("ISOname=\"\" name=\"\" code=\"1040\"", ""));
			Assert.Equal("it-IT", Read(CommonFile, "//language/@ISOname"));
			Assert.Equal("PC", Read(CommonFile, "//platform/@name"));
		}

		[Fact]
		public void NoCommonConfigLeavesCarWizardAsItWas()
		{
			// The file must match byte for byte, so the program may not rewrite it when
			// CommonConfig is missing.
			string car = Wizard("ISOname=\"\" name=\"\" code=\"1040\"", "car");
			string log = Run(car, null, null);
			Assert.Contains("WARNING: FILE NOT FOUND CommonConfig", log);
			Assert.Equal(car, File.ReadAllText(CarFile));
		}

		// Every field but fax, which the wizard leaves empty, moves and is emptied in the wizard.
		void AssertMoved(string who, string wizardFile)
		{
			foreach (string field in Fields)
			{
				// For example, for who "car" and field "citta", the common file must hold
				// car-citta and the wizard an empty citta.
				Assert.Equal(field == "fax" ? "old-fax" : who + "-" + field, Read(CommonFile, "//" + field));
				Assert.Equal("", Read(wizardFile, "//" + field));
			}
			Assert.Equal(who + "-code", Read(CommonFile, "//stato/@code"));
			// Concatenated, so all three titles must be emptied.
			Assert.Equal("", Read(wizardFile, "//titolo-autodiagnosis") + Read(wizardFile, "//titolo-measures") + Read(wizardFile, "//titolo-smokeAnalysis"));
		}

		// Under Mono backup's copy fails, and the log names the path that it tried.
		static string BackupLine(string log)
		{
			string[] lines = log.Split('\n');
			// If no line matches, FindLastIndex gives -1 and the first line is returned.
			return lines[Array.FindLastIndex(lines, line => line.StartsWith("PATH_INTERNETUPGRADE_DIR NOT FOUND")) + 1];
		}

		static string Read(string file, string xpath)
		{
			XmlDocument document = new XmlDocument();
			document.Load(file);
			// A missing node makes SelectSingleNode return null, and the test then fails on
			// InnerText.
			return document.SelectSingleNode(xpath).InnerText.Trim();
		}

		static string Customer(string who)
		{
			// For who "car" this yields, for example, <stato code="car-code">car-stato</stato>.
			// For who "" every value and the code are empty.
			return "<customerInfo>" + string.Concat(Fields.Select(field => "<" + field + (field == "stato" ? " code=\"" + Value(who, "code") + "\"" : "") + ">" + Value(who, field) + "</" + field + ">")) + "</customerInfo>";
		}

		static string Value(string who, string field)
		{
			return who == "" ? "" : who + "-" + field;
		}

		static string Wizard(string language, string who)
		{
			// Each title holds "t", so AssertMoved can see whether it was emptied.
			return "<ConfigurationWizard><language " + language + " />" + Customer(who) + "<titolo-autodiagnosis>t</titolo-autodiagnosis><titolo-measures>t</titolo-measures><titolo-smokeAnalysis>t</titolo-smokeAnalysis></ConfigurationWizard>";
		}

		static string Common(string language, string who)
		{
			// The platform name starts empty, so the tests can see the program fill it.
			return "<CommonConfig><language " + language + " /><platform name=\"\" />" + Customer(who) + "</CommonConfig>";
		}

		void Write(string path, string text)
		{
			// A null text means the file is left absent, which simulates a missing install part.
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
			// Mono's file registry keeps each key as a folder holding values.xml. The unnamed
			// value carries the install folder.
			string key = Path.Combine(dir, "registry", "LocalMachine", "software", "texaidc3", "pathinstallidc3");
			Directory.CreateDirectory(key);
			File.WriteAllText(Path.Combine(key, "values.xml"), "<values><value name=\"\" type=\"string\">" + Install + "</value>"
				+ (platform == null ? "" : "<value name=\"Platform\" type=\"string\">" + platform + "</value>") + "</values>");
			Write("car/wizard/ConfigurationWizard.xml", car);
			Write("truck/wizard/ConfigurationWizard.xml", truck);
			Write("common/CommonConfig.xml", common);
			// The log is written next to the copied exe, inside the temporary folder; File.Copy
			// would throw if Run ran twice in one test.
			string bin = Path.Combine(dir, "bin");
			Directory.CreateDirectory(bin);
			foreach (string file in Directory.GetFiles(ExeDir))
			{
				File.Copy(file, Path.Combine(bin, Path.GetFileName(file)));
			}
			ProcessStartInfo start = new ProcessStartInfo("mono", Path.Combine(bin, "CommonConfigUpdate.exe"));
			start.Environment["MONO_IOMAP"] = "all";
			start.Environment["MONO_REGISTRY_PATH"] = Path.Combine(dir, "registry");
			// Fixes the locale so the run does not depend on the host's settings.
			start.Environment["LC_ALL"] = "C";
			using (Process process = Process.Start(start))
			{
				// The process gets 60 seconds; a timeout or a nonzero exit fails the test.
				Assert.True(process.WaitForExit(60000));
				Assert.Equal(0, process.ExitCode);
			}
			return File.ReadAllText(Path.Combine(bin, "commonconfig.log"));
		}
	}
}
