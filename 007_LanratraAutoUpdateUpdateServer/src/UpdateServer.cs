using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Threading;
using System.Threading.Tasks;
using Lanratra.AutoUpdate.Base.Factories;
using Lanratra.AutoUpdate.Base.Helper;
using Lanratra.AutoUpdate.Base.ServiceContracts;
using Lanratra.AutoUpdate.UpdateServer.Environment;
using Lanratra.AutoUpdate.UpdateServer.Helper;
using Lanratra.AutoUpdate.UpdateServer.Managers;
using Lanratra.AutoUpdate.UpdateServer.Proxies;
using Lanratra.AutoUpdate.UpdateServer.Services;
using Lanratra.AutoUpdate.UpdateServer.Services.Behavior;
using SolneDor.Base;
using SolneDor.BusinessLogic;

namespace Lanratra.AutoUpdate.UpdateServer
{
	public class UpdateServer : Base.WindowsService.IWindowsService
	{
		private readonly ILogger _log = LoggerFactory.GetLogger(typeof(UpdateServer));

		/// <summary>
		/// Holds only hosts whose Open succeeded, in opening order; Dispose stops each one.
		/// </summary>
		private readonly List<ServiceHost> _hosts = new List<ServiceHost>();

		/// <summary>
		/// Services that Dispose disposes; the download scheduler is not in this list because Start
		/// disposes it itself.
		/// </summary>
		private readonly List<IBaseServiceContract> _services = new List<IBaseServiceContract>();

		/// <summary>
		/// int.MaxValue stored as a long (2,147,483,647 bytes); it is the MaxReceivedMessageSize on
		/// every endpoint of both hosts.
		/// </summary>
		private const long APACHE_FILE_SERVER_MESSAGE_SIZE = int.MaxValue;

		/// <summary>
		/// Both this and the environment below are assigned at the start of Start, and every
		/// private helper except StopServiceHost reads them, so the helpers only work after Start
		/// has run that far.
		/// </summary>
		private System.IO.Abstractions.IFileSystem _fileSystem;

		private IUpdateServerEnvironment _updateServerEnvironment;

		/// <summary>
		/// The config file is looked up in ConfigurationDirectory; the log file is written to a
		/// "log" subfolder of InstallationDirectory.
		/// </summary>
		const string LOGGER_CONFIG_FILE = "updateserver.log4net.xml";
		const string LOGGER_LOGFILE = "updateserver.log";

