using System;
using System.Data.SQLite;

namespace SelveRio
{
    /// <summary>
    /// One vassal of a character, with the character's monarch and patron at the time it was saved.
    /// </summary>
    public class Allegiance
    {
        public String id;
        public String character;
        public String monarch;
        public String patron;
        public String vassal;

        public void persist(SQLiteConnection con)
        {
            if (String.IsNullOrEmpty(id)) { id = Database.newId(); }
            Database.execute(con, "INSERT OR REPLACE INTO allegiance (id, character, monarch, patron, vassal) VALUES (@id, @character, @monarch, @patron, @vassal)",
                "@id", id, "@character", character, "@monarch", monarch, "@patron", patron, "@vassal", vassal);
        }

        public static void deleteForCharacter(SQLiteConnection con, String name)
        {
            Database.execute(con, "DELETE FROM allegiance WHERE character = @character", "@character", name);
        }
    }
}
