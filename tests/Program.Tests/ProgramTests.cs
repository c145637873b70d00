using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using MySql.Data.MySqlClient;
using Xunit;

namespace Ora_To_MySQL_QUALENIA
{
    // Run by stubs/start.sh first: MariaDB with the schema, and the SQL Server stand-in in front of it.
    public class ProgramTests
    {
        /// <summary>
        /// Console.Out is restored in finally, so a throwing action still leaves later output on
        /// the real console.
        /// </summary>
        static string Output(Action action)
        {
            TextWriter old = Console.Out;
            StringWriter writer = new StringWriter();
            Console.SetOut(writer);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(old);
            }
            return writer.ToString();
        }

        static List<string> MariaDB(string sql)
        {
            SettingXML.Database_MySQL db = new SettingXML().GetParams_Database_MySQL();
            List<string> rows = new List<string>();
            using (MySqlConnection con = new MySqlConnection(string.Format("Server={0};Port={1};User Id={2};Password={3};Database={4}",
                db.ip_Server, db.port, db.userName, db.password, db.dB_name)))
            {
                con.Open();
                using (MySqlDataReader reader = new MySqlCommand(sql, con).ExecuteReader())
                {
                    while (reader.Read())
                    {
                        object[] values = new object[reader.FieldCount];
                        reader.GetValues(values);
                        rows.Add(string.Join(",", Array.ConvertAll(values, v => Convert.ToString(v, CultureInfo.InvariantCulture))));
                    }
                }
            }
            return rows;
        }

        [Fact]
        public void Settings_give_the_export_database_and_the_oracle_host()
        {
            SettingXML setting = new SettingXML();
            SettingXML.Database_MySQL db = setting.GetParams_Database_MySQL();
            Assert.Equal("127.0.0.1", db.ip_Server);
            Assert.Equal(3306, db.port);
            Assert.Equal("asct_user", db.userName);
            Assert.Equal("asct_pass", db.password);
            Assert.Equal("asct_tr_db", db.dB_name);
            Assert.Equal("fuel_tankesdata", db.table1_FuelTankersData_name);
            Assert.Equal("127.0.0.1", setting.GetStringValue("Ora_ip_Server"));
        }

        [Fact]
        public void Start_Read_opens_the_oracle_connection()
        {
            string output = Output(() => new DateBase_Export().Start_Read());
            Assert.Contains("ORA Connection successfully", output);
        }

        [Fact]
        public void Start_Write_exports_the_buffered_rows()
        {
            string select = "SELECT ID, Created, Tanker_Id, Fuel_V1, Fuel_V2, Fuel_T, Fuel_OutSum FROM fuel_tankesdata WHERE ID BETWEEN 17 AND 22 ORDER BY ID";
            // IDs 17 to 22 are the ones the expected output below lists; removing them first lets
            // the same rows be inserted again.
            MariaDB("DELETE FROM fuel_tankesdata WHERE ID BETWEEN 17 AND 22");
            new DateBase_Export().Start_Write();
            // Waits up to 100 × 100 ms, about 10 s, until all six rows exist.
            for (int i = 0; i < 100 && MariaDB(select).Count < 6; i++)
                Thread.Sleep(100);
            string created = DateTime.Now.ToString("d/MM/yy");
            // Each expected row is its ID, today's date as d/MM/yy, and then the fixed values 10
            // to 14.
            Assert.Equal(new[] { 17, 18, 19, 20, 21, 22 }.Select(id => id + "," + created + ",10,11,12,13,14"), MariaDB(select));
        }

