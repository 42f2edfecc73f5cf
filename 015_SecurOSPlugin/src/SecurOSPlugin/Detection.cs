/*
 * Data object for a single detection, with nested links, attributes, a bounding box and
 * demographics, plus scalar scores and timestamps. Property names are lowercase with underscores,
 * and a serializer that matches by name binds to them, so renaming one silently stops that field
 * from being filled.
 */
using System;

namespace SecurOSPlugin
{
    public class Detection
    {
        public Links _links { get; set; }
        public Attributes attributes { get; set; }
        public BoundingBox bounding_box { get; set; }
        public double confidence { get; set; }
        public Demographics demographics { get; set; }
        public string feed { get; set; }
        public int id { get; set; }
        public string liveness { get; set; }
        public string mask { get; set; }
        public double pitch { get; set; }
        public DateTime timestamp { get; set; }
        public DateTime track_finish_timestamp { get; set; }
        public DateTime track_start_timestamp { get; set; }
        public double yaw { get; set; }
    }
}