		/// <summary>
		/// Returns only after the download scheduler's RunService returns or startup fails;
		/// cancellation during the product wait or scheduler surfaces as an exception that the
		/// catch below logs.
		/// </summary>
		public async Task Start(CancellationToken cancellationToken)
		{
			// Declared outside the try so the finally can dispose it; it stays null if startup
			// fails before it is created, hence the null-conditional call.
			IDownloadSchedulerService downloadSchedulerService = null;

			try
			{
				_fileSystem = new System.IO.Abstractions.FileSystem();
				_updateServerEnvironment = new UpdateServerEnvironment(_fileSystem);

				var bundleManagerFactory = new BundleManagerFactory(new Base.Manager.IBundleManager[]
				{
					new Base.Manager.BviBundleManager(_fileSystem, _updateServerEnvironment),
					new Base.Manager.VmsBundleManager(_fileSystem, _updateServerEnvironment),
					new Base.Manager.OcularisBundleManager(_fileSystem, _updateServerEnvironment),
				});

				// Runs before the logger configuration below is applied, and throws if no bundle
				// is found before cancellation.
				await WaitForInstalledProducts(cancellationToken, bundleManagerFactory);

				var configFile = _fileSystem.Path.Combine(_updateServerEnvironment.ConfigurationDirectory, LOGGER_CONFIG_FILE);
				var logFile = _fileSystem.Path.Combine(_updateServerEnvironment.InstallationDirectory, "log", LOGGER_LOGFILE);

			    new LogHelper(_fileSystem).UpdateLoggerConfigAndStartLogging(configFile, logFile);

				await StartSystemLogging(cancellationToken);

				IDataAccessManager dataAccessManager = new DataAccessManager(_fileSystem, _updateServerEnvironment);
				SessionHelper sessionHelper = new SessionHelper(new RemoteEndpointReader());

				// Must run before the port and timeouts are read from ServerConfigurationDAO
				// below, because it loads (or writes defaults for) that data; it throws when no
				// main bundle is installed.
				InitConfiguration(dataAccessManager, bundleManagerFactory);

				ICertificateManager certificateManager = new CertificateManager(_updateServerEnvironment);

				// This object also becomes each host's ServiceAuthorizationManager in
				// CreateServiceHostWithAuthorization, if it derives from that type.
				Lanratra.AutoUpdate.Base.ServiceContracts.IAuthorizationManagerContract authorizationManagerService = new AuthorizationManagerFactory(_fileSystem).CreateAuthorizationManagerService();

				IUploadManagerService uploadManagerService = new UploadManagerService(_fileSystem, dataAccessManager, sessionHelper);

				downloadSchedulerService = new DownloadSchedulerService(_fileSystem, _updateServerEnvironment, dataAccessManager, uploadManagerService, bundleManagerFactory);

				IUpdateClientContract updateClientServiceContractImpl = new UpdateClientService(
																		dataAccessManager,
				                                                          bundleManagerFactory,
				                                                          sessionHelper);

				IUpdateServerAdministrationContract updateServerAdministrationContract = new UpdateServerAdministrationService(
				                                                                               dataAccessManager, 
				                                                                               uploadManagerService, 
				                                                                               downloadSchedulerService);

				// These four are disposed in Dispose.
				_services.AddRange(new IBaseServiceContract[]
				                   {
					                   authorizationManagerService, 
					                   uploadManagerService, 
					                   updateClientServiceContractImpl,
					                   updateServerAdministrationContract
				});

				// One service object serves three contracts, so the public host gets three
				// endpoints backed by the same instance.
				var updateServerServiceProxy = new UpdateClientServiceProxy(updateClientServiceContractImpl, uploadManagerService, authorizationManagerService);

				var updateServerServiceHost = CreateServiceHostWithAuthorization(updateServerServiceProxy, certificateManager, authorizationManagerService, new Uri($"https://0.0.0.0:{dataAccessManager.ServerConfigurationDAO.DataObject.Port}"), dataAccessManager.ServerConfigurationDAO.DataObject.Port);

				AddUpdateServerEndpoint(dataAccessManager.ServerConfigurationDAO.DataObject.SendConnectionTimeout, updateServerServiceHost, typeof(IUpdateClientContract), "Update");
				AddUpdateServerEndpoint(dataAccessManager.ServerConfigurationDAO.DataObject.SendConnectionTimeout, updateServerServiceHost, typeof(SolneDor.UpdateServer.ServiceContracts.IUploadManagerContract), "Download");
				AddUpdateServerEndpoint(dataAccessManager.ServerConfigurationDAO.DataObject.SendConnectionTimeout, updateServerServiceHost, typeof(IAuthorizationManagerContract), "Auth");

				// Must follow the AddUpdateServerEndpoint calls, because the behavior copies the
				// first endpoint's binding and First() throws on a host with no endpoints.
				AddUpdateServerBehavior(updateServerServiceHost);

				updateServerServiceHost.Open();

				// Added only after a successful Open, so a host that failed to open is never
				// stopped by Dispose.
				_hosts.Add(updateServerServiceHost);

				var updateServerAdministrationServiceProxy = new UpdateServerAdministrationServiceProxy(updateServerAdministrationContract, authorizationManagerService);

				var updateServerAdministrationServiceHost = CreateServiceHostWithAuthorization(updateServerAdministrationServiceProxy, certificateManager, authorizationManagerService, new Uri($"https://127.0.0.1:{dataAccessManager.ServerConfigurationDAO.DataObject.Port + 1}"), dataAccessManager.ServerConfigurationDAO.DataObject.Port + 1);

				AddUpdateServerAdministrationEndpoint(updateServerAdministrationServiceHost, typeof(IUpdateServerAdministrationContract), "Admin");
				AddUpdateServerAdministrationEndpoint(updateServerAdministrationServiceHost, typeof(IAuthorizationManagerContract), "Auth");

				AddUpdateServerBehavior(updateServerAdministrationServiceHost);

				updateServerAdministrationServiceHost.Open();

				_hosts.Add(updateServerAdministrationServiceHost);

				_log.Info("Start", "Update server is running...");

				// Both imports must run before RemoveOldFiles, which deletes every file in the
				// update and patch directories.
				ImportPatchesFromOldLocation(bundleManagerFactory, dataAccessManager, uploadManagerService);
				ImportUpdatesFromOldLocation(bundleManagerFactory, dataAccessManager, uploadManagerService);

				RemoveOldFiles();

				// Start stays suspended here for as long as the scheduler runs.
				await downloadSchedulerService.RunService(cancellationToken);
			}
			catch (Exception ex)
			{
				// Swallowed after logging, so the caller cannot tell a failed start from a normal
				// return.
				_log.Error("Start", $"Failed to startup UpdateServer! Exception: {ex}");
			}
			finally
			{
				downloadSchedulerService?.Dispose();
			}
		}

