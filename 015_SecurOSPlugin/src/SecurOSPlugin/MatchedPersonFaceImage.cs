/*
 * Pairs a face image id with links that hold its source.
 */
namespace SecurOSPlugin
{
    public class FaceImageLinks
    {
        public string source { get; set; }
    }

    public class MatchedPersonFaceImage
    {
        public FaceImageLinks _links { get; set; }
        public int id { get; set; }
    }
}
