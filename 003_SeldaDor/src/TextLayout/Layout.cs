using System.Drawing;
using SeldaDor.Text;

namespace SeldaDor.TextLayout
{
	/// <summary>
	/// 物理行と論理行の対応付け
	/// </summary>
	public interface Layout
	{
		/// <summary>
		/// 行の高さ(ピクセル)
		/// </summary>
		int LineHeight{ get;}

		/// <summary>
		/// 行数
		/// </summary>
		int LineCount{ get;}

		/// <summary>
		/// 幅(ピクセル)
		/// </summary>
		int Width{ get;}

		/// <summary>
		/// 行番号の表示幅(ピクセル)
		/// </summary>
		int LineNumberWidth{ get;}

		/// <summary>
		/// 文字を返す。
		/// </summary>
		string GetText(int line);

		/// <summary>
		/// 文字数を返す。
		/// </summary>
		int GetTextLength(int line);

		/// <summary>
		/// 物理カラム単位での文字数を返す。
		/// </summary>
		int GetTextLengthEx(int line);

		/// <summary>
		/// 文字列全体の幅を返す。
		/// </summary>
		int GetTextWidth(int line);

		/// <summary>
		/// ビューの行を論理行に変換する
		/// </summary>
		/// <param name="line">ビューの行</param>
		/// <returns>論理行</returns>
		int ViewToLogical(int line);

		/// <summary>
		/// ビューの行を論理行に変換する
		/// </summary>
		/// <param name="line">ビューの行</param>
		/// <returns>論理行</returns>
		IntRange ViewToLogical(IntRange line);

		/// <summary>
		/// ビューのテキスト位置を論理テキスト位置に変換する
		/// </summary>
		/// <param name="pos">ビューのテキスト位置</param>
		/// <returns>論理テキスト位置</returns>
		TextPosEx ViewToLogical(TextPos pos);

		/// <summary>
		/// 論理行をビューの行に変換する
		/// </summary>
		/// <param name="line">論理行</param>
		/// <returns>ビューの行</returns>
		int LogicalToView(int line);

		/// <summary>
		/// 論理行をビューの行に変換する
		/// </summary>
		/// <param name="line">論理行</param>
		/// <returns>ビューの行</returns>
		IntRange LogicalToView(IntRange line);

		/// <summary>
		/// 論理テキスト位置をビューのテキスト位置に変換する
		/// </summary>
		/// <param name="pos">論理テキスト位置</param>
		/// <returns>ビューのテキスト位置</returns>
		TextPos LogicalToView(TextPosEx pos);

		/// <summary>
		/// ビュー(＝左)の行から左差分グループを取得する。
		/// </summary>
		IntRange ViewToDiffGroup_Left(IntRange line);

		/// <summary>
		/// ビュー(＝右)の行から右差分グループを取得する
		/// </summary>
		IntRange ViewToDiffGroup_Right(IntRange line);

		/// <summary>
		/// ビューのテキスト位置をビューの x 値(画素位置)に変換する。
		/// </summary>
		/// <param name="pos">ビューのテキスト位置</param>
		/// <param name="g">文字長を測定するための Graphics オブジェクト</param>
		/// <returns>ビューの x 値(画素位置)</returns>
		int ViewToPixel(TextPos pos, Graphics g);

		/// <summary>
		/// ビューのテキスト位置をビューの x 値(画素位置)に変換する。
		/// </summary>
		/// <param name="line">ビューの行</param>
		/// <param name="pos">ビューの文字列位置</param>
		/// <param name="g">文字長を測定するための Graphics オブジェクト</param>
		/// <returns>ビューの x 値(画素位置)</returns>
		IntRange ViewToPixel(int line, IntRange pos, Graphics g);

		/// <summary>
		/// ビューのピクセル位置をビューのテキスト位置(文字単位)に変換する
		/// </summary>
		/// <param name="line">ビューの行</param>
		/// <param name="x">ビューのピクセル位置</param>
		/// <param name="g">文字長を測定するための Graphics オブジェクト</param>
		/// <returns>ビューのテキスト位置(文字単位)</returns>
		int PixelToView(int line, int x, Graphics g);

		/// <summary>
		/// ビューのピクセル位置をビューのテキスト位置(文字単位)に変換する
		/// </summary>
		/// <param name="line">ビューの行</param>
		/// <param name="x">ビューのピクセル位置の範囲</param>
		/// <param name="g">文字長を測定するための Graphics オブジェクト</param>
		/// <returns>ビューのテキスト位置(文字単位)の範囲</returns>
		IntRange PixelToView(int line, IntRange x, Graphics g);

		/// <summary>
		/// 描画する
		/// </summary>
		void Paint(LayoutPaintArgs args);
	}
}
