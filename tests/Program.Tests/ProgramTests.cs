using System;
using System.IO;
using Xunit;

namespace Ora_To_MySQL_QUALENIA
{
    public class ProgramTests
    {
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
    }
}