		/// <summary>
		/// Turns on WSDL metadata over HTTPS only, using the host's first endpoint binding, and
		/// disables the HTTPS help page; it can run once per host, because adding a second
		/// ServiceMetadataBehavior to the behaviors collection throws.
		/// </summary>
		private void AddUpdateServerBehavior(ServiceHost host)
		{
			var serviceMetadataBehavior = new ServiceMetadataBehavior {
				HttpGetEnabled	= false,
				HttpsGetEnabled	= true,
				// Mono listens on 0.0.0.0 for pages without the endpoints' binding, which clashes with the administration host's 127.0.0.1 (HostNameComparisonMode.Exact).
				HttpsGetBinding	= host.Description.Endpoints.First().Binding
			};

			host.Description.Behaviors.Find<ServiceDebugBehavior>().HttpsHelpPageEnabled = false;

			host.Description.Behaviors.Add(serviceMetadataBehavior);
		}

		/// <summary>
		/// Loads all configuration, records which main bundle is installed, creates the environment
		/// directories, and writes the configuration back only when something changed. For example,
		/// a missing configuration (ReadAll returns false) with a main bundle installed ends with
		/// MainBundle set and WriteAll called. An existing configuration whose MainBundle already
		/// matches is not rewritten.
		/// </summary>
		private void InitConfiguration(IDataAccessManager dataAccessManager, IBundleManagerFactory bundleManagerFactory)
		{
			bool writeDataAccess = false;

			if (!dataAccessManager.ReadAll())
			{
				_log.Info("InitConfiguration", "New installation found!");

				writeDataAccess = true;
			}

			var mainBundleInformation = bundleManagerFactory.GetInstalledMainBundleInformation();

			if (mainBundleInformation == null)
			{
				// Thrown before anything is written, so a server without a main bundle never
				// persists a new configuration.
				throw new Exception("No main bundle detected! At least VMS or Ocularis must be installed.");
			}

			if (dataAccessManager.ServerConfigurationDAO.DataObject.MainBundle != mainBundleInformation.Bundle)
			{
				dataAccessManager.ServerConfigurationDAO.DataObject.MainBundle = mainBundleInformation.Bundle;

				_log.Info("InitConfiguration", $"Found an old installation older than 7.3. Main bundle detected {mainBundleInformation.Description}");

				writeDataAccess = true;
			}

			// Runs on every start, whether or not the configuration changed.
			_updateServerEnvironment.InitDirectories();

			if (writeDataAccess)
			{
				dataAccessManager.WriteAll();

				_log.Info("InitConfiguration", $"Changes in configuration files detected. Config files written! Download option is: {dataAccessManager.ServerConfigurationDAO.DataObject.DownloadFromInternet}!");
			}
		}

