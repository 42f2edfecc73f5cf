/*
 * Fixed values of the video system installation: the address of its core, which runs on the same
 * machine as its clients, and the debug mode value ("0" is off).
 */
namespace DRAREREX.Misc
{
    public static class IntellectConstants
    {
        public const string CoreIpAddress = "127.0.0.1";

        public const string DebugModeValue = "0";
    }
}
