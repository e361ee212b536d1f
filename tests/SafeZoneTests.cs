using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using SYLANIX.SafeZoneSdk;
using Xunit;
using Codes = SYLANIX.SafeZoneSdk.SafeZoneSetup.SafeZoneSetupErrorCodes;

namespace Lanratra.Tests
{
	public class SafeZoneTests : IDisposable
	{
		/// <summary>
		/// The key is 32 characters; one fewer is refused as too short.
		/// </summary>
		const string Key = "0123456789abcdef0123456789abcdef";
		static readonly string Tool = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SafeZoneSetupTool.exe");
		static readonly List<SafeZoneServer> Servers =
			new List<SafeZoneServer> { new SafeZoneServer("127.0.0.1", 8080), new SafeZoneServer("safezone.local", 8443) };

		/// <summary>
		/// Each test instance gets a fresh folder, and Dispose removes it together with the log.
		/// </summary>
		readonly DirectoryInfo _logs = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "safezone-" + Guid.NewGuid().ToString("N")));

		public void Dispose() => _logs.Delete(true);

		// The stand-in logs the parameter file it was given: "... parameter file <path> (lang xx): exit code N".
		string ParameterFileFromToolLog()
		{
			// A run writes exactly one line, so Single needs the folder to be new for each test.
			string line = File.ReadAllLines(Path.Combine(_logs.FullName, "SafeZoneSetup.log")).Single();
			// The path lies between "parameter file " and " (lang ".
			int start = line.IndexOf("parameter file ") + "parameter file ".Length;
			return line.Substring(start, line.IndexOf(" (lang ") - start);
		}

		[Fact]
		public void BlockingStartHandsTheToolAnEncryptedServerList()
		{
			var setup = new SafeZoneSetup { SetupToolFilePath = Tool };

			Assert.True(setup.Start(Servers, _logs, Key, true), setup.LastErrorMessage);
			Assert.Equal(Codes.NoError, setup.ProcessExitCode);
			Assert.Equal("", setup.LastErrorMessage);

			string file = ParameterFileFromToolLog();
			// The parameter file must decrypt and authenticate with the key given to Start.
			string xml = AESEncryption.DecryptWithAuthentication(File.ReadAllText(file), Key);
			File.Delete(file);

			var site = XDocument.Parse(xml).Root;
			Assert.Equal("DB_EdgeSite", site.Name.LocalName);
			Assert.True(long.Parse(site.Attribute("timestamp").Value) > 1500000000);
			Assert.NotNull(site.Element("DEVICES"));
			// Servers appear in list order as address and port.
			Assert.Equal(new[] { "127.0.0.1:8080", "safezone.local:8443" },
				site.Elements("SERVER").Select(s => s.Attribute("address").Value + ":" + s.Attribute("port").Value));
		}

		[Fact]
		public void NonBlockingStartRaisesProcessExited()
		{
			var setup = new SafeZoneSetup { SetupToolFilePath = Tool };
			using (var exited = new ManualResetEventSlim())
			{
				setup.ProcessExited += (s, e) => exited.Set();

				// A non-blocking Start returns at once, so ProcessExitCode is read only after
				// ProcessExited.
				Assert.True(setup.Start(Servers, _logs, Key, false), setup.LastErrorMessage);
				Assert.True(exited.Wait(TimeSpan.FromSeconds(30)), "ProcessExited was not raised");
			}
			Assert.Equal(Codes.NoError, setup.ProcessExitCode);
			File.Delete(ParameterFileFromToolLog());
		}

		[Fact]
		public void InvalidInputsAreRefusedWithTheirMessage()
		{
			string notExe = Path.Combine(_logs.FullName, "tool.txt");
			File.WriteAllText(notExe, "");
			string missingTool = Path.Combine(_logs.FullName, "missing.exe");
			var missingFolder = new DirectoryInfo(Path.Combine(_logs.FullName, "missing"));

			void Refused(string tool, DirectoryInfo logs, List<SafeZoneServer> servers, string key, string message)
			{
				var setup = new SafeZoneSetup { SetupToolFilePath = tool };
				Assert.False(setup.Start(servers, logs, key, true));
				Assert.Equal(message, setup.LastErrorMessage);
			}

			// Each case breaks only one input, so each message is checked alone.
			Refused(null, _logs, Servers, Key, "File path to SafeZone Setup is null or empty.");
			Refused(Tool, missingFolder, Servers, Key, "Log file path is invalid (not specified, not existing or not writable).");
			Refused(missingTool, _logs, Servers, Key, "SafeZone Setup (" + missingTool + ") not found");
			Refused(notExe, _logs, Servers, Key, "SafeZone Setup (" + notExe + ") is not an exe file");
			Refused(Tool, _logs, new List<SafeZoneServer>(), Key, "SafeZone server list input parameter is empty");
			Refused(Tool, _logs, Servers, Key.Substring(1), "Empty or invalid (too short) security key provided as input parameter");
			// No refused start writes the tool log.
			Assert.False(File.Exists(Path.Combine(_logs.FullName, "SafeZoneSetup.log")));
		}

		[Fact]
		public void EncryptionRoundTripsAndRejectsWrongPasswordAndAlteredMessage()
		{
			Assert.True(AESEncryption.RunUnitTest());

			const string accented = "Gr\u00fc\u00dfe aus K\u00f6ln";
			// Non-ASCII text must survive both round trips.
			Assert.Equal(accented, AESEncryption.Decrypt(AESEncryption.Encrypt(accented, Key), Key));
			string sealedText = AESEncryption.EncryptWithAuthentication(accented, Key);
			Assert.Equal(accented, AESEncryption.DecryptWithAuthentication(sealedText, Key));

			// A truncated message too short for salts, IV and HMAC fails like any other.
			string truncated = Convert.ToBase64String(Convert.FromBase64String(sealedText).Take(20).ToArray());
			// A failed check gives an empty string rather than an exception.
			Assert.Equal("", AESEncryption.DecryptWithAuthentication(truncated, Key));
		}
	}
}
