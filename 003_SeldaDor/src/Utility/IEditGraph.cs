namespace SeldaDor.Utility
{
	/// <summary>
	/// 編集グラフ
	/// </summary>
	public interface IEditGraph
	{
		/// <summary>
		/// 左側ファイルの行数
		/// </summary>
		int LeftCount{ get;}

		/// <summary>
		/// 右側ファイル行数
		/// </summary>
		int RightCount{ get;}

		/// <summary>
		/// 左側ファイルのleft行目と右側ファイルのright行目が等しければ true、そうでなければ false
		/// </summary>
		bool IsEnable( int left, int right);

		/// <summary>
		/// 左右を逆転した編集グラフを返す
		/// </summary>
		IEditGraph GetReverse();
	}
}
