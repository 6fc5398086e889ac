using System.Windows.Forms;
using SeldaDor.Utility;

namespace Belrovik.Config {

	/// <summary>
	/// Colours, underlines, font and spacing of the text views, kept in the settings file. The
	/// members are fields so the settings dialog can pass them by ref.
	/// </summary>
	public class ViewDrawConfig {
		public ColorInfo	TextColor				= new ColorInfo(0, 0, 0);
		public ColorInfo	Background_Out			= new ColorInfo(160, 160, 160);
		public ColorInfo	Background_Same			= new ColorInfo(255, 255, 255);
		public ColorInfo	Background_DiffHalf1	= new ColorInfo(200, 225, 255);
		public ColorInfo	Background_DiffHalf2	= new ColorInfo(255, 230, 190);
		public ColorInfo	Background_DiffBoth		= new ColorInfo(255, 200, 210);
		public ColorInfo	LineNumber				= new ColorInfo(128, 128, 128);
		public PenInfo		UnderLine_DiffHalf1		= new PenInfo(new ColorInfo(0, 80, 255), 1);
		public PenInfo		UnderLine_DiffHalf2		= new PenInfo(new ColorInfo(230, 120, 0), 1);
		public PenInfo		UnderLine_DiffBoth		= new PenInfo(new ColorInfo(230, 0, 40), 1);
		public FontInfo		Font					= FontInfo.Font_to_FontInfo(Control.DefaultFont);
		public bool			UseCustomFont			= false;
		public bool			ShowLineNumber			= true;
		public int			TabSize					= 4;
		public int			CaretWidth				= 2;

		/// <summary>
		/// Every member is a value, so a member-wise copy is a full copy.
		/// </summary>
		public ViewDrawConfig Clone() {
			return (ViewDrawConfig)this.MemberwiseClone();
		}
	}
}
