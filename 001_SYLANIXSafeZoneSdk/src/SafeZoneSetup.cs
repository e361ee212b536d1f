using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using log4net;
using log4net.Config;

namespace SYLANIX.SafeZoneSdk
{
	/// <summary>
	/// Main class for SYLANIX.SafeZoneSetup control.
	/// </summary>
	public sealed class SafeZoneSetup
	{
		/// <summary>
		/// Exit codes the setup tool can return. Process exit codes outside this set are reported
		/// as UnknownError, never cast through.
		/// </summary>
		public enum SafeZoneSetupErrorCodes : int
		{
			NoError							= 0,
			LogPathAccessError				= -99,
			EmptyFile                       = -100,
			FileNotEncrypted                = -101,
			FileAccessError					= -102,
			WrongDecryptionPassword			= -103,
			InvalidFileFormat               = -104,
			FileExpired						= -105,
			FileNotFound					= -106,
			UnknownError					= -1000
		}

		/// <summary>
		/// Only one tool process per instance. A new Start detaches, kills and disposes the previous
		/// one before launching.
		/// </summary>
		private Process		_process;

		/// <summary>
		///   Provides access to the log4net logger.
		/// </summary>
		private static readonly ILog		MLog;


		/// <summary>
		///   Static constructor for the <see cref="SafeZoneSetup" /> type.
		/// </summary>
		static SafeZoneSetup()
		{
			// The logger and the log4net configuration are set up once per type, before any
			// instance is used.
			MLog = LogManager.GetLogger( MethodBase.GetCurrentMethod().DeclaringType );
			XmlConfigurator.Configure();
		}


		/// <summary>
		/// The path to the setup tool executable
		/// </summary>
		public string SetupToolFilePath { get; set; }

		/// <summary>
		/// Event called when the setup tool process runs in background and exits
		/// </summary>
		public event EventHandler ProcessExited;

		/// <summary>
		/// Starts the setup tool using the provided server configuration and security key. If requested,
		/// the call blocks until the process exits.
		/// </summary>
		/// <param name="iSafeZoneServers">List of SafeZone server configurations to apply</param>
		/// <param name="iLogPath">Path for the setup log file</param>
		/// <param name="iSecurityKey">Security key used to encrypt the setup parameter file</param>
		/// <param name="iBlocking">Boolean flag defining if the call is blocking</param>
		/// <returns>True if the setup tool process was started successfully, false otherwise</returns>
		public bool			Start(List< SafeZoneServer > iSafeZoneServers, DirectoryInfo iLogPath,
								  string iSecurityKey, bool iBlocking)
		{
			return Start( iSafeZoneServers, iLogPath, iSecurityKey, iBlocking, null );
		}

