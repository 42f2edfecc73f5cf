/*
 * A POS window's saved layout, read from JSON by PosClientForm.LoadSettings: the three splitter
 * distances and the widths of the first two detail columns (0 keeps the computed width).
 */
namespace Posviewer
{
    public class UserSettings
    {
        public int Spliter1Distance { get; set; }
        public int Spliter2Distance { get; set; }
        public int Spliter3Distance { get; set; }
        public int DetailColumn_0_Width { get; set; }
        public int DetailColumn_1_Width { get; set; }
    }
}
