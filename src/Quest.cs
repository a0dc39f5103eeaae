using System;

namespace SelveRio
{
    /// <summary>
    /// A character's quest flag, set (status 1) or not (0); the name is its checkbox.
    /// </summary>
    public class Quest : CharacterRecord
    {
        public int status;

        protected override String table { get { return "quests"; } }
        protected override String column { get { return "status"; } }
        protected override Object columnValue
        {
            get { return status; }
            set { status = Convert.ToInt32(value); }
        }
    }
}
