/*
 * Turns a ViewDrawConfig into ready GDI+ drawing objects: solid brushes for text and each
 * background kind, pens for the diff underlines, the line number colour, and a body font with a
 * bold title font derived from it. The static DefaultFont must be set before any instance is
 * built, as both fonts fall back to it.
 */
using System.Drawing;
using SeldaDor;
using SeldaDor.Utility;
using Belrovik.Config;

namespace Belrovik.Forms
{
    public class ViewDrawResource
    {
        public Brush Text;

        public Brush Background_Out;
        public Brush Background_Same;
        public Brush Background_DiffHalf1;
        public Brush Background_DiffHalf2;
        public Brush Background_DiffBoth;

        public Pen UnderLine_DiffHalf1;
        public Pen UnderLine_DiffHalf2;
        public Pen UnderLine_DiffBoth;

        public Color LineNumber;

        public Font Font;
        public Font TitleFont;
        public static Font DefaultFont;

        public ViewDrawResource(ViewDrawConfig config)
        {
            Text = new SolidBrush(config.TextColor.ToColor());

            Background_Out = new SolidBrush(config.Background_Out.ToColor());
            Background_Same = new SolidBrush(config.Background_Same.ToColor());
            Background_DiffHalf1 = new SolidBrush(config.Background_DiffHalf1.ToColor());
            Background_DiffHalf2 = new SolidBrush(config.Background_DiffHalf2.ToColor());
            Background_DiffBoth = new SolidBrush(config.Background_DiffBoth.ToColor());

            UnderLine_DiffHalf1 = config.UnderLine_DiffHalf1.ToPen();
            UnderLine_DiffHalf2 = config.UnderLine_DiffHalf2.ToPen();
            UnderLine_DiffBoth = config.UnderLine_DiffBoth.ToPen();

            LineNumber = config.LineNumber.ToColor();

            // With a custom font, the title font is the configured font info with its style forced
            // to bold, and DefaultFont is passed as the fallback.
            if (config.UseCustomFont)
            {
                Font = config.Font.CreateFont(DefaultFont);
                var info = config.Font;
                info.Style = FontStyle.Bold;
                TitleFont = info.CreateFont(DefaultFont);
            }
            else
            {
                // Without a custom font, the body font is the shared DefaultFont object itself,
                // and the title font is built from that font's info with bold style.
                Font = DefaultFont;
                var info = FontInfo.Font_to_FontInfo(Font);
                info.Style = FontStyle.Bold;
                TitleFont = info.CreateFont(DefaultFont);
            }
        }
    }
}
