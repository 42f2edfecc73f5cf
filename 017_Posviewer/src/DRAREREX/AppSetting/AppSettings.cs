/*
 * The AppSettings section of product.json: the language culture, plus where the file was found
 * (filled in by Helpers.GetCurrentSetting).
 */
namespace DRAREREX.AppSetting
{
    public class AppSettings
    {
        public string Culture { get; set; }

        public bool IsFound { get; set; }

        public string DirPath { get; set; }
    }
}
