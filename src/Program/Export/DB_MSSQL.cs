/*
 * Writes fuel tanker readings to one fixed SQL Server table through a single shared connection and
 * command. The constructor only builds a connection string from the settings struct. Connect_Open
 * must then create and open the connection, and it immediately reads and prints the whole table as
 * a check. Each insert reuses the same SqlCommand and clears its parameters first, so calls on one
 * instance must not overlap.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace Ora_To_MySQL_QUALENIA
{
    class DB_MSSQL
    {
        #region PublicParams
        /// <summary>
        /// Reads the state through the command, so it only works after Connect_Open has attached
        /// the connection to _cmd; before that it throws NullReferenceException.
        /// </summary>
        public ConnectionState _Status_Connect {get {return _cmd.Connection.State;} }
        #endregion PublicParams
        #region ConstParams

        /// <summary>
        /// The bracketed names are joined as database.table into both the SELECT and the INSERT
        /// text.
        /// </summary>
        private const string DB_name = "[asct_tr_db]";
        private const string table1_name = "[fuel_tankesdata]";
        #endregion ConstParams
        
        #region PrivateParams
        private SqlConnection _con;
        private SqlCommand _cmd;
        /// <summary>
        /// Holds the last reader opened. Each use closes it before returning, because the shared
        /// connection cannot run the next command while a reader is still open on it.
        /// </summary>
        private SqlDataReader _reader;

        private string connection_string;
        #endregion PrivateParams

        /// <summary>
        /// One row for the target table; the constructor stamps _Created with the current local
        /// date as text.
        /// </summary>
        public struct FuelTankersData
        {
            public int _ID;
            public string _Created;
            public UInt32 _Tanker_Id;
            public float _Fuel_V1;
            public float _Fuel_V2;
            public float _Fuel_T;
            public float _Fuel_OutSum;
            public FuelTankersData(int ID,
                                    UInt32 Tanker_Id,
                                    float Fuel_V1,
                                    float Fuel_V2,
                                    float Fuel_T,
                                    float Fuel_OutSum)
            {
                _ID = ID;
                // The custom format gives the day without a leading zero, a two-digit month and a
                // two-digit year, and '/' becomes the current culture's date separator.
                _Created = DateTime.Now.ToString("d/MM/yy");
                _Tanker_Id = Tanker_Id;
                _Fuel_V1 = Fuel_V1;
                _Fuel_V2 = Fuel_V2;
                _Fuel_T = Fuel_T;
                _Fuel_OutSum = Fuel_OutSum;
            }
        }
        public DB_MSSQL(SettingXML.Database_MySQL setting_connection)
        {
            // Only the server, database name, user and password go into the string, and the server
            // value is used as Data Source as given.
            connection_string = string.Format("Data Source={0};Initial Catalog={1};User ID={2};Password={3};",setting_connection.ip_Server.ToString(),setting_connection.dB_name,setting_connection.userName, setting_connection.password);
        }
        public void Connect_Open()
        {
            try
            {
                // Each call builds a fresh connection and command, replacing the references held
                // from any earlier call.
                _con = new SqlConnection(connection_string);
                _cmd = new SqlCommand();
                _con.Open();
                _cmd.Connection = _con;
                Console.WriteLine("MSSQL ConnectionState  Opened");
                // Runs only after a successful Open. Any failure in this block, including in Open,
                // is printed and swallowed, so callers must check _Status_Connect themselves.
                check_Select();
            }
            catch (Exception error)
            {
                Console.WriteLine("MSSQL Connection not successful");
                Console.Write(error);
            }
        }
        public void Connect_Close()
        {
            try
            {
                // If Connect_Open was never called, _con is null, and the resulting exception is
                // printed by the catch below.
                if (_con.State == ConnectionState.Open)
                        _con.Close();
                Console.WriteLine("MySQL Connection close");
            }
            catch (Exception error)
            {
                Console.WriteLine("MySQL CLose connection error:");
                Console.Write(error);
            }

        }
        
        /// <summary>
        /// Reads every row of the table, prints it and returns true; returns false if the
        /// connection is not open or the query fails.
        /// </summary>
        private bool check_Select()
        {
            try
            {
                if (_Status_Connect == ConnectionState.Open)
                {
                    _cmd.Parameters.Clear();
                    _cmd.CommandText = "SELECT * FROM " + DB_name + "." + table1_name;
                    _cmd.CommandType = CommandType.Text;
                    _reader = _cmd.ExecuteReader();
                    while (_reader.Read())
                    {
                            Console.WriteLine(_reader.GetValue(0).ToString(), _reader.GetValue(1).ToString());
                    }
                    _reader.Close();
                    return true;
                }
            }
            catch (Exception error)
            {
                Console.WriteLine(error);
            }
            return false;
        }
        /// <summary>
        /// Inserts one record and returns true on success; otherwise it throws, so it never returns
        /// false. A closed connection raises InvalidExpressionException, which is printed and
        /// rethrown like any database error.
        /// </summary>
        public bool SendMessage_to_FuelTankersData(FuelTankersData db_message)
        {
            try
            {
                if(_Status_Connect == ConnectionState.Open)
                { 
                    string sql_v = string.Format("INSERT INTO {0}.{1}(ID, Created, Tanker_Id,Fuel_V1,Fuel_V2,Fuel_T,Fuel_OutSum) VALUES(@ID,@Created,@Tanker_Id,@Fuel_V1,@Fuel_V2,@Fuel_T,@Fuel_OutSum)",
                                                            DB_name,
                                                            table1_name);
                    _cmd.Parameters.Clear();
                    _cmd.Parameters.AddWithValue("@ID", db_message._ID);
                    // A null date string is replaced by an empty string before binding.
                    _cmd.Parameters.AddWithValue("@Created", db_message._Created ?? string.Empty);
                    // Widened to long so that every UInt32 value, up to 4294967295, fits a signed
                    // 64-bit parameter.
                    _cmd.Parameters.AddWithValue("@Tanker_Id", (long)db_message._Tanker_Id);
                    _cmd.Parameters.AddWithValue("@Fuel_V1", db_message._Fuel_V1);
                    _cmd.Parameters.AddWithValue("@Fuel_V2", db_message._Fuel_V2);
                    _cmd.Parameters.AddWithValue("@Fuel_T", db_message._Fuel_T);
                    _cmd.Parameters.AddWithValue("@Fuel_OutSum", db_message._Fuel_OutSum);
                    _cmd.CommandText = sql_v;
                    _cmd.CommandType = CommandType.Text;
                    // The insert runs when the reader is opened; the reader is then closed at once
                    // so the shared connection is free for the next command.
                    _reader = _cmd.ExecuteReader();                    
                    _reader.Close();
                }
                else
                {
                    throw new InvalidExpressionException("ConnectionState != Open");
                }
            }
            catch (Exception error)
            {
                Console.WriteLine(error);
                throw;
            }            
            return true;
        }
    }
}
