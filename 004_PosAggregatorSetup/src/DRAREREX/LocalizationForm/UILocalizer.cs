/*
 * UILocalizer: puts a control into the product's language. Localize sets the Text of the control
 * and of every child, and the header of every grid column, from the control's own resources in
 * the culture that product.json names (AppSettings.Culture), so a panel follows the product's
 * language rather than the machine's. Without product.json, or without a culture in it, the texts
 * the control already has stay.
 */
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using DRAREREX.AppSetting;
using Newtonsoft.Json;

namespace DRAREREX.LocalizationForm
{
    public class UILocalizer
    {
        private static readonly UILocalizer _instance = new UILocalizer();

        public static UILocalizer Get()
        {
            return _instance;
        }

        public void Localize(Control control)
        {
            CultureInfo culture = productCulture();
            if (culture != null)
            {
                localize(new ComponentResourceManager(control.GetType()), control, "$this", culture);
            }
        }

        private static void localize(ComponentResourceManager resources, Control control, string name, CultureInfo culture)
        {
            string text = resources.GetString(name + ".Text", culture);
            if (text != null)
            {
                control.Text = text;
            }

            DataGridView grid = control as DataGridView;
            if (grid != null)
            {
                foreach (DataGridViewColumn column in grid.Columns)
                {
                    text = resources.GetString(column.Name + ".HeaderText", culture);
                    if (text != null)
                    {
                        column.HeaderText = text;
                    }
                }
            }

            foreach (Control child in control.Controls)
            {
                localize(resources, child, child.Name, culture);
            }
        }

        private static CultureInfo productCulture()
        {
            if (string.IsNullOrEmpty(ProductArch.Root))
            {
                return null;
            }

            ConfigFileJson config = JsonConvert.DeserializeObject<ConfigFileJson>(File.ReadAllText(ProductArch.ConfigFile));
            if (config == null || config.AppSettings == null || string.IsNullOrEmpty(config.AppSettings.Culture))
            {
                return null;
            }

            return CultureInfo.GetCultureInfo(config.AppSettings.Culture);
        }
    }
}
