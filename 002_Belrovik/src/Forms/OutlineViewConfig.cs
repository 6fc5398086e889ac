/*
 * Holds the outline strip's colours, pens, column widths and paddings as public fields with
 * defaults. OutlineView reads the widths for layout and hit testing, and OutlineViewResource turns
 * the colours and pens into drawing objects.
 */
using Belrovik.Config;

namespace Belrovik.Forms
{
    public class OutlineViewConfig
    {
        public ColorInfo Color_Background = new ColorInfo(150, 150, 150);
        public ColorInfo Color_View = new ColorInfo(255, 255, 220);
        public ColorInfo Color_DiffHalf1 = new ColorInfo(90, 150, 255);
        public ColorInfo Color_DiffHalf2 = new ColorInfo(255, 160, 50);
        public ColorInfo Color_DiffBoth = new ColorInfo(240, 60, 90);
        public PenInfo Pen_TextBound = new PenInfo(new ColorInfo(60, 60, 60), 1);
        public PenInfo Pen_TextViewBound = new PenInfo(new ColorInfo(0, 0, 0), 1);
		public ColorInfo Color_DiffRelation1 = new ColorInfo(160, 195, 255);
		public ColorInfo Color_DiffRelation2 = new ColorInfo(255, 205, 140);

        public int TextViewWidth = 16;
        public int DiffViewWidth = 10;

        public int LeftPaddingWidth = 4;
        public int RightPaddingWidth = 4;
        public bool Visible = true;

		/// <summary>
		/// MemberwiseClone makes a shallow copy: any field of reference type still refers to the
		/// same object as in the original.
		/// </summary>
		public OutlineViewConfig Clone()
		{
			return (OutlineViewConfig)MemberwiseClone();
		}
	}
}
