/*
 * Writes fuel tanker readings as rows into one MySQL table, reusing a single connection and
 * command. The constructor builds the connection string from settings. Connect_Open must run
 * before SendMessage_to_FuelTankersData, because the send reads the state through the command's
 * connection. Connect_Close closes that connection again. Open and close failures are only written
 * to the console, while a failed insert is logged and rethrown.
 */
using System;
using System.Data;
using MySql.Data.MySqlClient;

namespace Ora_To_MySQL_QUALENIA
{
    class DB_MySQL
    {
        private MySql.Data.MySqlClient.MySqlConnection _con;
        private MySql.Data.MySqlClient.MySqlCommand _cmd;
        private MySql.Data.MySqlClient.MySqlDataReader _reader;

        string connection_string;
        /// <summary>
        /// Goes through _cmd, so it relies on Connect_Open having created the command and attached
        /// the connection.
        /// </summary>
        public ConnectionState _Status_Connect { get { return _cmd.Connection.State; } }
        private const string DB_name = "`asct_tr_db`";

        private const string table1_name = "`fuel_tankesdata`";
        public struct FuelTankersData
        {
            public int _ID;
            public string  _Created;
            public UInt32  _Tanker_Id;
            public float   _Fuel_V1;
            public float   _Fuel_V2;
            public float   _Fuel_T;
            public float   _Fuel_OutSum;
            public FuelTankersData(int ID, UInt32 Tanker_Id, float Fuel_V1, float Fuel_V2, float Fuel_T, float Fuel_OutSum)
            {
                _ID = ID;
                // The creation time is fixed when the struct is built and stored as text. It uses
                // day without a leading zero and a two-digit month and year, joined by the current
                // culture's date separator.
                _Created = DateTime.Now.ToString("d/MM/yy");
                _Tanker_Id = Tanker_Id;
                _Fuel_V1 = Fuel_V1;
                _Fuel_V2 = Fuel_V2;
                _Fuel_T  = Fuel_T;
                _Fuel_OutSum = Fuel_OutSum;
            }
        }



        public DB_MySQL(SettingXML.Database_MySQL setting_connection)
        {
            // No database is named here, so the insert qualifies the table with DB_name instead.
            connection_string = string.Format("Server={0};Port={1};User Id={2};Password={3};", setting_connection.ip_Server.ToString(),
                setting_connection.port, setting_connection.userName, setting_connection.password);
        }

        public void Connect_Open()
        {
            try
            {
                _con = new MySql.Data.MySqlClient.MySqlConnection(connection_string);

                _cmd = new MySql.Data.MySqlClient.MySqlCommand();

                if (_con.State == ConnectionState.Closed)
                {
                    _con.Open();
                    Console.WriteLine("MySQL ConnectionState Closed");
                }
                else Console.WriteLine("MySQL ConnectionState  is all ready Open");
            }
            catch (System.Exception ex)
            {
                Console.WriteLine("MySQL Connection not successful");
                Console.Write(ex);
            }
            // Sits outside the try, so the command gets the connection even when Open failed. A
            // later send then sees the non-open state and throws.
            _cmd.Connection = _con;
        }

        public void Connect_Close()
        {
            try
            {
                if (_con.State == ConnectionState.Open) _con.Close();

                Console.WriteLine("MySQL Connection close");
            }
            catch (System.Exception ex)
            {
                Console.WriteLine("MySQL CLose connection error:");
                Console.Write(ex);
            }
        }

        public MySqlConnection Get_Connect()
        {
            return _con;
        }

        public bool SendMessage_to_FuelTankersData(FuelTankersData db_message)
        {
            try
            {

                // When the state is not open, the exception thrown below is caught, logged and
                // rethrown. As a result, true is returned only after the insert has run.
                if (_Status_Connect == ConnectionState.Open)
                {
                    string query = "INSERT INTO " + DB_name + "."
                          + table1_name + "(ID, Created, Tanker_Id,Fuel_V1,Fuel_V2,Fuel_T,Fuel_OutSum)"
                          + " VALUES(@ID,@Created,@Tanker_Id,@Fuel_V1,@Fuel_V2,@Fuel_T,@Fuel_OutSum)";

                    _cmd.CommandText = query;
                    _cmd.CommandType = System.Data.CommandType.Text;
                    // The same command object is reused on every call, so parameters from the
                    // previous row must be cleared before the new ones are added.
                    _cmd.Parameters.Clear();
                    _cmd.Parameters.AddWithValue("@ID", db_message._ID);
                    _cmd.Parameters.AddWithValue("@Created", db_message._Created);
                    _cmd.Parameters.AddWithValue("@Tanker_Id", db_message._Tanker_Id);
                    _cmd.Parameters.AddWithValue("@Fuel_V1", db_message._Fuel_V1);
                    _cmd.Parameters.AddWithValue("@Fuel_V2", db_message._Fuel_V2);
                    _cmd.Parameters.AddWithValue("@Fuel_T", db_message._Fuel_T);
                    _cmd.Parameters.AddWithValue("@Fuel_OutSum", db_message._Fuel_OutSum);
                    // The reader is closed at once because the connection allows only one open
                    // reader, which would block the next command.
                    _reader = _cmd.ExecuteReader();
                    _reader.Close();
                }
                else throw new InvalidExpressionException("ConnectionState != Open");
            }
            catch (System.Exception ex)
            {

                Console.WriteLine(ex);
                // Rethrows with the original stack trace after logging.
                throw;
            }

            return true;
        }
    }
}
