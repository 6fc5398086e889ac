/*
 * Bundles the brushes, pens, font and numeric settings used to draw compared text, with separate
 * styles for each difference side and for line numbers. MakeSwapColor derives a mirrored copy, and
 * the layout manager reads TabSize, Font, IsReturn and the line number settings to decide when to
 * rebuild layouts.
 */
using System.Drawing;

namespace SeldaDor.TextLayout 
{
    public class LayoutDrawResource 
    {
        public Brush Out;                    //外
        public Brush Same_Background;        //同じ
        public Brush DiffLeft_Background;    //左がない
        public Pen DiffLeft_UnderLine;
        public Brush DiffRight_Background;   //右がない
        public Pen DiffRight_UnderLine;
        public Brush DiffBoth_Background;    //左右に相違がある
        public Pen DiffBoth_UnderLine;
        public Brush TextSelected_Background;
        public Brush TextSelected_Text;
        public Brush TextNonSelected_Text;

        public Brush LineNumber_Text;
        public Pen LineNumber_Border;

        public Font Font;

        public int TabSize;
        /// <summary>
        /// The layout manager compares only the sum of the two paddings, so moving padding from one
        /// side to the other does not trigger a relayout.
        /// </summary>
        public int LineNumber_PaddingLeft;
        public int LineNumber_PaddingRight;
        public bool LineNumber_Visible;
        /// <summary>
        /// When true, the layout manager builds a wrapped layout if the text is wider than the
        /// view.
        /// </summary>
        public bool IsReturn;

        public int CaretWidth;


        public LayoutDrawResource()
        {
        }

        //色を入れ替えたリソースを作る
        public LayoutDrawResource MakeSwapColor() 
        {
            LayoutDrawResource result = new LayoutDrawResource();

            // Fields are copied by reference, so both resources share the same brush, pen and font
            // objects.
            result.Out = Out;

            result.Same_Background = Same_Background;

            // Left and right difference styles are exchanged; every other field passes through
            // unchanged.
            result.DiffLeft_Background = DiffRight_Background;
            result.DiffLeft_UnderLine = DiffRight_UnderLine;
            result.DiffRight_Background = DiffLeft_Background;
            result.DiffRight_UnderLine = DiffLeft_UnderLine;

            result.DiffBoth_Background = DiffBoth_Background;
            result.DiffBoth_UnderLine = DiffBoth_UnderLine;

            result.TextSelected_Background = TextSelected_Background;
            result.TextSelected_Text = TextSelected_Text;
            result.TextNonSelected_Text = TextNonSelected_Text;

            result.LineNumber_Text = LineNumber_Text;
            result.LineNumber_Border = LineNumber_Border;

            result.Font = Font;

            result.TabSize = TabSize;
            result.LineNumber_PaddingLeft = LineNumber_PaddingLeft;
            result.LineNumber_PaddingRight = LineNumber_PaddingRight;
            result.LineNumber_Visible = LineNumber_Visible;
            result.IsReturn = IsReturn;

            result.CaretWidth = CaretWidth;

            return result;
        }

        public int LineHeight { get { return Font.Height; } }
    }
}
