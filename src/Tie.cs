using System;
using System.Collections.Generic;
using System.Data.SQLite;

namespace SelveRio
{
    /// <summary>
    /// Where a character's portal or lifestone tie leads; the name is the tie's edit box.
    /// </summary>
    public class Tie : CharacterRecord
    {
        public String value;

        protected override String table { get { return "ties"; } }
        protected override String column { get { return "value"; } }
        protected override Object columnValue
        {
            get { return value; }
            set { this.value = value as String; }
        }

        /// <summary>
        /// Every stored tie, of any character, whose value holds the text, ignoring case.
        /// </summary>
        public static List<Tie> findPortalByName(SQLiteConnection con, String text)
        {
            return select<Tie>(con, "instr(lower(value), lower(@text)) > 0", "@text", text);
        }

        public override String ToString()
        {
            return String.Format("{0}: {1}", name, value);
        }
    }
}
