/*
 * The whole of product.json: {"AppSettings":{"Culture":"ru-RU"}}.
 */
namespace DRAREREX.AppSetting
{
    public class ConfigFileJson
    {
        public AppSettings AppSettings { get; set; }
    }
}
