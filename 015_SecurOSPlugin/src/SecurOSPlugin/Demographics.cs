/*
 * Groups a detection's Age with its ethnicity and gender strings.
 */
namespace SecurOSPlugin
{
    public class Demographics
    {
        public Age age { get; set; }
        public string ethnicity { get; set; }
        public string gender { get; set; }
    }
}
