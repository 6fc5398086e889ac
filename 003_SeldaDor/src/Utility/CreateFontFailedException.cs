using System;

namespace SeldaDor.Utility
{
	/// <summary>
	/// FontInfo からフォントを生成できなかった。原因は InnerException にある。
	/// </summary>
	public class CreateFontFailedException : Exception
	{
		public CreateFontFailedException(Exception innerException)
			: base("フォントの生成に失敗しました。", innerException)
		{
		}
	}
}