		/// <summary>
		/// Deletes three legacy configuration files, the contents of the update and patch
		/// directories, and their x64 and x86 subdirectories. It runs after the imports, so any zip
		/// files there have already been processed.
		/// </summary>
		private void RemoveOldFiles()
		{
			var filesForDeletion = new List<System.IO.Abstractions.IFileInfo>
			{
				_fileSystem.FileInfo.New(_fileSystem.Path.Combine(_updateServerEnvironment.ConfigurationDirectory, "patch.conf.xml")),
				_fileSystem.FileInfo.New(_fileSystem.Path.Combine(_updateServerEnvironment.ConfigurationDirectory, "upd.conf.xml")),
				_fileSystem.FileInfo.New(_fileSystem.Path.Combine(_updateServerEnvironment.ConfigurationDirectory, "upd64.conf.xml"))
			};

			var directoryForDeletion = new List<System.IO.Abstractions.IDirectoryInfo> 
			{
				_fileSystem.DirectoryInfo.New(_fileSystem.Path.Combine(_updateServerEnvironment.UpdateDirectory, "x64")),
				_fileSystem.DirectoryInfo.New(_fileSystem.Path.Combine(_updateServerEnvironment.UpdateDirectory, "x86"))
			};

			var fileHelper = new FileHelper(_fileSystem);

			fileHelper.DeleteFiles(filesForDeletion);

			fileHelper.DeleteFiles(_updateServerEnvironment.UpdateDirectory, "*.*");
			fileHelper.DeleteFiles(_updateServerEnvironment.PatchDirectory, "*.*");
			fileHelper.DeleteDirectories(directoryForDeletion);
		}

		/// <summary>
		/// Records each zip in the old update directory into the update list and persists the list.
		/// Each zip is then deleted, whether its import succeeded or not. When any file was found,
		/// the upload service reloads the list afterwards.
		/// </summary>
		private void ImportUpdatesFromOldLocation(IBundleManagerFactory bundleManagerFactory, IDataAccessManager dataAccessManager, IUploadManagerService uploadManagerService)
		{
			var updateFiles = _fileSystem.DirectoryInfo.New(_updateServerEnvironment.UpdateDirectory).GetFiles("*.zip");

			if (updateFiles.Any())
			{
				_log.Info("ImportUpdatesFromOldLocation", $"Found {updateFiles.Length} update file(s) at old location. Starting import...");

				foreach (var updateFile in updateFiles)
				{
					try
					{
						// A fresh manager is created for each file.
						var updateManager = new Base.Manager.UpdateManager(_fileSystem, bundleManagerFactory);

						updateManager.AddUpdateInformation(dataAccessManager.UpdateListInformationDAO.DataObject, updateFile);

						// Persisted after each file, so updates imported earlier are kept even if
						// a later file fails.
						dataAccessManager.UpdateListInformationDAO.Write();

						_log.Info("ImportUpdatesFromOldLocation", "Imported update " + updateFile.Name + " successfully.");
					}
					catch (Exception ex)
					{
						_log.Error("ImportUpdatesFromOldLocation", "Failed to import update file " + updateFile.Name + "! Message: " + ex.Message);
					}
					finally
					{
						// Runs on failure too, so a zip that could not be imported is removed
						// rather than retried on the next start.
						if (updateFile.Exists)
						{
							updateFile.Delete();
						}
					}
				}

				// Reloads the update list so the upload service sees the newly imported entries.
				uploadManagerService.LoadUpdateListInformation();

				_log.Info("ImportUpdatesFromOldLocation", $"{updateFiles.Length} update file(s) from old location imported!");
			}
		}

