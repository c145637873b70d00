/*
 * Moves fuel tanker records from an in-memory buffer into SQL Server on a background thread, and
 * keeps an Oracle connection open on a second thread. The constructor loads the settings, builds
 * both database objects and opens only the SQL Server side. Start_Write and Start_Read each start
 * a thread that runs until its flag is cleared and closes its connection on the way out.
 * Buff_Message is the shared queue, so any code adding to it must lock the list, as the writer
 * does.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Threading;

using Oracle.DataAccess.Client;


namespace Ora_To_MySQL_QUALENIA
{
    class DateBase_Export
    {
        DB_MSSQL MSSQL_DB;
        DB_Ora OraDB;

        SettingXML GlobalSetting;

        /// <summary>
        /// Pending rows. The writer sends them only once more than three are queued.
        /// </summary>
        List<DB_MSSQL.FuelTankersData> Buff_Message;

        bool Task_Read;
        bool Task_Write;

        public DateBase_Export()
        {
            GlobalSetting = new SettingXML();
            Buff_Message = new List<DB_MSSQL.FuelTankersData>();
            MSSQL_DB = new DB_MSSQL(GlobalSetting.GetParams_Database_MySQL());
            OraDB = new DB_Ora(GlobalSetting.GetStringValue("Ora_ip_Server"));
            MSSQL_DB.Connect_Open();
            Console.WriteLine("Program is INIT");
        }

        
        void test_data()
        {
            Buff_Message.Add(new DB_MSSQL.FuelTankersData(17, 10, 11, 12, 13, 14));
            Buff_Message.Add(new DB_MSSQL.FuelTankersData(18, 10, 11, 12, 13, 14));
            Buff_Message.Add(new DB_MSSQL.FuelTankersData(19, 10, 11, 12, 13, 14));
            Buff_Message.Add(new DB_MSSQL.FuelTankersData(21, 10, 11, 12, 13, 14));
            Buff_Message.Add(new DB_MSSQL.FuelTankersData(22, 10, 11, 12, 13, 14));
            Buff_Message.Add(new DB_MSSQL.FuelTankersData(20, 10, 11, 12, 13, 14));
        }
        public void Start_Write()
        {
            Task_Write = true;
            // Seeds six rows, so the first pass finds more than three and sends them all.
            test_data();
            new Thread(() => {
                while (Task_Write)
                {
                        // Обработка старых информационных сообщений                        
                    try
                    {
                        if(Buff_Message != null)
                            lock (Buff_Message)
                            {
                                bool send = false;
                                if (Buff_Message.Count > 3)
                                {
                                    // Iterates a copy so that Remove can change the list inside
                                    // the loop. Each row is removed after its send. If a send
                                    // throws, the loop stops, and that row and all rows after it
                                    // stay queued for the next pass.
                                    foreach (DB_MSSQL.FuelTankersData tmp in Buff_Message.ToArray())
                                    {
                                        send = MSSQL_DB.SendMessage_to_FuelTankersData(tmp);
                                        if (send)
                                            Console.WriteLine("Message send successful");
                                        else
                                            Console.WriteLine("Message send not successful");
                                        Buff_Message.Remove(tmp);
                                    }
                                }
                            }
                    }
                    catch (Exception er) { Console.WriteLine(er.Message); }
                        
                // Waits 30 seconds between passes, including after an empty or failed pass.
                Thread.Sleep(30000);
                }
                MSSQL_DB.Connect_Close();

            }).Start();

        }

        public void Start_Read()
        {
            // Opened on the caller's thread. The loop below only checks Task_Read every 100 ms and
            // closes the connection once the flag is cleared.
            OraDB.Connect_Open();
            Task_Read = true;
            new Thread(() => {
                while (Task_Read)
                {
                    Thread.Sleep(100);
                }
                OraDB.Connect_Close();

            }).Start();

        }


    }
}
