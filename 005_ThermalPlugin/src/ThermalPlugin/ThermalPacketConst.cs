/*
 * Characters used to split commands, text lines and items.
 */
namespace ThermalPlugin
{
    class ThermalPacketConst
    {
        public const char COMMAND_SPLITTER = ';';
        public const char LINE_SPLITTER = '\r';
        public const char NUMBER_SPLITTER = '/';
    }
}