		/// <summary>
		/// Same flow as ImportUpdatesFromOldLocation, but for the patch directory and the patch
		/// list, with the installed bundle list queried again for each file.
		/// </summary>
		private void ImportPatchesFromOldLocation(IBundleManagerFactory bundleManagerFactory, IDataAccessManager dataAccessManager, IUploadManagerService uploadManagerService)
		{
			var patchFiles = _fileSystem.DirectoryInfo.New(_updateServerEnvironment.PatchDirectory).GetFiles("*.zip");

			if (patchFiles.Any())
			{
				_log.Info("ImportPatchesFromOldLocation", $"Found {patchFiles.Length} patch file(s) at old location. Starting import...");

				foreach (var patchFile in patchFiles)
				{
					try
					{
						var patchManager = new Base.Manager.PatchManager(_fileSystem, _updateServerEnvironment, bundleManagerFactory.GetInstalledBundleInformationList(true));

						patchManager.AddPatchInformation(dataAccessManager.PatchListInformationDAO.DataObject, patchFile);

						_log.Info("ImportPatchesFromOldLocation", "Imported " + patchFile.Name + " successfully.");

						// Persisted after each file, so patches imported earlier survive a later
						// failure.
						dataAccessManager.PatchListInformationDAO.Write();
					}
					catch (Exception ex)
					{
						_log.Error("ImportPatchesFromOldLocation", "Failed to import patch file " + patchFile.Name + "! Message: " + ex.Message);
					}
					finally
					{
						if (patchFile.Exists)
						{
							patchFile.Delete();
						}
					}
				}

				// Reloads the patch list so the upload service sees the newly imported entries.
				uploadManagerService.LoadPatchListInformation();

				_log.Info("ImportPatchesFromOldLocation", $"{patchFiles.Length} patch file(s) from old location imported!");
			}
		}

		/// <summary>
		/// Stops the hosts before disposing the services they dispatch to, so no requests reach a
		/// disposed service.
		/// </summary>
		public void Dispose()
		{
			_hosts.ForEach(StopServiceHost);

			_services.ForEach(s => s.Dispose());

			_log.Info("Start", "Update server stopped!");
		}

		/// <summary>
		/// Polls the bundle factory every 5 seconds until it reports at least one installed bundle,
		/// then logs a banner listing bundles, products and features with their versions.
		/// Cancellation during a delay throws from Task.Delay. If the token is already cancelled
		/// while the list is still empty, the loop exits and the explicit exception below is thrown
		/// instead.
		/// </summary>
		private async Task WaitForInstalledProducts(CancellationToken token, IBundleManagerFactory bundleManagerFactory)
		{
			_log.Info("WaitForInstalledProducts", "Waiting until at least one valid product is found...");

			var installedBundleInformationList = bundleManagerFactory.GetInstalledBundleInformationList(true);

			while (!installedBundleInformationList.Any() && !token.IsCancellationRequested)
			{
				await Task.Delay(TimeSpan.FromSeconds(5), token);

				installedBundleInformationList = bundleManagerFactory.GetInstalledBundleInformationList(true);
			}

			if (!installedBundleInformationList.Any())
			{
				_log.Error("WaitForInstalledProducts", "No valid product bundle found, UpdateServer won't start.");

				throw new Exception("No valid product bundle found, UpdateServer won't start.");
			}

			_log.Info("WaitForInstalledProducts", "");
			_log.Info("WaitForInstalledProducts", "***********************************************************");
			_log.Info("WaitForInstalledProducts", "*");
			_log.Info("WaitForInstalledProducts", "* AutoUpdate-Server has found the following products:");
			_log.Info("WaitForInstalledProducts", "*");

			foreach (var bundleInformation in installedBundleInformationList)
			{
				_log.Info("WaitForInstalledProducts", "* - " + bundleInformation.Description + " Version: " + bundleInformation.Version);

				foreach (var productInformation in bundleInformation.ProductInformationList)
				{
					_log.Info("WaitForInstalledProducts", "*   - " + productInformation.Description + " Version: " + productInformation.Version);

					foreach (var featureInformation in productInformation.FeatureInformationList)
					{
						_log.Info("WaitForInstalledProducts", "*     - " + featureInformation.Description + " Version: " + featureInformation.Version);
					}
				}
			}

			_log.Info("WaitForInstalledProducts", "*");
			_log.Info("WaitForInstalledProducts", "* Software Version " + new AssemblyHelper().GetAssemblyVersionWithUnderscore(Assembly.GetExecutingAssembly()));
			_log.Info("WaitForInstalledProducts", "* This version is reported from the executable directly, not from the registry.");
			_log.Info("WaitForInstalledProducts", "*");
			_log.Info("WaitForInstalledProducts", "***********************************************************");
		}

