// Stand-in for the SafeZone setup tool, the outside program that SafeZoneSetup.Start launches.
// It takes the arguments as Start passes them ("<parameter file>" -logpath "<folder>" --lang=xx),
// checks the parameter file, appends a line naming it to SafeZoneSetup.log in the -logpath folder
// and exits with the matching SafeZoneSetupErrorCodes value (0 when the file is fine).
using System;
using System.IO;

namespace SafeZoneSetupTool
{
	public static class Program
	{
		private const int NoError = 0, LogPathAccessError = -99, EmptyFile = -100, FileNotEncrypted = -101,
			FileAccessError = -102, InvalidFileFormat = -104, FileNotFound = -106;

		// Salts (8 + 8), IV (16) and HMAC-SHA256 (32) around at least one 16-byte AES block.
		private const int HeaderAndHmacSize = 64, BlockSize = 16;

		public static int Main(string[] args)
		{
			string file = args.Length > 0 ? args[0] : null, logPath = null, lang = "en";
			for (int i = 1; i < args.Length; i++)
			{
				if (args[i] == "-logpath" && i + 1 < args.Length) logPath = args[++i];
				else if (args[i].StartsWith("--lang=")) lang = args[i].Substring(7);
			}

			if (string.IsNullOrEmpty(logPath) || !Directory.Exists(logPath))
			{
				Console.Error.WriteLine("SafeZoneSetupTool: no usable -logpath folder");
				return LogPathAccessError;
			}

			int code = Check(file);
			try
			{
				File.AppendAllText(Path.Combine(logPath, "SafeZoneSetup.log"),
					$"{DateTime.Now:yyyy-MM-dd HH:mm:ss} parameter file {file} (lang {lang}): exit code {code}{Environment.NewLine}");
			}
			catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
			{
				Console.Error.WriteLine("SafeZoneSetupTool: cannot write the log: " + ex.Message);
				return LogPathAccessError;
			}
			return code;
		}

		private static int Check(string file)
		{
			if (string.IsNullOrEmpty(file) || !File.Exists(file)) return FileNotFound;

			string text;
			try { text = File.ReadAllText(file).Trim(); }
			catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException) { return FileAccessError; }
			if (text.Length == 0) return EmptyFile;

			byte[] data;
			try { data = Convert.FromBase64String(text); }
			catch (FormatException) { return FileNotEncrypted; }

			int cipherLength = data.Length - HeaderAndHmacSize;
			return cipherLength >= BlockSize && cipherLength % BlockSize == 0 ? NoError : InvalidFileFormat;
		}
	}
}
