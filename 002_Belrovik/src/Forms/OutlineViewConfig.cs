using Belrovik.Config;

namespace Belrovik.Forms
{
    /// <summary>
    /// Sizes here are pixels used by OutlineView for column and padding widths.
    /// </summary>
    public class OutlineViewConfig
    {
        public ColorInfo Color_Background;
        public ColorInfo Color_View;
        public ColorInfo Color_DiffHalf1;
        public ColorInfo Color_DiffHalf2;
        public ColorInfo Color_DiffBoth;
        public PenInfo Pen_TextBound;
        public PenInfo Pen_TextViewBound;
		public ColorInfo Color_DiffRelation1;
		public ColorInfo Color_DiffRelation2;

        public int TextViewWidth;
        public int DiffViewWidth;

        public int LeftPaddingWidth;
        public int RightPaddingWidth;
        public bool Visible;

		public OutlineViewConfig Clone()
		{
			// Shallow copy: ColorInfo and PenInfo fields are shared with the source if they are
			// reference types.
			return (OutlineViewConfig)MemberwiseClone();
		}
	}
}
