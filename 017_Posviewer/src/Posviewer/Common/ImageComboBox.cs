/*
 * Owner-drawn combo box whose items must be PosQuery objects. Each item shows an optional icon
 * from the OnGetImageByIndex callback, shrunk to 95 percent and centred vertically, followed by
 * the query's QrName.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Posviewer.Common
{
    class ImageComboBox : ComboBox
    {
        public delegate Image GetImageDelegate(int index);

        public GetImageDelegate OnGetImageByIndex;

        public ImageComboBox()
        {
            DrawMode = DrawMode.OwnerDrawFixed;
        }

        protected override void OnDrawItem( DrawItemEventArgs e )
        {
            base.OnDrawItem( e );

            // Index is -1 when there is no item to draw, such as an empty edit area, so nothing
            // more is painted.
            if ( e.Index < 0 )
                return;

            e.DrawBackground();
            e.DrawFocusRectangle();

            // This cast throws if any item added to the list is not a PosQuery.
            PosQuery qusery = (PosQuery)Items[e.Index];
            var image = OnGetImageByIndex?.Invoke( e.Index );
            if ( image != null )
            {
                const float kPercentIconOnSisze = 0.95f;
                // The sizes are truncated to whole pixels; for example, a 20x16 icon becomes 19x15
                // and is drawn 2 pixels from the left edge.
                int newWidthIcon = (int)(image.Width * kPercentIconOnSisze);
                int newHeightIcon = (int)(image.Height * kPercentIconOnSisze);
                using ( var iconSmall = new Bitmap( image, newWidthIcon, newHeightIcon ) )
                    e.Graphics.DrawImage( iconSmall, e.Bounds.Left + 2, e.Bounds.Top + (e.Bounds.Height - iconSmall.Height) / 2 );
            }


            // The text starts 4 pixels past the unscaled icon width, or 4 pixels in when there is
            // no icon.
            var textRectangle = new Rectangle(e.Bounds.Left + (image?.Width ?? 0) + 4, 
                e.Bounds.Top,
                e.Bounds.Width - (image?.Width ?? 0) - 4,
                e.Bounds.Height);
            using ( Brush brush = new SolidBrush( e.ForeColor ) )
                e.Graphics.DrawString(qusery.QrName, e.Font, brush, textRectangle, StringFormat.GenericDefault);
        }
    }
}
