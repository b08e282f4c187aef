// Stands in for the host program's libraries Topos.TPDBConnection, Topos.DatabaseTypes and Topos.Globals.
namespace Topos.TPDBConnection
{
	public class DBConnection
	{
		public DBConnection(string connection)
		{
			Connection = connection;
		}

		public string Connection { get; set; }
	}

	public class DBConFile : DBConnection
	{
		public DBConFile(string connection, string fileExtension) : base(connection)
		{
			FileExtension = fileExtension;
		}

		public string FileExtension { get; set; }
	}
}

namespace Topos.DatabaseTypes
{
	public enum ProviderType { TXTFILE }
}

namespace Topos.Globals
{
	public enum AcquisitionType { NORMAL, CORRELATION, ANALYSIS, OPENFILE }
}
