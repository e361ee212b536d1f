/*
 * Drives the update server end to end and checks the rules its endpoints rest on. The first test
 * prepares what the start script would prepare, runs UpdateServer.Start on a background task and
 * polls until a token can be fetched. It then talks to the client port and the administration port
 * through Call and decodes replies with Read. The other tests exercise SessionHelper's download
 * slots, CustomQueryStringConverter, the CORS header set by HttpMessageInspector and the bearer
 * check of AuthorizationManagerService, all without a running host. Process-wide state such as
 * environment variables, the current directory and httpcfg bindings is put back in finally.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization.Json;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Lanratra.AutoUpdate.Base.Serializable;
using Lanratra.AutoUpdate.Base.ServiceContracts;
using Lanratra.AutoUpdate.UpdateServer.Helper;
using Lanratra.AutoUpdate.UpdateServer.Managers;
using Lanratra.AutoUpdate.UpdateServer.Services;
using Lanratra.AutoUpdate.UpdateServer.Services.Behavior;
using Xunit;

namespace Lanratra.Tests
{
	/// <summary>
	/// The update server started as its service starts it, answering over HTTPS, and the rules its endpoints rest on.
	/// </summary>
	[Collection("UpdateServer")]
	public class UpdateServerHostTests
	{
		/// <summary>
		/// Client report used as the JSON body of SendInformation and GetUpdates: one installed
		/// bundle with two products. Its IPAdress is what the administrator's client list and the
		/// groups file are later checked for.
		/// </summary>
		private const string CLIENT = "{\"IPAdress\":\"10.1.2.3\",\"InstalledBundles\":[{\"Bundle\":1,\"Version\":\"7.3.1\",\"ProductInformationList\":[{\"Product\":0,\"Version\":\"7.3.1\"},{\"Product\":1,\"Version\":\"7.3.1\"}]}]}";

		[Fact]
		public async Task StartedServerAnswersAClientAndTheAdministratorOverHttps()
		{
			// A fresh folder under the temp path serves as the installation directory, and its
			// config subfolder as the configuration directory; finally deletes it.
			var dir = Path.Combine(Path.GetTempPath(), "host-" + Guid.NewGuid().ToString("N"));
			// The client host listens on port and the administration host on port + 1, so both
			// ports must be free.
			var port = FreePortPair();
			// The previous values are kept so that finally can restore the process as it was.
			var installation = System.Environment.GetEnvironmentVariable("LANRATRA_INSTALLATION_DIRECTORY");
			var configuration = System.Environment.GetEnvironmentVariable("LANRATRA_CONFIGURATION_DIRECTORY");
			var currentDirectory = System.Environment.CurrentDirectory;
			// RegisterVms returns a handle whose Dispose undoes the registration; finally disposes
			// it.
			var vms = TestEnvironment.RegisterVms();
			try
			{
				// What the start script does: a certificate next to the program bound to both ports, an installed VMS, the
				// directories' settings; here also the configuration's port, and no downloads from the vendor.
				var certificate = Path.Combine(AppContext.BaseDirectory, "certificate.p12");
				Directory.CreateDirectory(Path.Combine(dir, "config"));
				// The certificate is generated once beside the test binaries and reused by later
				// runs.
				if (!File.Exists(certificate))
					Run("bash", $"\"{TestEnvironment.RepositoryPath("stubs", "UpdateServer", "make-certificate.sh")}\" \"{certificate}\"");
				// Run fails the test if httpcfg exits with a non-zero code, so a binding that
				// cannot be made stops the test here.
				foreach (var p in new[] { port, port + 1 })
					Run("httpcfg", $"-add -port {p} -p12 \"{certificate}\" -pwd <certificate-password>");
				System.Environment.SetEnvironmentVariable("LANRATRA_INSTALLATION_DIRECTORY", dir);
				System.Environment.SetEnvironmentVariable("LANRATRA_CONFIGURATION_DIRECTORY", Path.Combine(dir, "config"));
				System.Environment.CurrentDirectory = dir;
				// Written before the server is created, so the port it reads on start is the one
				// found above.
				File.WriteAllText(Path.Combine(dir, "config", DataAccessManager.SERVER_CONFIGURATION_FILE),
					$"<ServerConfiguration><Port>{port}</Port><DownloadFromInternet>Nothing</DownloadFromInternet></ServerConfiguration>");

				var server = new Lanratra.AutoUpdate.UpdateServer.UpdateServer();
				using (var stop = new CancellationTokenSource())
				{
					// Start blocks until the token is cancelled, so it runs on a thread-pool task,
					// and that task is kept to await its end.
					var run = Task.Run(() => server.Start(stop.Token));
					string token = null;
					// Polls GetToken up to 120 times, 500 ms apart (about a minute), while the
					// hosts open; a WebException means nothing answers yet. If Start ends early,
					// for example by throwing, the loop stops and Assert.NotNull fails.
					for (var i = 0; token == null && i < 120 && !run.IsCompleted; i++)
					{
						// The token arrives as a JSON string literal, so its surrounding quotes
						// are trimmed.
						try { token = Call($"https://127.0.0.1:{port}/Auth/GetToken").Trim('"'); }
						catch (WebException) { await Task.Delay(500); }
					}
					Assert.NotNull(token);

					// The client has to report first; GetUpdates with the same payload is then
					// expected to offer two entries.
					Call($"https://127.0.0.1:{port}/Update/SendInformation", token, CLIENT);
					Assert.Equal(2, Read<UpdateListInformation>(Call($"https://127.0.0.1:{port}/Update/GetUpdates", token, CLIENT)).UpdateList.Count);
					// The administration contract answers on port + 1, and the reported client is
					// expected there as the only one.
					Assert.Equal("10.1.2.3", Read<ClientInformation[]>(Call($"https://127.0.0.1:{port + 1}/Admin/GetAllClients", token)).Single().IPAdress);
					// The published lists are set only by the administrator, never through the client host.
					Assert.Throws<WebException>(() => Call($"https://127.0.0.1:{port}/Download/SetUpdateListInformation", token, "{\"UpdateList\":[{\"Version\":\"9.9.9\"}]}"));

					// Cancelling the token is how the server is stopped. The run task must end
					// within 30 seconds; otherwise WhenAny returns the delay and Assert.Same
					// fails.
					stop.Cancel();
					Assert.Same(run, await Task.WhenAny(run, Task.Delay(TimeSpan.FromSeconds(30))));
					// Disposed only after Start has returned.
					server.Dispose();
				}
				// Read from disk after shutdown: the groups file must hold the reported address,
				// and the update list file must lack the version the refused call tried to set.
				Assert.Contains("10.1.2.3", File.ReadAllText(Path.Combine(dir, "config", DataAccessManager.GROUPS_FILE)));
				Assert.DoesNotContain("9.9.9", File.ReadAllText(Path.Combine(dir, "config", DataAccessManager.UPDATE_LIST_FILE)));
			}
			finally
			{
				// Bindings are removed even when the test failed. check is false, so a binding
				// that was never made does not fail the test from finally.
				foreach (var p in new[] { port, port + 1 })
					Run("httpcfg", $"-del -port {p}", false);
				vms.Dispose();
				System.Environment.SetEnvironmentVariable("LANRATRA_INSTALLATION_DIRECTORY", installation);
				System.Environment.SetEnvironmentVariable("LANRATRA_CONFIGURATION_DIRECTORY", configuration);
				System.Environment.CurrentDirectory = currentDirectory;
				if (Directory.Exists(dir))
					Directory.Delete(dir, true);
			}
		}

		/// <summary>
		/// Asks the OS for an ephemeral port by binding port 0, then tries to bind the next port
		/// too. If that throws a SocketException, the first listener is stopped and a new pair is
		/// tried. For example, if 40000 is given but 40001 is taken, 40000 is released and the loop
		/// starts again. Both listeners are stopped before the port is returned, so the server can
		/// bind them.
		/// </summary>
		private static int FreePortPair()
		{
			while (true)
			{
				var first = new TcpListener(IPAddress.Any, 0);
				first.Start();
				var port = ((IPEndPoint)first.LocalEndpoint).Port;
				try
				{
					var second = new TcpListener(IPAddress.Any, port + 1);
					second.Start();
					second.Stop();
					return port;
				}
				catch (SocketException)
				{
				}
				finally
				{
					first.Stop();
				}
			}
		}

		/// <summary>
		/// Starts the process without the shell and captures both streams. Standard output is read
		/// asynchronously while standard error is read to the end, so neither pipe fills up and
		/// blocks the child. When check is true, a non-zero exit code fails with the command line
		/// and everything it printed.
		/// </summary>
		private static void Run(string file, string arguments, bool check = true)
		{
			using (var process = Process.Start(new ProcessStartInfo(file, arguments) { UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true }))
			{
				var output = process.StandardOutput.ReadToEndAsync();
				var error = process.StandardError.ReadToEnd();
				process.WaitForExit();
				if (check)
					Assert.True(process.ExitCode == 0, file + " " + arguments + ": " + output.Result + error);
			}
		}

		/// <summary>
		/// An HTTPS call that accepts the server's self-signed certificate; a body makes it a JSON POST.
		/// </summary>
		private static string Call(string url, string token = null, string json = null)
		{
			var request = (HttpWebRequest)WebRequest.Create(url);
			request.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => true;
			// Without a token no Authorization header is sent, which is how the auth endpoint is
			// reached.
			if (token != null)
				request.Headers[HttpRequestHeader.Authorization] = "Bearer " + token;
			if (json != null)
			{
				// Without a body the request stays a GET.
				request.Method = "POST";
				request.ContentType = "application/json";
				var body = Encoding.UTF8.GetBytes(json);
				using (var stream = request.GetRequestStream())
					stream.Write(body, 0, body.Length);
			}
			// GetResponse throws WebException for error statuses; the polling loop and the refused
			// SetUpdateListInformation call rely on that.
			using (var response = request.GetResponse())
			using (var reader = new StreamReader(response.GetResponseStream()))
				return reader.ReadToEnd();
		}

		/// <summary>
		/// Turns a reply body into T with DataContractJsonSerializer, so the JSON member names must
		/// match the data contracts' names.
		/// </summary>
		private static T Read<T>(string json) =>
			(T)new DataContractJsonSerializer(typeof(T)).ReadObject(new MemoryStream(Encoding.UTF8.GetBytes(json)));

		[Fact]
		public void FiftySessionsDownloadAtOnceAndAnExpiredSessionLosesItsSlot()
		{
			// The helper reads the current client's address from caller, so setting caller.Address
			// before a call switches which client the call acts for.
			var caller = new Caller();
			var sessions = new SessionHelper(caller);
			// Clients reserving and releasing at once (one session a thread), while the count purges expired sessions,
			// leave every slot free.
			Parallel.For(0, 8, _ =>
			{
				// 8 threads by 20000 rounds gives 160,000 reserve and release pairs. A slot lost
				// or counted twice would surface in the fifty-slot checks below.
				for (var i = 0; i < 20000; i++)
				{
					sessions.IsDownloadSlotAvailable();
					sessions.ReserveClientDownloadSlot();
					sessions.ReleaseClientDownloadSlot();
				}
			});
			// Fifty distinct addresses each reserve a slot, which fills what the test expects to
			// be the limit.
			for (var i = 0; i < 50; i++)
			{
				caller.Address = "10.0.0." + i;
				Assert.True(sessions.IsDownloadSlotAvailable());
				sessions.ReserveClientDownloadSlot();
			}

			caller.Address = "10.0.1.1";
			// A fifty-first client is refused, while a client already holding a slot is still told
			// one is available.
			Assert.False(sessions.IsDownloadSlotAvailable());
			caller.Address = "10.0.0.7";
			Assert.True(sessions.IsDownloadSlotAvailable());
			sessions.ReleaseClientDownloadSlot();
			caller.Address = "10.0.1.1";
			Assert.True(sessions.IsDownloadSlotAvailable());
			sessions.ReserveClientDownloadSlot();

			// A session last seen more than five minutes ago is dropped with its slot before the next count.
			caller.Address = "10.0.1.2";
			Assert.False(sessions.IsDownloadSlotAvailable());
			caller.Address = "10.0.0.8";
			sessions.RefreshClientInformation(new ClientInformation { IPAdress = "10.0.0.8", LastSeen = DateTime.Now.AddMinutes(-6) });
			caller.Address = "10.0.1.2";
			Assert.True(sessions.IsDownloadSlotAvailable());
			caller.Address = "10.0.0.8";
			Assert.Null(sessions.GetClientInformationBySessionId());
		}

		[Fact]
		public void QueryListsAreCommaSeparatedAndOtherTypesFallToTheBaseConverter()
		{
			// List<long> and List<int> travel as comma-separated text. An item that does not parse
			// is skipped ("1,x,3" gives 1 and 3), an empty string gives an empty list and null
			// gives an empty string. An int goes to the base converter, which throws on "seven".
			var converter = new CustomQueryStringConverter();
			Assert.True(converter.CanConvert(typeof(List<long>)) && converter.CanConvert(typeof(List<int>)));
			Assert.Equal(new List<long> { 1, 3 }, (List<long>)converter.ConvertStringToValue("1,x,3", typeof(List<long>)));
			Assert.Empty((List<int>)converter.ConvertStringToValue("", typeof(List<int>)));
			Assert.Equal("4,5", converter.ConvertValueToString(new List<int> { 4, 5 }, typeof(List<int>)));
			Assert.Equal("", converter.ConvertValueToString(null, typeof(List<long>)));
			Assert.Equal(7, converter.ConvertStringToValue("7", typeof(int)));
			Assert.ThrowsAny<Exception>(() => converter.ConvertStringToValue("seven", typeof(int)));
		}

		[Fact]
		public void RepliesAllowEveryOriginUnlessTheOperationNamedOne()
		{
			// Builds a bare reply, adds an HTTP response property if one is given, runs
			// BeforeSendReply and returns the resulting origin header. The expectation is that the
			// inspector writes "*" when no property or no origin header exists, and leaves an
			// origin set by the operation untouched.
			string Origin(HttpResponseMessageProperty property)
			{
				var reply = Message.CreateMessage(MessageVersion.None, "reply");
				if (property != null)
					reply.Properties.Add(HttpResponseMessageProperty.Name, property);
				new HttpMessageInspector().BeforeSendReply(ref reply, null);
				return ((HttpResponseMessageProperty)reply.Properties[HttpResponseMessageProperty.Name]).Headers["Access-Control-Allow-Origin"];
			}

			var named = new HttpResponseMessageProperty();
			named.Headers["Access-Control-Allow-Origin"] = "https://admin.example";
			Assert.Equal("*", Origin(null));
			Assert.Equal("*", Origin(new HttpResponseMessageProperty()));
			Assert.Equal("https://admin.example", Origin(named));
		}

		/// <summary>
		/// Subclass that reaches the protected CheckAccessCore. Admits builds an incoming message
		/// with an optional Authorization header and an OperationContext whose endpoint dispatcher
		/// carries the contract name, then returns the verdict.
		/// </summary>
		private class Authorization : AuthorizationManagerService
		{
			public Authorization(string secret) : base(secret) { }

			public bool Admits(string contract, string authorization)
			{
				var request = new HttpRequestMessageProperty();
				if (authorization != null)
					request.Headers[HttpRequestHeader.Authorization] = authorization;
				var message = Message.CreateMessage(MessageVersion.None, "call");
				message.Properties.Add(HttpRequestMessageProperty.Name, request);
				// The channel only gives OperationContext something to wrap; no call is made over
				// it, so nothing has to listen at that address.
				var channel = new ChannelFactory<IAuthorizationManagerContract>(new BasicHttpBinding(), "http://127.0.0.1/").CreateChannel();
				var context = new OperationContext((IContextChannel)channel)
				{
					EndpointDispatcher = new EndpointDispatcher(new EndpointAddress("https://127.0.0.1/" + contract), contract, "http://tempuri.org/")
				};
				// Mono's OperationContext takes the incoming message only from its dispatcher.
				typeof(OperationContext).GetProperty("IncomingMessage", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(context, message);
				return CheckAccessCore(context);
			}
		}

		/// <summary>
		/// Tokens from this instance are admitted for a protected contract when prefixed with
		/// Bearer in any case, while the auth contract needs no header. Rebuilding the token from
		/// its first two dot-separated parts, with the second upper-cased, still passes. A missing
		/// header, a token without the scheme, a token of a server with another secret and only the
		/// first part are all refused.
		/// </summary>
		[Fact]
		public void OnlyTheAuthEndpointAndCallsWithATokenOfThisServerAreAdmitted()
		{
			var authorization = new Authorization("secret");
			var token = authorization.GetToken();

			Assert.True(authorization.Admits(nameof(IAuthorizationManagerContract), null));
			Assert.True(authorization.Admits(nameof(IUpdateClientContract), "Bearer " + token));
			Assert.True(authorization.Admits(nameof(IUpdateServerAdministrationContract), "bearer " + token.Split('.')[0] + "." + token.Split('.')[1].ToUpperInvariant()));
			Assert.False(authorization.Admits(nameof(IUpdateClientContract), null));
			Assert.False(authorization.Admits(nameof(IUpdateClientContract), token));
			Assert.False(authorization.Admits(nameof(IUpdateClientContract), "Bearer " + new Authorization("other").GetToken()));
			Assert.False(authorization.Admits(nameof(IUpdateClientContract), "Bearer " + token.Split('.')[0]));
		}
	}
}
