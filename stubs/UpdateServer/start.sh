#!/usr/bin/env bash
# Stand-in for the update server's Windows installer and service registration, and for netsh's sslcert binding:
# makes certificate.p12 next to the server when missing, binds it with httpcfg to Port and Port+1, registers a
# stand-in VMS installation when no bundle is registered, sets the product's directories and runs the server in
# the foreground under mono-service. Stop it with Ctrl+C or: kill $(cat <installation directory>/updateserver.lock)
set -euo pipefail
exe="${UPDATESERVER_EXE:-$(cd "$(dirname "$0")/../.." && pwd)/007_LanratraAutoUpdateUpdateServer/bin/Debug/net48/Lanratra.AutoUpdate.UpdateServer.exe}"
[ -f "$exe" ] || { echo "$exe is missing: build first (dotnet build Lanratra.sln)" >&2; exit 1; }
export LANRATRA_INSTALLATION_DIRECTORY="${LANRATRA_INSTALLATION_DIRECTORY:-$HOME/lanratra-updateserver}"
export LANRATRA_CONFIGURATION_DIRECTORY="${LANRATRA_CONFIGURATION_DIRECTORY:-$LANRATRA_INSTALLATION_DIRECTORY/config}"
config="$LANRATRA_CONFIGURATION_DIRECTORY/updateserver.conf.xml"
mkdir -p "$LANRATRA_CONFIGURATION_DIRECTORY"

# The port is the configuration's; UPDATESERVER_PORT sets it for a configuration not written yet.
if [ ! -f "$config" ] && [ -n "${UPDATESERVER_PORT:-}" ]; then
	echo "<ServerConfiguration><Port>$UPDATESERVER_PORT</Port></ServerConfiguration>" > "$config"
fi
port=$(sed -n 's:.*<Port>\([0-9]*\)</Port>.*:\1:p' "$config" 2>/dev/null || true)
port=${port:-8443}

# The password is the one CertificateManager opens the file with.
password='<certificate-password>'
cert="$(dirname "$exe")/certificate.p12"
[ -f "$cert" ] || bash "$(dirname "$0")/make-certificate.sh" "$cert"
for p in "$port" $((port + 1)); do
	httpcfg -del -port "$p" >/dev/null 2>&1 || true
	httpcfg -add -port "$p" -p12 "$cert" -pwd "$password" >/dev/null
done

# Installed bundles are read from HKLM\SOFTWARE\Lanratra\Bundles (Mono keeps it under /etc/mono/registry).
csharp -e 'using (var bundles = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Lanratra\Bundles")) {
	if (bundles.SubKeyCount == 0) {
		using (var vms = bundles.CreateSubKey("VMS")) {
			vms.SetValue("Version", "7.3.1"); vms.SetValue("Description", "VMS (stand-in installation)");
			foreach (var product in new[] { "VMSServer", "VMSClient" })
				using (var key = vms.CreateSubKey(product)) { key.SetValue("Version", "7.3.1"); key.SetValue("Description", product); }
		}
		print("Registered a stand-in VMS 7.3.1 installation.");
	}
}'

# mono-service makes the working directory the application's base directory, where the server looks for
# certificate.p12 and updateserver.log4net.xml; token.pass, the secret its tokens are signed with, is kept there too.
exec mono-service --no-daemon -l:"$LANRATRA_INSTALLATION_DIRECTORY/updateserver.lock" -d:"$(dirname "$exe")" "$exe"
