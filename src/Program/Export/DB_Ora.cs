/*
 * Holds one Oracle connection whose address comes from the server host passed in, with the port,
 * SID and credentials fixed in the connection string. Connect_Open attaches the connection to the
 * command, and both open and close report errors to the console instead of throwing. No query is
 * run on it here.
 */
using System;
using System.Data;
using Oracle.DataAccess.Client;

namespace Ora_To_MySQL_QUALENIA
{
    class DB_Ora
    {
        /// <summary>
        /// Works only after Connect_Open has assigned the connection to _cmd; before that
        /// Connection is null and reading this throws.
        /// </summary>
        public ConnectionState _Status_Connect { get { return _cmd.Connection.State;} }
        private OracleConnection _con= new OracleConnection();
        private OracleCommand _cmd= new OracleCommand();
        private OracleDataReader _reader = null;
        private string connection_string;

        public DB_Ora(string ip_Server)
        {
            // Port 1521 and the other fixed values are formatted into a full connect descriptor
            // placed directly in Data Source.
            connection_string = string.Format("Data Source=(DESCRIPTION=(ADDRESS_LIST=(ADDRESS=(PROTOCOL=TCP)(HOST={0})(PORT={1})))(CONNECT_DATA=(SERVER=DEDICATED)(SID={2})));User Id={3};Password={4};",
                ip_Server,
                1521,
                "sampledb",
                "dispatcher",
                "<password>"
                );
        }
        public void Connect_Open()
        {
            try
            {
                // The string is set just before Open; if Open fails, _cmd is left without a
                // connection.
                _con.ConnectionString = connection_string;
                _con.Open();
                _cmd.Connection = _con;
                Console.WriteLine("ORA Connection successfully");

            }
            catch (Exception error)
            {
                Console.WriteLine("ORA Connection not successful");
                Console.WriteLine(error);
            }

        }
        public void Connect_Close()
        {
            try
            {
                _con.Close();
                Console.WriteLine("ORA Connection close");
            }
            catch (Exception error)
            {
                Console.WriteLine("ORA CLose connection error:");
                Console.WriteLine(error);
            }

        }
    }
}
