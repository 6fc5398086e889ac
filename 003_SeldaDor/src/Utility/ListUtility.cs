namespace SeldaDor.Utility
{
	/// <summary>
	/// リスト操作のユーティリティ
	/// </summary>
	public class ListUtility
	{
		private ListUtility() { }

		/// <summary>
		/// 二つの要素を入れ替える
		/// </summary>
		public static void Swap(ref object a, ref object b)
		{
			object tmp = a;
			a = b;
			b = tmp;
		}
	}
}
