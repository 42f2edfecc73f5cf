/*
 * Shapes an incoming event message: IncomingEvent carries the action, id, time and type, and nests
 * a BodyEvent with the source, object, zone and descriptive text.
 */
namespace SecurOSPlugin.EventSecurOS
{
    public class BodyEvent
    {
        public string __source { get; set; }
        public string _generated_slave_id { get; set; }
        public string comment { get; set; }
        public string commentText { get; set; }
        public string description { get; set; }
        public int object_id { get; set; }
        public int source_id { get; set; }
        public string source_type { get; set; }
        public string type { get; set; }
        public string visualization { get; set; }
        public int zone_id { get; set; }
    }

    public class IncomingEvent
    {
        public string action { get; set; }
        public string id { get; set; }
        /// <summary>
        /// The @ lets the property be named with the C# keyword params, so its name is exactly
        /// "params".
        /// </summary>
        public BodyEvent @params { get; set; }
        public string time { get; set; }
        public string type { get; set; }
    }
}
