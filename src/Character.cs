/*
 * Holds one stored character row and reads its per-character records from SQLite. persist writes
 * every scalar field under the id and creates a GUID id on the first save. loadAll rebuilds every
 * stored character keyed by name. The four record dictionaries load through
 * CharacterRecord.loadFor on first request and stay cached until resetAdvancedData clears them.
 * getVassals is not cached and queries the allegiance table again on each call.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;

namespace SelveRio
{
    /// <summary>
    /// One character of an account. Its augmentations, recalls, ties and quests are read once and
    /// kept until resetAdvancedData.
    /// </summary>
    public class Character
    {
        public String id;
        public String name;
        public String account;
        public String race;
        public int level;
        public int rank;
        public String monarch;
        public String patron;
        /// <summary>
        /// These three are read through Database.number, so a NULL column loads as 0.
        /// </summary>
        public double lastRare;
        public double lastStipend;
        public double lastSocStipend;

        /// <summary>
        /// Null means not loaded yet; the matching get method fills it on first use.
        /// </summary>
        private Dictionary<String, Augmentation> augmentations;
        private Dictionary<String, Recall> recalls;
        private Dictionary<String, Tie> ties;
        private Dictionary<String, Quest> quests;

        /// <summary>
        /// Inserts a new character, or updates the row it was loaded from or last saved as.
        /// </summary>
        public void persist(SQLiteConnection con)
        {
            if (String.IsNullOrEmpty(id)) { id = Database.newId(); }
            // INSERT OR REPLACE replaces the row whose id matches, so saving a loaded character
            // again overwrites its row and adds no second one.
            Database.execute(con, "INSERT OR REPLACE INTO characters (id, race, level, name, account, monarch, patron, rank, lastRare, lastStipend, lastSocStipend) " +
                "VALUES (@id, @race, @level, @name, @account, @monarch, @patron, @rank, @lastRare, @lastStipend, @lastSocStipend)",
                "@id", id, "@race", race, "@level", level, "@name", name, "@account", account, "@monarch", monarch, "@patron", patron,
                "@rank", rank, "@lastRare", lastRare, "@lastStipend", lastStipend, "@lastSocStipend", lastSocStipend);
        }

        public static SortedDictionary<String, Character> loadAll(SQLiteConnection con)
        {
            // The default string comparer sorts by name, so walking the result lists characters
            // alphabetically. A row with a NULL name makes the indexer throw.
            SortedDictionary<String, Character> characters = new SortedDictionary<String, Character>();
            Database.read(con, "SELECT * FROM characters", delegate (SQLiteDataReader r)
            {
                Character c = new Character();
                c.id = r["id"] as String;
                c.name = r["name"] as String;
                c.account = r["account"] as String;
                c.race = r["race"] as String;
                // Database.number returns a double, and the cast drops any fraction: 12.9 becomes
                // 12.
                c.level = (int)Database.number(r, "level");
                c.rank = (int)Database.number(r, "rank");
                c.monarch = r["monarch"] as String;
                c.patron = r["patron"] as String;
                c.lastRare = Database.number(r, "lastRare");
                c.lastStipend = Database.number(r, "lastStipend");
                c.lastSocStipend = Database.number(r, "lastSocStipend");
                // Two rows with the same name leave only the one read last.
                characters[c.name] = c;
            });
            return characters;
        }

        public Dictionary<String, Augmentation> getAugmentations(SQLiteConnection con)
        {
            // Once the dictionary is cached, later calls ignore the con they are given and return
            // the same dictionary, so a change made to it is visible to every caller.
            if (null == augmentations) { augmentations = CharacterRecord.loadFor<Augmentation>(con, name); }
            return augmentations;
        }

        public Dictionary<String, Recall> getRecalls(SQLiteConnection con)
        {
            if (null == recalls) { recalls = CharacterRecord.loadFor<Recall>(con, name); }
            return recalls;
        }

        public Dictionary<String, Tie> getTies(SQLiteConnection con)
        {
            if (null == ties) { ties = CharacterRecord.loadFor<Tie>(con, name); }
            return ties;
        }

        public Dictionary<String, Quest> getQuests(SQLiteConnection con)
        {
            if (null == quests) { quests = CharacterRecord.loadFor<Quest>(con, name); }
            return quests;
        }

        /// <summary>
        /// Forces the next get call of each kind to read the database again, for example after rows
        /// were written behind this object's back.
        /// </summary>
        public void resetAdvancedData()
        {
            augmentations = null;
            recalls = null;
            ties = null;
            quests = null;
        }

        /// <summary>
        /// The stored vassal names in the order they were saved, as one line: "Eve, Frank".
        /// </summary>
        public String getVassals(SQLiteConnection con)
        {
            List<String> vassals = new List<String>();
            Database.read(con, "SELECT vassal FROM allegiance WHERE character = @character ORDER BY rowid",
                delegate (SQLiteDataReader r) { vassals.Add(r["vassal"] as String); }, "@character", name);
            // With no stored vassals this returns an empty string. A NULL vassal joins as an empty
            // entry, for example "Eve, , Frank".
            return String.Join(", ", vassals.ToArray());
        }
    }
}
