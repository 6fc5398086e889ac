using System;

namespace SeldaDor.Utility
{
	/// <summary>
	/// テキスト変換のコンバータを表す属性
	/// </summary>
	/// <remarks>
	/// テキスト変換用のコンバータのクラスにつける属性です。
	/// </remarks>
	[AttributeUsage(AttributeTargets.Class)]
	public class TextDecoderAttribute : Attribute
	{
		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <remarks>
		/// デフォルトコンストラクタ
		/// </remarks>
		public TextDecoderAttribute()
		{
		}
	}
}
