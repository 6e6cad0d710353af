// Stand-in for the host application's framework (Topos.BaseTypes, Topos.DatabaseTypes,
// Topos.TPDBConnection): the acquisition and provider types and the session's connection.
namespace Topos.BaseTypes
{
	public enum AcquisitionType { Browser, Monitor, MonitorBrowser, Append }
}

namespace Topos.DatabaseTypes
{
	public enum ProviderType { TXT }
}

namespace Topos.TPDBConnection
{
	/// <summary>The session's connection: the path of a result file.</summary>
	public class DBConnection
	{
		public DBConnection(string connection)
		{
			Connection = connection;
		}

		public string Connection { get; private set; }
	}
}
