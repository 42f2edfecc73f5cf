/*
 * Describes a person with a self link, external id, name parts, notes and the lists the person
 * belongs to; PersonLinks carries only the self link.
 */
namespace SecurOSPlugin
{
    public class PersonLinks
    {
        public string _self { get; set; }
    }

    public class Person
    {
        public PersonLinks _links { get; set; }
        public string external_id { get; set; }
        public string first_name { get; set; }
        public int id { get; set; }
        public string last_name { get; set; }
        public JList[] lists { get; set; }
        public string middle_name { get; set; }
        public string notes { get; set; }
    }
}
