/*
 * Holds a camera's display name and its IP address.
 */
namespace Posviewer.Common
{
    public class Camera
    {
        public string Name { get; set; }
        public string IpAddress { get; set; }
    }
}
