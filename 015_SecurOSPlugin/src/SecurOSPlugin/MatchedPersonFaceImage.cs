namespace SecurOSPlugin
{
    public class Links3
    {
        public string source { get; set; }
    }

    public class MatchedPersonFaceImage
    {
        public Links3 _links { get; set; }
        public int id { get; set; }
    }
}
