using System;
using System.Globalization;
using System.Security;

namespace SYLANIX.SafeZoneSdk
{
	/// <summary>
	/// One SafeZone server to write into the setup parameter file.
	/// </summary>
	public sealed class SafeZoneServer
	{
		/// <summary>
		/// Creates a server entry.
		/// </summary>
		/// <param name="iAddress">Host name or IP address of the server</param>
		/// <param name="iPort">TCP port of the server</param>
		public SafeZoneServer(string iAddress, int iPort)
		{
			Address				= iAddress;
			Port				= iPort;
		}

		/// <summary>
		/// Host name or IP address of the server
		/// </summary>
		public string		Address { get; }

		/// <summary>
		/// TCP port of the server
		/// </summary>
		public int			Port { get; }

		/// <summary>
		/// Writes the server as one element of the setup parameter file, indented below DB_EdgeSite.
		/// </summary>
		/// <returns>The XML element, ending with a line break</returns>
		public string		WriteToXmlFormat()
		{
			return String.Format( "  <SERVER address=\"{0}\" port=\"{1}\"/>\n",
								  SecurityElement.Escape( Address ), Port.ToString( CultureInfo.InvariantCulture ) );
		}
	}
}
