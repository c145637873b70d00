// Stand-in for Oracle's unmanaged ODP.NET client (Oracle.DataAccess.Client): no registry serves it and no
// Oracle server runs here. It holds only what DB_Ora calls; Open and Close only set State.
using System.Data;

namespace Oracle.DataAccess.Client
{
    public class OracleConnection
    {
        public string ConnectionString { get; set; }
        public ConnectionState State { get; private set; } = ConnectionState.Closed;

        /// <summary>
        /// Never connects or throws, unlike ODP.NET's Open.
        /// </summary>
        public void Open()
        {
            State = ConnectionState.Open;
        }

        public void Close()
        {
            State = ConnectionState.Closed;
        }
    }

    public class OracleCommand
    {
        public OracleConnection Connection { get; set; }
    }

    public class OracleDataReader
    {
    }
}