        [Fact]
        public void Start_Write_keeps_the_rows_a_failed_send_left_and_sends_each_row_once()
        {
            string select = "SELECT ID FROM fuel_tankesdata WHERE ID BETWEEN 17 AND 22 ORDER BY ID";
            MariaDB("DELETE FROM fuel_tankesdata WHERE ID BETWEEN 17 AND 22");
            // The constraint makes the insert of ID 18 fail while it is in place.
            MariaDB("ALTER TABLE fuel_tankesdata ADD CONSTRAINT not_18 CHECK (ID <> 18)");
            try
            {
                new DateBase_Export().Start_Write();
                for (int i = 0; i < 100 && MariaDB(select).Count < 1; i++)
                    Thread.Sleep(100);
                Thread.Sleep(1000);
            }
            finally
            {
                // Dropped in finally, so a failing assertion or exception inside the try cannot
                // leave later tests unable to insert ID 18.
                MariaDB("ALTER TABLE fuel_tankesdata DROP CONSTRAINT not_18");
            }
            // Only 17 may exist after 18 was refused: rows 19 to 22 must not have been written
            // while 18 kept failing.
            Assert.Equal(new[] { "17" }, MariaDB(select));
            // Once the constraint is gone, waits up to 400 × 100 ms, about 40 s, for the export to
            // reach ID 20.
            for (int i = 0; i < 400 && !MariaDB(select).Contains("20"); i++)
                Thread.Sleep(100);
            // Each of the six IDs must appear exactly once, which rules out a row being written
            // twice across the failed and later attempts.
            Assert.Equal(new[] { "17", "18", "19", "20", "21", "22" }, MariaDB(select));
        }

        [Fact]
        public void Connect_Open_prints_the_ids_already_in_the_table()
        {
            MariaDB("DELETE FROM fuel_tankesdata WHERE ID = 31");
            // ID 31 is given only a Created value; the test expects a printed line that is exactly
            // 31.
            MariaDB("INSERT INTO fuel_tankesdata (ID, Created) VALUES (31, 'x')");
            string output = Output(() => new DB_MSSQL(new SettingXML().GetParams_Database_MySQL()).Connect_Open());
            Assert.Contains("MSSQL ConnectionState  Opened", output);
            Assert.Contains("31", output.Split(Environment.NewLine));
        }

        [Fact]
        public void Connect_Open_with_a_wrong_password_fails()
        {
            SettingXML.Database_MySQL db = new SettingXML().GetParams_Database_MySQL();
            db.password = "wrong";
            string output = Output(() => new DB_MSSQL(db).Connect_Open());
            Assert.Contains("MSSQL Connection not successful", output);
            Assert.Contains("Access denied for user 'asct_user'", output);
        }

        [Fact]
        public void SendMessage_on_a_closed_connection_throws()
        {
            DB_MSSQL mssql = new DB_MSSQL(new SettingXML().GetParams_Database_MySQL());
            mssql.Connect_Open();
            mssql.Connect_Close();
            // Both classes must throw the same System.Data exception type once their connection
            // has been closed.
            Assert.Throws<InvalidExpressionException>(() => mssql.SendMessage_to_FuelTankersData(new DB_MSSQL.FuelTankersData(24, 7, 1, 2, 3, 4)));
            DB_MySQL mysql = new DB_MySQL(new SettingXML().GetParams_Database_MySQL());
            mysql.Connect_Open();
            mysql.Connect_Close();
            Assert.Throws<InvalidExpressionException>(() => mysql.SendMessage_to_FuelTankersData(new DB_MySQL.FuelTankersData(24, 7, 1, 2, 3, 4)));
        }

        [Fact]
        public void DB_MySQL_writes_its_row_to_MariaDB()
        {
            MariaDB("DELETE FROM fuel_tankesdata WHERE ID = 23");
            DB_MySQL mysql = new DB_MySQL(new SettingXML().GetParams_Database_MySQL());
            mysql.Connect_Open();
            Assert.True(mysql.SendMessage_to_FuelTankersData(new DB_MySQL.FuelTankersData(23, 7, 1, 2, 3, 4.5f)));
            // 4.5f reads back as 4.5, since the helper formats with the invariant culture.
            Assert.Equal(new[] { "23,7,1,2,3,4.5" }, MariaDB("SELECT ID, Tanker_Id, Fuel_V1, Fuel_V2, Fuel_T, Fuel_OutSum FROM fuel_tankesdata WHERE ID = 23"));
        }
    }
}
