using System;
using System.Collections.Generic;
using System.Data.SQLite;

namespace SelveRio
{
    /// <summary>
    /// A game account; the alias is the nickname the player gives it.
    /// </summary>
    public class Account
    {
        public String id;
        public String name;
        public String alias;

        /// <summary>
        /// Inserts a new account, or updates the row it was loaded from or last saved as.
        /// </summary>
        public void persist(SQLiteConnection con)
        {
            if (String.IsNullOrEmpty(id)) { id = Database.newId(); }
            Database.execute(con, "INSERT OR REPLACE INTO accounts (id, name, alias) VALUES (@id, @name, @alias)",
                "@id", id, "@name", name, "@alias", alias);
        }

        public static Dictionary<String, Account> loadAll(SQLiteConnection con)
        {
            Dictionary<String, Account> accounts = new Dictionary<String, Account>();
            Database.read(con, "SELECT id, name, alias FROM accounts", delegate (SQLiteDataReader r)
            {
                Account acc = new Account();
                acc.id = r["id"] as String;
                acc.name = r["name"] as String;
                acc.alias = r["alias"] as String;
                accounts[acc.name] = acc;
            });
            return accounts;
        }
    }
}
