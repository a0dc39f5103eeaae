using System;

namespace SelveRio
{
    /// <summary>
    /// How many times a character has bought an augmentation.
    /// </summary>
    public class Augmentation : CharacterRecord
    {
        public int count;

        protected override String table { get { return "augmentation"; } }
        protected override String column { get { return "count"; } }
        protected override Object columnValue
        {
            get { return count; }
            set { count = Convert.ToInt32(value); }
        }
    }
}
