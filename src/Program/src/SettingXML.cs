/*
 * Reads program settings from Setting.xml in the working directory and serves them by lookup. The
 * constructor loads the document once, and each getter walks the direct children of its root
 * element. Database settings come from the attributes of the first child named Database_MySQL.
 * Single values come from the child whose name attribute matches the key and are taken from its
 * value attribute. If loading fails, the document has no root, so later lookups throw.
 */
using System;
using System.Xml;

namespace Ora_To_MySQL_QUALENIA
{
    public class SettingXML
    {
        /// <summary>
        /// Only the six connection fields read below are filled here; the rest keep their default
        /// values.
        /// </summary>
        public struct Database_MySQL
        {
            public string connection_string;
            public string ip_Server;
            public int port;
            public string userName;
            public string password;
            public string dB_name;
            public string table1_FuelTankersData_name;

            public int db_reconnect_interval;
            public int db_read_interval;
            public int db_write_interval;
            public int db_message_max_send;
            public byte db_messages_per_transmition;//Число пакетов добавляемых за 1 раз MYSQL
            public bool bUseOracleClient;
            public byte db_write_retryCount;//Число попыток записи при ошибке MYSQL_exc
            public string db_sql_for_write_FuelTankersData;//Шаблон на запись ТОО_ТбД_Тачек
        }
        #region Public Data
        #endregion
        #region Locale Data
        private XmlDocument doc;        
        private string File_Name = "Setting.xml";
        #endregion
        #region Public methods

        #endregion
        #region Locale methods
        public SettingXML()
        {
            try
            {
                doc = new XmlDocument();
                // With no resolver, external DTDs or entities referenced in the file are not
                // fetched while loading.
                doc.XmlResolver = null;
                doc.Load(File_Name);
                Console.WriteLine("Setting.xml load is OK!");
            }
            catch (Exception error)
            {
                Console.WriteLine(string.Format("ERROR LOAD SETTING FROM FILE {0}", error.ToString()));
            }
        }
        /// <summary>
        /// Метод извлечения DataBase_MySQL - из файла Setting.xml
        /// </summary>
        public Database_MySQL GetParams_Database_MySQL()
        {
            // Starts from defaults, so if no Database_MySQL node is found, every field is null or
            // 0.
            Database_MySQL result = new Database_MySQL();
            try
            {

                foreach (XmlNode xnode in doc.DocumentElement)
                {
                    if (xnode.Name == "Database_MySQL")
                    {
                        // A missing attribute throws NullReferenceException and a non-numeric port
                        // throws FormatException. Both are printed, and the fields set before that
                        // point are kept.
                        result.ip_Server = xnode.Attributes["ip_Server"].Value;
                        result.port = Convert.ToInt32(xnode.Attributes["port"].Value);
                        result.userName = xnode.Attributes["userName"].Value;
                        result.password = xnode.Attributes["password"].Value;
                        result.dB_name = xnode.Attributes["dB_name"].Value;                        
                        result.table1_FuelTankersData_name = xnode.Attributes["table1_FuelTankersData_name"].Value;
                        break;
                    }
                }
            }
            catch (Exception error)
            {
                Console.WriteLine(error);
            }
            return result;
        }

        /// <summary>
        /// Метод извлечения типа string из файла Setting.xml
        /// </summary>
        public string GetStringValue(string key)
        {
            foreach (XmlNode xnode in doc.DocumentElement)
            {
                // Every child reached before the match must have a name attribute, or this throws.
                // An unloaded document also throws here because DocumentElement is null. Nothing
                // is caught.
                if (xnode.Attributes["name"].Value == key)
                {
                    return xnode.Attributes["value"].Value;
                }
            }
            // When no child matches, an empty string is returned.
            return "";
        }
        /// <summary>
        /// Метод извлечения типа int из файла Setting.xml
        /// </summary>
        public int GetIntValue(string key)
        {
            foreach (XmlNode xnode in doc.DocumentElement)
            {
                if (xnode.Attributes["name"].Value == key)
                {
                    // A non-numeric value throws FormatException to the caller; when no child
                    // matches, 0 is returned.
                    return Convert.ToInt32(xnode.Attributes["value"].Value);
                }
            }
            return 0;
        }
        #endregion
    }
}
