/*
 * UILocalizer: puts a control into the product's language. Localize sets the Text of the control
 * and of every child, and the header of every grid column, from the control's own resources in
 * the culture that product.json names (IntellectSetting), so a panel follows the product's
 * language rather than the machine's; a culture name that is not recognised leaves the texts the
 * control already has.
 */
using System.ComponentModel;
using System.Globalization;
using System.Windows.Forms;
using DRAREREX.AppSetting;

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
            return IntellectSetting.Get().IntellectCultureInfo;
        }
    }
}
