using System;
using System.Collections.Generic;
using System.Data.SQLite;

namespace SelveRio
{
    /// <summary>
    /// What Tie, Recall, Quest and Augmentation share: a row of one character under one name, in
    /// the subclass's table, with one more column that the subclass names.
    /// </summary>
    public abstract class CharacterRecord
    {
        public String id;
        public String character;
        public String name;

        protected abstract String table { get; }
        protected abstract String column { get; }
        protected abstract Object columnValue { get; set; }

        /// <summary>
        /// Inserts a new row, or updates the row it was loaded from or last saved as.
        /// </summary>
        public void persist(SQLiteConnection con)
        {
            persist(con, false);
        }

        /// <summary>
        /// With replace, any other stored row of the same character and name is removed first, so
        /// that this one is the only one left.
        /// </summary>
        public void persist(SQLiteConnection con, Boolean replace)
        {
            if (String.IsNullOrEmpty(id)) { id = Database.newId(); }
            if (replace)
            {
                Database.execute(con, "DELETE FROM " + table + " WHERE character = @character AND name = @name AND id <> @id",
                    "@character", character, "@name", name, "@id", id);
            }
            Database.execute(con, "INSERT OR REPLACE INTO " + table + " (id, character, name, " + column + ") VALUES (@id, @character, @name, @value)",
                "@id", id, "@character", character, "@name", name, "@value", columnValue);
        }

        public void delete(SQLiteConnection con)
        {
            Database.execute(con, "DELETE FROM " + table + " WHERE id = @id", "@id", id);
        }

        /// <summary>
        /// The character's rows keyed by name.
        /// </summary>
        internal static Dictionary<String, T> loadFor<T>(SQLiteConnection con, String character) where T : CharacterRecord, new()
        {
            Dictionary<String, T> records = new Dictionary<String, T>();
            foreach (T record in select<T>(con, "character = @character", "@character", character)) { records[record.name] = record; }
            return records;
        }

        protected static List<T> select<T>(SQLiteConnection con, String where, params Object[] parameters) where T : CharacterRecord, new()
        {
            List<T> records = new List<T>();
            T probe = new T();
            String sql = String.Format("SELECT id, character, name, {0} FROM {1} WHERE {2} ORDER BY rowid", probe.column, probe.table, where);
            Database.read(con, sql, delegate (SQLiteDataReader r)
            {
                T record = new T();
                record.id = r["id"] as String;
                record.character = r["character"] as String;
                record.name = r["name"] as String;
                record.columnValue = r[probe.column] is DBNull ? null : r[probe.column];
                records.Add(record);
            }, parameters);
            return records;
        }
    }
}
