/*
 * Holds a detection's box as a position x, y and a size w, h.
 */
namespace SecurOSPlugin
{
    public class BoundingBox
    {
        public double h { get; set; }
        public double w { get; set; }
        public double x { get; set; }
        public double y { get; set; }
    }
}