		private async Task StartSystemLogging(CancellationToken cancellationToken)
		{
			// Registers the callback that supplies installation details to the status logging.
			SystemStatusLogging.RegisterLogInformation(new SystemLogger(SolneDor.BusinessLogic.InstallationManager.GetInstance()).LogInstallationInformation);

			var intervalCalculator = new TimerIntervalCalculatorEvenMinutes(TimeSpan.FromMinutes(15));

			// Logs the system environment on a pool thread, then starts periodic status logging
			// with a 15-minute interval. When the token is cancelled, the continuation is
			// cancelled and the await throws.
			await	Task.Factory
						.StartNew(SystemStatusLogging.LogSystemEnvironment, cancellationToken)
						.ContinueWith(
						              (t) => {SystemStatusLogging.StartStatusLogging(intervalCalculator);},
						              cancellationToken);
		}

		/// <summary>
		/// Creates a host around the single given service instance and attaches the authorization
		/// manager and the server certificate. A certificate setup failure only logs a warning, and
		/// the host still takes whatever certificateManager.Certificate holds.
		/// </summary>
		private ServiceHost CreateServiceHostWithAuthorization(object hostProxy, ICertificateManager certificateManager, IAuthorizationManagerContract authorizationManagerService, Uri baseAddress, int port)
		{
			var host = new ServiceHost(hostProxy, baseAddress);

			// The "as" cast gives null when the service does not derive from
			// ServiceAuthorizationManager.
			host.Authorization.ServiceAuthorizationManager = authorizationManagerService as System.ServiceModel.ServiceAuthorizationManager;

			try
			{
				if (certificateManager.SetCertificate(port) != Error.OK)
				{
					_log.Warn("Start", "Error while setup certificate");
				}
			}
			catch (Exception ex)
			{
				_log.Warn("Start", "Exception while setup certificate" + ex.GetBaseException().Message);
			}

			host.Credentials.ServiceCertificate.Certificate = certificateManager.Certificate;
			// Client certificates are not validated; access decisions rest with the authorization
			// manager set above.
			host.Credentials.ClientCertificate.Authentication.CertificateValidationMode = System.ServiceModel.Security.X509CertificateValidationMode.None;

			return host;
		}

		private void AddUpdateServerEndpoint(double sendConnectionTimeout, ServiceHost updateServerServiceHost, Type contract, string address)
		{
			var binding = new WebHttpBinding(WebHttpSecurityMode.Transport);
			binding.Security.Transport.ClientCredentialType = HttpClientCredentialType.None;
			binding.Namespace = @"https://SolneDor." + address + "Service";
			binding.MaxReceivedMessageSize = APACHE_FILE_SERVER_MESSAGE_SIZE;
			binding.TransferMode = System.ServiceModel.TransferMode.Streamed;
			binding.SendTimeout = TimeSpan.FromMinutes(sendConnectionTimeout);

			var serviceEndpoint = updateServerServiceHost.AddServiceEndpoint(contract, binding, address);
			serviceEndpoint.Behaviors.Add(new CustomHttpBehavior());
			serviceEndpoint.Behaviors.Add(new HttpMessageInspectorBehavior());
		}

		private void AddUpdateServerAdministrationEndpoint(ServiceHost updateServerAdministrationServiceHost, Type contract, string address)
		{
			var binding = new WebHttpBinding(WebHttpSecurityMode.Transport);
			binding.Security.Transport.ClientCredentialType = HttpClientCredentialType.None;
			binding.Namespace = @"https://SolneDor." + address + "Service";
			binding.MaxReceivedMessageSize = APACHE_FILE_SERVER_MESSAGE_SIZE;
			binding.HostNameComparisonMode = HostNameComparisonMode.Exact;

			var serviceEndpoint = updateServerAdministrationServiceHost.AddServiceEndpoint(contract, binding, address);
			serviceEndpoint.Behaviors.Add(new CustomHttpBehavior());
			serviceEndpoint.Behaviors.Add(new HttpMessageInspectorBehavior());
		}

		/// <summary>
		/// Aborts a faulted host, because a faulted communication object cannot be closed
		/// gracefully; null entries are ignored.
		/// </summary>
		private void StopServiceHost(ICommunicationObject host)
		{
			if (host != null && host.State == CommunicationState.Faulted)
			{
				host.Abort();
			}
			else
			{
				host?.Close();
			}
		}
	}
}
