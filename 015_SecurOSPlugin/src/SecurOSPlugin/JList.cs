/*
 * Describes a list with its id, name, notes, priority, match threshold and creation and update
 * timestamps; Person.lists holds arrays of these.
 */
using System;

namespace SecurOSPlugin
{
    public class JList
    {
        public ListLinks _links { get; set; }
        public DateTime creation_timestamp { get; set; }
        public int id { get; set; }
        public double match_threshold { get; set; }
        public string name { get; set; }
        public string notes { get; set; }
        public int priority { get; set; }
        public DateTime update_timestamp { get; set; }
    }
}
