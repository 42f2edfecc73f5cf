/*
 * Severity labels whose names appear in brackets in PLogger line prefixes.
 */
namespace PluginLogger
{
    public enum logType
    {
        // Тип информационное сообщение 
        Info,
        // Тип сообщение о предупреждени
        Warning,
        // Тип сообщение об ошибке
        Error
    };
}
