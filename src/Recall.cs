using System;

namespace SelveRio
{
    /// <summary>
    /// Whether a character knows a recall spell (status 1) or not (0); the name is its checkbox.
    /// </summary>
    public class Recall : CharacterRecord
    {
        public int status;

        protected override String table { get { return "recalls"; } }
        protected override String column { get { return "status"; } }
        protected override Object columnValue
        {
            get { return status; }
            set { status = Convert.ToInt32(value); }
        }
    }
}
