/*
 * Holds an age as two doubles, a mean and a variance, for Demographics.
 */
namespace SecurOSPlugin
{
    public class Age
    {
        public double mean { get; set; }
        public double variance { get; set; }
    }
}
