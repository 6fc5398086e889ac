/*
 * An edit graph over two whole int arrays, where a diagonal step is allowed when the elements are
 * equal; GetReverse swaps the arrays without copying them.
 */
namespace SeldaDor.Utility
{
	/// <summary>
	/// 整数列同士を比較する編集グラフ
	/// </summary>
	public class IntIsEqual_EditGraph : IEditGraph
	{
		private int[] left, right;

		public IntIsEqual_EditGraph(int[] left, int[] right)
		{
			this.left = left;
			this.right = right;
		}

		public int LeftCount { get { return left.Length; } }
		public int RightCount { get { return right.Length; } }
		public bool IsEnable(int left, int right) { return this.left[left] == this.right[right]; }
		public IEditGraph GetReverse() { return new IntIsEqual_EditGraph(right, left); }
	}
}
