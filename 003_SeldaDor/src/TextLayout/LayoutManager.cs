/*
 * Keeps an unwrapped layout of one text item and, when wrapping is on and the text is wider than
 * the view, a wrapped layout built from it, and exposes whichever one is active. Callers set the
 * draw resource with UpdateResource and the view width with UpdateWidth, and both rebuild the
 * wrapped layout. Repaint requests from the unwrapped layout are forwarded through UpdatePaint.
 */
using SeldaDor;
using SeldaDor.Utility;

namespace SeldaDor.TextLayout 
{
    public class LayoutManager 
    {

        public LayoutManager(SeldaDor.Text.TextItem text)
        {
            nonReturnLayout = new NonReturnLayout(text);
            nonReturnLayout.UpdatePaint += new NoParamMethod(SendEvent_UpdatePaint);
        }

        public Layout ActiveLayout 
        {
            get 
            {
                // A null wrapped layout means wrapping is off, no resource is set, or the text
                // already fits.
                if (returnLayout == null) return nonReturnLayout;
                return returnLayout;
            }
        }

        public NonReturnLayout NonReturnLayout 
        {
            get { return nonReturnLayout; }
        }

        public bool IsReady 
        {
            get { return !(resource == null); }
        }

        public void UpdateWidth(int width, System.Drawing.Graphics g)
        {
            // Unchanged widths are ignored; since width starts at -1, a first call with any real
            // width goes on.
            if (this.width == width) return;
            this.width = width;
            UpdateReturnLayout(g);
        }
        public void UpdateResource(LayoutDrawResource resource, System.Drawing.Graphics g)
        {
            bool isUpdate = false;
            bool isUpdateReturn = false;

            // With no wrapped layout, the new resource is always stored. Otherwise this.resource
            // is non-null, because a wrapped layout exists only after a resource with IsReturn set
            // has been stored.
            if (returnLayout == null) isUpdate = true;
            else
            {
                isUpdate = (this.resource.TabSize != resource.TabSize)
                        || FontInfo.Font_to_FontInfo(this.resource.Font) != FontInfo.Font_to_FontInfo(resource.Font);
                // Example: paddings of 4+2 changed to 2+4 keep the sum at 6, so no relayout
                // happens.
                isUpdateReturn = (this.resource.IsReturn != resource.IsReturn)
                        || (this.resource.LineNumber_Visible != resource.LineNumber_Visible)
                        || (this.resource.LineNumber_PaddingLeft + this.resource.LineNumber_PaddingRight
                            != resource.LineNumber_PaddingLeft + resource.LineNumber_PaddingRight);
            }

            // The line number settings live in the unwrapped layout too, which the wrapped one
            // measures from.
            if (isUpdate || isUpdateReturn)
            {
                this.resource = resource;
                nonReturnLayout.SetResource(resource, g);
                UpdateReturnLayout(g);
            }
        }

        public event NoParamMethod UpdatePaint;


	    private NonReturnLayout nonReturnLayout;
        private ReturnLayout returnLayout = null;
        private int width = -1;


        private LayoutDrawResource resource = null;

        private void UpdateReturnLayout(System.Drawing.Graphics g)
        {
            if (resource == null || !resource.IsReturn)
            {
                returnLayout = null;
                return;
            }
            // Where the unwrapped text already fits the view width, the wrapped layout is
            // dropped, which makes the unwrapped layout active again.
            if (nonReturnLayout.LineNumberWidth + nonReturnLayout.Width <= width)
            {
                returnLayout = null;
                return;
            }

            // An existing wrapped layout is reused and only laid out again for the new width.
            if (returnLayout == null) 
                returnLayout = new ReturnLayout(nonReturnLayout);

            returnLayout.UpdateLayout(width, g);
        }

        private void SendEvent_UpdatePaint()
        {
            // Skipped when nobody has subscribed.
            if (UpdatePaint != null) UpdatePaint();
        }
    }
}
