using System;
using System.Data.SQLite;

namespace SelveRio
{
    /// <summary>
    /// Runs the data classes' commands. Parameters come in pairs of name and value, for example
    /// "@name", "Alice"; a null value is stored as NULL.
    /// </summary>
    internal static class Database
    {
        public static String newId()
        {
            return Guid.NewGuid().ToString();
        }

        public static void execute(SQLiteConnection con, String sql, params Object[] parameters)
        {
            using (SQLiteCommand cmd = command(con, sql, parameters)) { cmd.ExecuteNonQuery(); }
        }

        public static void read(SQLiteConnection con, String sql, Action<SQLiteDataReader> onRow, params Object[] parameters)
        {
            using (SQLiteCommand cmd = command(con, sql, parameters))
            using (SQLiteDataReader r = cmd.ExecuteReader())
            {
                while (r.Read()) { onRow(r); }
            }
        }

        /// <summary>
        /// NUMERIC columns come back as decimals, or as NULL in rows an older version left; NULL
        /// reads as 0.
        /// </summary>
        public static double number(SQLiteDataReader r, String column)
        {
            Object value = r[column];
            return value is DBNull ? 0 : Convert.ToDouble(value);
        }

        private static SQLiteCommand command(SQLiteConnection con, String sql, Object[] parameters)
        {
            SQLiteCommand cmd = con.CreateCommand();
            cmd.CommandText = sql;
            for (int idx = 0; idx + 1 < parameters.Length; idx += 2)
            {
                cmd.Parameters.AddWithValue((String)parameters[idx], null == parameters[idx + 1] ? DBNull.Value : parameters[idx + 1]);
            }
            return cmd;
        }
    }
}
