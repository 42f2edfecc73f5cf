/*
 * Holds the JSON carried in an incoming event's comment parameter, which Plugin.EventReceiver
 * parses into this shape; of these properties that code reads cam_id, similarity and the person's
 * first, middle and last names.
 */
using System;

namespace SecurOSPlugin
{
    public class RootCommentData
    {
        public Links _links { get; set; }
        public BoundingBox bounding_box { get; set; }
        public string cam_id { get; set; }
        public double confidence { get; set; }
        public Detection detection { get; set; }
        public string feed { get; set; }
        public int id { get; set; }
        public JList list { get; set; }
        public string liveness { get; set; }
        public string mask { get; set; }
        public MatchedPersonFaceImage matched_person_face_image { get; set; }
        public Person person { get; set; }
        public double similarity { get; set; }
        public DateTime timestamp { get; set; }
        public ulong track_id { get; set; }
        public string visualization { get; set; }
    }
}
