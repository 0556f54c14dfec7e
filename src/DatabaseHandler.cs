/*
 * Stores serial hardware entries (sequence number, name, COM port, baud rate) in one SQLite table
 * inside a file in the process's working directory. Install must run first so the file and table
 * exist. Every other method opens its own short-lived connection, so no state is shared between
 * calls. Inserts, deletes and lookups are parameterized, and null string arguments are bound as
 * empty strings.
 */
using System;
using System.Data.SQLite;
using System.IO;

namespace SystemTrayApp
{
    public class DatabaseHandler
    {
        public DatabaseHandler()
        {

        }

        /// <summary>
        /// Can run on every start: the file is created only when missing and the table only when
        /// absent, so existing rows are kept.
        /// </summary>
        public void Install()
        {
            if (File.Exists("SystemTrayApp.sqlite") == false)
            {
                SQLiteConnection.CreateFile("SystemTrayApp.sqlite");
            }

            SQLiteConnection dbCon = new SQLiteConnection("Data Source=SystemTrayApp.sqlite;Version=3");
            dbCon.Open();
            SQLiteCommand cmd = new SQLiteCommand("CREATE TABLE IF NOT EXISTS hardware_info (hd_seq INTEGER PRIMARY KEY,hd_name varchar(50),hd_comport varchar(6),hd_baud int default 0)", dbCon);
            cmd.ExecuteNonQuery();
            dbCon.Close();
            dbCon = null;
        }

        /// <summary>
        /// Because hd_seq is the primary key, OR REPLACE overwrites an existing row. Calling it
        /// with 2, "printer", "COM3", 9600 and then with 2, "scale", "COM4", 9600 leaves a single
        /// row 2 holding the second values.
        /// </summary>
        public void AddHardware(int rowIndex, string deviceName, string Com, int baud)
        {
            using (SQLiteConnection dbCon = new SQLiteConnection("Data Source=SystemTrayApp.sqlite;Version=3"))
            {
                dbCon.Open();
                string queryString = "Insert OR REPLACE Into hardware_info (hd_seq,hd_name,hd_comport,hd_baud) VALUES (@seq,@name,@com,@baud)";

                SQLiteCommand cmd = new SQLiteCommand(queryString, dbCon);
                cmd.Parameters.AddWithValue("@seq", rowIndex);
                cmd.Parameters.AddWithValue("@name", deviceName ?? "");
                cmd.Parameters.AddWithValue("@com", Com ?? "");
                cmd.Parameters.AddWithValue("@baud", baud);
                cmd.ExecuteNonQuery();
                dbCon.Close();
            }
        }

        /// <summary>
        /// Deletes every row whose port matches, so two entries sharing COM3 both go, and an
        /// unknown port deletes nothing.
        /// </summary>
        public void RemoveHardware(string com)
        {
            using (SQLiteConnection dbCon = new SQLiteConnection("Data Source=SystemTrayApp.sqlite;Version=3"))
            {
                dbCon.Open();
                string queryString = "Delete From hardware_info WHERE hd_comport=@com";
                SQLiteCommand cmd = new SQLiteCommand(queryString, dbCon);
                cmd.Parameters.AddWithValue("@com", com ?? "");
                cmd.ExecuteNonQuery();
                dbCon.Close();
            }
        }

        public System.Data.DataSet SelectHardware()
        {
            string connString = "Data Source=SystemTrayApp.sqlite;Version=3";
            System.Data.DataSet ds = new System.Data.DataSet();

            // The adapter builds its own connection from the string and opens and closes it during
            // Fill; the rows land in the DataSet's first table.
            SQLiteDataAdapter sda = new SQLiteDataAdapter("Select * FROM hardware_info", connString);
            sda.Fill(ds);
            sda.Dispose();

            return ds;
        }

        public System.Data.DataSet SelectHardwareSerialCom(string Com)
        {
            System.Data.DataSet ds = new System.Data.DataSet();
            string connString = "Data Source=SystemTrayApp.sqlite;Version=3";

            SQLiteDataAdapter sda = new SQLiteDataAdapter("SELECT * FROM hardware_info WHERE hd_comport=@com", connString);
            sda.SelectCommand.Parameters.AddWithValue("@com", Com ?? "");
            sda.Fill(ds);
            sda.Dispose();

            return ds;
        }

        public System.Data.DataSet SelectHardware(string deviceName)
        {
            string connString = "Data Source=SystemTrayApp.sqlite;Version=3";
            System.Data.DataSet ds = new System.Data.DataSet();

            SQLiteDataAdapter sda = new SQLiteDataAdapter("Select * FROM hardware_info WHERE hd_name = @name", connString);
            sda.SelectCommand.Parameters.AddWithValue("@name", deviceName ?? "");
            sda.Fill(ds);
            sda.Dispose();

            return ds;
        }
        
    }
}