		/// <summary>
		/// Starts the setup tool using the provided server configuration and security key. If requested,
		/// the call blocks until the process exits.
		/// </summary>
		/// <param name="iSafeZoneServers">List of SafeZone server configurations to apply</param>
		/// <param name="iLogPath">Path for the setup log file</param>
		/// <param name="iSecurityKey">Security key used to encrypt the setup parameter file</param>
		/// <param name="iBlocking">Boolean flag defining if the call is blocking</param>
		/// <param name="iLocalization">Desired language of the GUI, defaults to en-US</param>
		/// <returns>True if the setup tool process was started successfully, false otherwise</returns>
		public bool			Start(List< SafeZoneServer > iSafeZoneServers, DirectoryInfo iLogPath,
								  string iSecurityKey, bool iBlocking, CultureInfo iLocalization = null)
		{
			//-------------------------------------------------------------------------------
			// 1. Check input arguments

			if ( String.IsNullOrEmpty( SetupToolFilePath ) )
			{
				LastErrorMessage			= "File path to SafeZone Setup is null or empty.";
				MLog.Error( LastErrorMessage );

				return false;
			}

			// Only existence is checked here. A folder that exists but cannot be written still
			// passes.
			if ( (iLogPath == null) || !iLogPath.Exists )
			{
				LastErrorMessage			= "Log file path is invalid (not specified, not existing or not writable).";
				MLog.Error( LastErrorMessage );

				return false;
			}

			if ( !File.Exists( SetupToolFilePath ) )
			{
				LastErrorMessage			= "SafeZone Setup (" + SetupToolFilePath + ") not found";
				MLog.Error( LastErrorMessage );

				return false;
			}

			if ( !Path.GetExtension( SetupToolFilePath ).Equals( ".exe", StringComparison.OrdinalIgnoreCase ) )
			{
				LastErrorMessage			= "SafeZone Setup (" + SetupToolFilePath + ") is not an exe file";
				MLog.Error( LastErrorMessage );

				return false;
			}

			// A null list throws here rather than returning false, because this check runs before
			// the try blocks.
			if ( !iSafeZoneServers.Any() )
			{
				LastErrorMessage			= "SafeZone server list input parameter is empty";
				MLog.Error( LastErrorMessage );

				return false;
			}

			// Only the length is checked, at 32 characters or more. The content of the key is
			// passed on unchanged.
			if ( (iSecurityKey == null) || iSecurityKey.Length < 32 )
			{
				LastErrorMessage			= "Empty or invalid (too short) security key provided as input parameter";
				MLog.Error( LastErrorMessage );

				return false;
			}

			//-------------------------------------------------------------------------------
			// 2. Generate content to write setup parameter file

			// We calculate the number of seconds since epoch to identify the version of the file.
			TimeSpan		epochTimeSpan = DateTime.UtcNow.Subtract( new DateTime( 1970, 1, 1, 0, 0, 0, DateTimeKind.Utc ) );

			// We prepare the setup parameter file as encrypted XML
			string			encryptedSetupParamFileContent =
							AESEncryption.EncryptWithAuthentication(
																	iSafeZoneServers.Aggregate( String.Format( "<DB_EdgeSite timestamp=\"{0}\">\n  <DEVICES/>\n",
																											   ( long )epochTimeSpan.TotalSeconds ),
																							    ( current, iSafeZoneServer ) =>
																							    current +
																							    iSafeZoneServer.WriteToXmlFormat() ) +
																	"</DB_EdgeSite>\n", iSecurityKey );

			//-------------------------------------------------------------------------------
			// 3. Write encrypted setup parameter to file

			// We first prepare the filename for the setup parameter file. Start by
			// create a "valid" random file name
			var				setupParamFileName = Path.GetRandomFileName().Split( new[] { '.' }, StringSplitOptions.RemoveEmptyEntries )[ 0 ] + ".bin";

			// then validate whether the file exists in Temp space and remove it, if it exists
			var				setupParamFilePath = Path.Combine( Path.GetTempPath(),
															   setupParamFileName );

			// The random name makes a clash unlikely. Any clash is deleted first so the tool never
			// reads an older file.
			if ( File.Exists( setupParamFilePath ) )
			{
				MLog.Info( "Removing existing file " + setupParamFilePath );

				File.Delete( setupParamFilePath );
			}

			// Write the content of the setup parameter file
			try
			{
				// The encrypted text is written as ASCII, so it must contain no characters outside
				// ASCII.
				File.WriteAllText( setupParamFilePath,
								   encryptedSetupParamFileContent,
								   Encoding.ASCII );

				MLog.Info( String.Format( "Successfully written {0} bytes to file {1}", encryptedSetupParamFileContent.Length, setupParamFilePath ) );
			}
			catch(Exception ex)
			{
				LastErrorMessage			= "An exception has been caught while creating parameter file " +
											setupParamFilePath + ": " + ex.Message;

				MLog.Error( "An exception has been caught while creating parameter file " + setupParamFilePath, ex );

				return false;
			}

			//-------------------------------------------------------------------------------
			// 4. Setup process

			// Set language to en-US by default
			if ( iLocalization == null )
			{
				MLog.Info( "No desired interface language, defaulting to en-US" );

				// Only the two-letter language is passed on. For example, en-US becomes
				// "--lang=en".
				iLocalization			= new CultureInfo( "en-US" );
			}

			// UseShellExecute must be false so the working directory and the quoted arguments go
			// straight to the executable.
			var				setupProcessStartInfo = new ProcessStartInfo
								{
								CreateNoWindow			= false,
								WorkingDirectory		= Path.GetDirectoryName( SetupToolFilePath ),
								FileName				= SetupToolFilePath,
								Arguments				= "\"" + setupParamFilePath + "\"" +
														" -logpath \"" + iLogPath.FullName + "\"" +
														" --lang=" + iLocalization.TwoLetterISOLanguageName,
								UseShellExecute			= false
								};

			MLog.Info( "Starting process \"" + setupProcessStartInfo.FileName + "\"" +
						" in directory \"" + setupProcessStartInfo.WorkingDirectory + "\"" +
						" with arguments \"" + setupProcessStartInfo.Arguments + "\"" );

			// Every step below that throws, such as Kill on a process already gone or a failed
			// start, ends in false. This catch does not log.
			try
			{
				if ( _process != null )
				{
					_process.Exited			-= Process_Exited;

					if ( !_process.HasExited )
					{
						_process.Kill();
					}

					_process.Dispose();

					_process			= null;
				}

				_process				= Process.Start( setupProcessStartInfo );

				// A tool that exits at once counts as a failed start. In that case its exit code
				// is put into the message.
				if ( (_process == null) ||
					 _process.HasExited )
				{
					LastErrorMessage	= String.Format( "An error occurred while starting process {0}. Exit code: {1}",
														 SetupToolFilePath, _process?.ExitCode );

					MLog.Error( LastErrorMessage );

					return false;
				}

				// An empty message after a true result means the last Start succeeded.
				LastErrorMessage		= "";

				if ( iBlocking )
				{
					_process.WaitForExit();

					// Enum.IsDefined keeps ProcessExitCode within the named values. For example,
					// exit code -103 becomes WrongDecryptionPassword, and 7 becomes UnknownError.
					if ( Enum.IsDefined( typeof(SafeZoneSetupErrorCodes), _process.ExitCode ) )
					{
						ProcessExitCode	= ( SafeZoneSetupErrorCodes ) _process.ExitCode;

						MLog.Info( String.Format( "(B) Process exited with code {0}", ProcessExitCode ) );
					}
					else
					{
						ProcessExitCode = SafeZoneSetupErrorCodes.UnknownError;

						MLog.Info( String.Format( "(B) Process exited with unknown error code {0}", _process.ExitCode ) );
					}
				}
				else
				{
					// NoError here only means the tool is running. The real code is set by
					// Process_Exited, which is attached before events are enabled so that a tool
					// that has already exited still raises it.
					ProcessExitCode			= SafeZoneSetupErrorCodes.NoError;

					// Exited fires only when EnableRaisingEvents is true. The handler runs on a
					// thread-pool thread, not the caller's thread.
					_process.Exited			+= Process_Exited;
					_process.EnableRaisingEvents
											= true;
				}

				return true;
			}
			catch(Exception ex)
			{
				LastErrorMessage			= "An exception has been caught while starting process " + SetupToolFilePath +
											". Exception: " + ex.Message;

				return false;
			}
		}

		/// <summary>
		/// Reads the process that raised the event, not _process, which a later Start may have
		/// replaced or disposed before this runs.
		/// </summary>
		private void		Process_Exited(object sender, EventArgs e)
		{
			var				process = ( Process ) sender;

			if ( Enum.IsDefined( typeof(SafeZoneSetupErrorCodes), process.ExitCode ) )
			{
				ProcessExitCode	= ( SafeZoneSetupErrorCodes ) process.ExitCode;

				MLog.Info( String.Format( "(NB) Process exited with code {0}", ProcessExitCode ) );
			}
			else
			{
				ProcessExitCode = SafeZoneSetupErrorCodes.UnknownError;

				MLog.Info( String.Format( "(NB) Process exited with unknown error code {0}", process.ExitCode ) );
			}

			// The event carries no arguments. Subscribers read ProcessExitCode from the sender.
			ProcessExited?.Invoke( this, null );
		}

		public string		LastErrorMessage { get; private set; }
		public SafeZoneSetupErrorCodes	ProcessExitCode { get; private set; }
	}
}
