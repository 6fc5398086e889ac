using System.Text;
using System;

namespace SeldaDor.Text
{
	/// <summary>
	/// テキストのソースのインターフェイス。
	/// </summary>
	public interface TextSource
	{
		/// <summary>
		/// テキストの内容
		/// </summary>
		string Text{ get;}

		/// <summary>
		/// タイトル。
		/// </summary>
		string Title{ get;}

		/// <summary>
		/// ショートタイトル。
		/// </summary>
		string ShortTitle{ get;}

		/// <summary>
		/// IDとして使用する文字列
		/// </summary>
		string Id{ get;}

		/// <summary>
		///  ローカルファイルのフルパス。
		/// </summary>
		string LocalFilePath{ get;}

		/// <summary>
		///  テキスト入力枠の上に表示されるファイル名。
		/// </summary>
		string FileTitle{ get;}

		/// <summary>
		/// 更新日時
		/// </summary>
		DateTime ModifyTime{ get;}

		/// <summary>
		/// 内容が古くなっているかどうか
		/// </summary>
		bool IsObsolete{ get;}

		/// <summary>
		/// 読み込みを試みるエンコードの配列
		/// </summary>
		Encoding[] TryEncodingList{ get;}

		/// <summary>
		/// 文字を読み込んだときのエンコード
		/// </summary>
		Encoding Encoding{ get;}

		/// <summary>
		/// 最初に使用するエンコードの配列。
		/// </summary>
		Encoding[] FirstEncodingList{ get;}

		/// <summary>
		/// 次に使用するエンコードの配列。
		/// </summary>
		Encoding[] NextEncodingList{ get;}

		/// <summary>
		/// 指定されたエンコードの配列を使って、別のエンコードの TextSource オブジェクトを返す。
		/// </summary>
		TextSource GetAnotherEncodingSource(Encoding[] encodingList);
	}
}
