/*
 * An edit graph over a window of each of two byte arrays. Indexes 0 to length - 1 are shifted by
 * the offsets, and a diagonal step is allowed where the bytes are equal. GetReverse swaps the two
 * windows over the same arrays without copying them.
 */
namespace SeldaDor.Utility
{
	/// <summary>
	/// バイト列の一部同士を比較する編集グラフ
	/// </summary>
	public class ByteArray_IsEqual_EditGraph : IEditGraph
	{
		private byte[] left, right;
		private int leftOffset, leftLength, rightOffset, rightLength;

		public ByteArray_IsEqual_EditGraph(byte[] left, int leftOffset, int leftLength, byte[] right, int rightOffset, int rightLength)
		{
			this.left = left;
			this.leftOffset = leftOffset;
			this.leftLength = leftLength;
			this.right = right;
			this.rightOffset = rightOffset;
			this.rightLength = rightLength;
		}

		public int LeftCount { get { return leftLength; } }
		public int RightCount { get { return rightLength; } }
		public bool IsEnable(int left, int right) { return this.left[leftOffset + left] == this.right[rightOffset + right]; }
		public IEditGraph GetReverse() { return new ByteArray_IsEqual_EditGraph(right, rightOffset, rightLength, left, leftOffset, leftLength); }
	}
}
