/*
 * Holds a font's family name, size in points and style, and rebuilds a Font from them with a
 * fallback family. Font_to_FontInfo takes SizeInPoints and CreateFont creates the font with
 * GraphicsUnit.Point, so a font that is read and rebuilt keeps its size. Equality and hashing use
 * all three fields, with an exact float compare.
 */
using System;
using System.Drawing;

namespace SeldaDor.Utility
{
	/// <summary>
	/// 設定ファイルに保存するフォントの情報(ファミリ名、ポイント単位の大きさ、スタイル)。
	/// </summary>
	public struct FontInfo
	{
		public string FamilyName;
		public float Size;
		public FontStyle Style;

		/// <summary>
		/// フォントを生成する。ファミリがなければ defaultFont のファミリを使い、
		/// defaultFont が null なら生成に失敗する。
		/// </summary>
		/// <exception cref="CreateFontFailedException">生成できなかった</exception>
		public Font CreateFont(Font defaultFont)
		{
			try
			{
				FontFamily family = null;
				try
				{
					family = new FontFamily(FamilyName);
					// 見つからないファミリを別のファミリで置き換える環境もある
					if (!string.Equals(family.Name, FamilyName, StringComparison.OrdinalIgnoreCase))
					{
						family.Dispose();
						family = null;
						throw new ArgumentException("フォント '" + FamilyName + "' が見つかりません。");
					}
				}
				catch (ArgumentException)
				{
					if (defaultFont == null)
					{
						throw;
					}
					family = defaultFont.FontFamily;
				}
				return new Font(family, Size, Style, GraphicsUnit.Point);
			}
			catch (Exception e)
			{
				throw new CreateFontFailedException(e);
			}
		}

		public static FontInfo Font_to_FontInfo(Font font)
		{
			FontInfo info;
			info.FamilyName = font.FontFamily.Name;
			info.Size = font.SizeInPoints;
			info.Style = font.Style;
			return info;
		}

		public static bool operator ==(FontInfo left, FontInfo right)
		{
			return left.FamilyName == right.FamilyName && left.Size == right.Size && left.Style == right.Style;
		}
		public static bool operator !=(FontInfo left, FontInfo right)
		{
			return !(left == right);
		}
		public override bool Equals(object obj)
		{
			return obj is FontInfo && this == (FontInfo)obj;
		}
		public override int GetHashCode()
		{
			return (FamilyName == null ? 0 : FamilyName.GetHashCode()) ^ Size.GetHashCode() ^ Style.GetHashCode();
		}
	}
}
