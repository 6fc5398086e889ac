/*
 * Computes edit scripts as SedResultItem arrays through an ISedAlgorithm, from an IEditGraph, from
 * byte ranges or from object arrays compared with an IComparer. For object arrays, equal values
 * found on both sides share a nonzero id and all others get 0. The 0 runs are then dropped, the
 * algorithm runs on the shorter id lists, and the result is widened back so the dropped elements
 * reappear as left or right counts. The static helpers reshape a finished result.
 */
using System;
using System.Collections;
using SeldaDor.Utility;

namespace SeldaDor.Utility
{
	/// <summary>
	///  SedAlgorithmのユーティリティクラス
	/// </summary>
	/// <remarks>
	///  SedAlgorithmよりも使いやすいコードにしてある。<br/>
	/// </remarks>
	public class SedAlgorithmEx
	{
		///<summary>SedAlgorithmインスタンス</summary>
		private ISedAlgorithm algorithm;


		///<summary>デフォルトのアルゴリズムを使うコンストラクタ</summary>
		public SedAlgorithmEx()
		{
			algorithm = new SedAlgorithm();
		}

		///<summary>SedAlgorithm型のインスタンスを指定するコンストラクタ</summary>
		public SedAlgorithmEx(ISedAlgorithm algorithm)
		{
			this.algorithm = algorithm;
		}


		///<summary>SedResult型列を得る</summary>
		public SedResultItem[] Calculate(IEditGraph editGraph)
		{
			return algorithm.Calculate(editGraph);
		}

		///<summary>バイト列からSedResult型列を得る</summary>
		public SedResultItem[] Calculate(byte[] left, int leftOffset, int leftLength, byte[] right, int rightOffset, int rightLength)
		{
			// バイト列同士の比較を行う
			return this.Calculate(new ByteArray_IsEqual_EditGraph(left, leftOffset, leftLength, right, rightOffset, rightLength));
		}

		///<summary>オブジェクト列からSedResult型列を得る</summary>
		/// <remarks>
		///  好きな比較関数オブジェクトを渡す
		/// </remarks>
		public SedResultItem[] Calculate(object[] left, object[] right, IComparer comparer)
		{
			// オブジェクト列をIDリストにする
			DualObjectListWorker dualListWorker = new DualObjectListWorker(left, right, comparer);
			// An id of 0 marks a value found on one side only, so it can never match and need not
			// go through the algorithm.
			int[] leftIdList = dualListWorker.LeftId;
			int[] rightIdList = dualListWorker.RightId;

			// 連続している0(空き番号)を飛ばすリストを用意する
			SkipIdList skipLeftList = new SkipIdList(leftIdList);
			SkipIdList skipRightList = new SkipIdList(rightIdList);

			// 比較を行う
			SedResultItem[] itemList = this.Calculate(new IntIsEqual_EditGraph(skipLeftList.IdList, skipRightList.IdList));

			// 結果を変換処理する
			System.Collections.ArrayList list = new System.Collections.ArrayList();
			SedResultItem item;
			int skipLeftIndex = 0, skipRightIndex = 0;
			// Each item reads as same matching elements, then left left-only and right right-only
			// ones; skipLeftIndex/skipRightIndex track the current SkipIdList run, whose IdCount
			// is used up as ids are consumed.
			for (int i=0; i<itemList.Length; i++) {
				SedResultItem subItem = itemList[i];
				// 同一IDの処理
				while (true) {
					// A same block is split wherever it crosses a run end, because dropped 0s sit
					// there; the split item carries that run's SkipCount. Example: left ids
					// [1,2,0,3], right [1,2,3] give one item same=3, which becomes {same 2, left
					// 1} then {same 1}.
					int j=System.Math.Min(skipLeftList.IndexList[skipLeftIndex].IdCount, skipRightList.IndexList[skipRightIndex].IdCount);
					// With >=, a block ending exactly at a run end is left to the diff loops
					// below, which attach that run's skips.
					if (j >= subItem.same) {
						break;
					} else {
						item.same = j;
						item.left = item.right = 0;
						skipLeftList.IndexList[skipLeftIndex].IdCount -= j;
						skipRightList.IndexList[skipRightIndex].IdCount -= j;
						if (skipLeftList.IndexList[skipLeftIndex].IdCount == 0) {
							item.left = skipLeftList.IndexList[skipLeftIndex].SkipCount;
							++skipLeftIndex;
						}
						if (skipRightList.IndexList[skipRightIndex].IdCount == 0) {
							item.right = skipRightList.IndexList[skipRightIndex].SkipCount;
							++skipRightIndex;
						}
						list.Add(item);
						subItem.same -= j;
					}
				}
				item = subItem;
				skipLeftList.IndexList[skipLeftIndex].IdCount -= item.same;
				skipRightList.IndexList[skipRightIndex].IdCount -= item.same;
				// 左右それぞれ差分がある部分の処理
				for (; skipLeftList.IndexList[skipLeftIndex].IdCount <= subItem.left; ++skipLeftIndex) {
					item.left += skipLeftList.IndexList[skipLeftIndex].SkipCount;
					subItem.left -= skipLeftList.IndexList[skipLeftIndex].IdCount;
				}
				skipLeftList.IndexList[skipLeftIndex].IdCount -= subItem.left;
				for (; skipRightList.IndexList[skipRightIndex].IdCount <= subItem.right; ++skipRightIndex) {
					item.right += skipRightList.IndexList[skipRightIndex].SkipCount;
					subItem.right -= skipRightList.IndexList[skipRightIndex].IdCount;
				}
				skipRightList.IndexList[skipRightIndex].IdCount -= subItem.right;
				list.Add(item);
			}
			return (SedResultItem[])list.ToArray(typeof(SedResultItem));
		}
		///<summary>オブジェクト列からSedResult型列を得る</summary>
		/// <remarks>
		///  比較は、既定の比較関数オブジェクトで行う
		/// </remarks>
		public SedResultItem[] Calculate(object[] left, object[] right)
		{
			return this.Calculate(left, right, Comparer.Default);
		}
		///<summary>文字列配列からSedResult型列を得る</summary>
		/// <remarks>
		///  比較は、序数で行う
		/// </remarks>
		public SedResultItem[] CalculateOrdinalString(string[] left, string[] right)
		{
			return this.Calculate(left, right, new OrdinalComparer());
		}


		///<summary>前の差分を同一要因で埋める</summary>
		public static void ExpandPrevSame(ref SedResultItem prev, ref SedResultItem next, int iLeft, int iRight, IEditGraph editGraph)
		{
			// Only a block with one side empty is slid.
			if (prev.left != 0 && prev.right != 0) {
				return;
			}
			// iLeft/iRight arrive as the position after next; stepping back gives the start of
			// prev's diff block, and each pair IsEnable accepts moves one same element from next
			// to prev, sliding the block later.
			iLeft -= next.left + next.same + prev.left;
			iRight -= next.right + next.same + prev.right;
			int i;
			for (i = 0; i < next.same; ++i) {
				if (! editGraph.IsEnable(iLeft+i, iRight+i)) {
					break;
				}
			}
			prev.same += i;
			next.same -= i;
		}
		///<summary>後の差分を同一要因で埋める</summary>
		public static void ExpandNextSame(ref SedResultItem prev, ref SedResultItem next, int iLeft, int iRight, IEditGraph editGraph)
		{
			if (prev.left != 0 && prev.right != 0) {
				return;
			}
			// Mirror of ExpandPrevSame: from prev's start to the end of its diff block, pairs are
			// compared backwards and each match slides the block one earlier.
			iLeft += prev.same + prev.left;
			iRight += prev.same + prev.right;
			int i;
			for (i = 0; i < prev.same; ++i) {
				if (! editGraph.IsEnable(iLeft-i-1, iRight-i-1)) {
					break;
				}
			}
			prev.same -= i;
			next.same += i;
		}
		///<summary>先頭と末尾にある差分要因を同一要因で埋める</summary>
		public static SedResultItem[] ExpandHeadTailDiff(SedResultItem[] itemList, IEditGraph editGraph)
		{
			// First pass: from the last item back, iLeft/iRight mark the end of item tail; diffs
			// slide as late as the graph allows and kept items are compacted toward the array end,
			// so the result starts at head.
			int iLeft = editGraph.LeftCount;
			int iRight = editGraph.RightCount;

			// 前方に余分に展開
			int tail = itemList.Length - 1;
			for (int j = itemList.Length-2; j >= 0; ) {
				ExpandPrevSame(ref itemList[j], ref itemList[tail], iLeft, iRight, editGraph);
				// A tail left with no same elements, if not last, has its counts added to the item
				// after it, which becomes tail, and the same j is tried again.
				if (itemList[tail].same == 0 && tail+1 < itemList.Length) {
					++tail;
					iLeft += itemList[tail].same + itemList[tail].left;
					iRight += itemList[tail].same + itemList[tail].right;
					itemList[tail].left += itemList[tail-1].left;
					itemList[tail].right += itemList[tail-1].right;
				} else {
					iLeft -= itemList[tail].same + itemList[tail].left;
					iRight -= itemList[tail].same + itemList[tail].right;
					--tail;
					itemList[tail] = itemList[j];
					--j;
				}
			}

			// 後方に余分に展開
			int head = tail;
			// Second pass: forward from head, iLeft/iRight mark the start of item k; diffs slide
			// earlier, and an emptied item other than head is folded into the one before it.
			iLeft = iRight = 0;
			int k = head;
			int l = head+1;
			for (; l<itemList.Length; ) {
				ExpandNextSame(ref itemList[k], ref itemList[l], iLeft, iRight, editGraph);
				if (itemList[k].same == 0 && k != head) {
					--k;
					iLeft -= itemList[k].same + itemList[k].left;
					iRight -= itemList[k].same + itemList[k].right;
					itemList[k].left += itemList[k+1].left;
					itemList[k].right += itemList[k+1].right;
				} else {
					iLeft += itemList[k].same + itemList[k].left;
					iRight += itemList[k].same + itemList[k].right;
					++k;
					itemList[k] = itemList[l];
					++l;
				}
			}
			++k;

			// 必要な分だけ切り取る
			if (head == 0 && k == itemList.Length) {
				return itemList;
			} else {
				SedResultItem[] dest = new SedResultItem[k-head];
				Array.Copy(itemList, head, dest, 0, dest.Length);
				return dest;
			}
		}
		///<summary>SedResult型列のleft/right最適化</summary>
		public static SedResultItem[] OptimizeResult(SedResultItem[] itemList)
		{
			// Items after the first whose same is 0 are folded into the item kept before them, in
			// place. As {same,left,right}: {3,1,0},{0,0,2},{4,0,0} becomes {3,1,2},{4,0,0}.
			int j = 0;
			for (int i=1; i<itemList.Length; ++i) {
				if (itemList[i].same == 0) {
					itemList[j].left += itemList[i].left;
					itemList[j].right += itemList[i].right;
				} else {
					++j;
					itemList[j] = itemList[i];
				}
			}
			++j;

			// 必要な分だけ切り取る
			if (j == itemList.Length) {
				return itemList;
			} else {
				SedResultItem[] dest = new SedResultItem[j];
				Array.Copy(itemList, dest, j);
				return dest;
			}
		}


		#region 入力列をIDに変換して効率よく比較するためのクラス

		/// <summary>
		/// Indices below left.Length stand for left, the rest for right; sorting them by comparer
		/// puts equal values together, and each run of equal values holding both sides gets the
		/// next id from 1. Example: left [a,b], right [b,c] give leftId [0,1], rightId [1,0].
		/// </summary>
		private class DualObjectListWorker : IComparer
		{
			object[] left, right;
			int[] list;
			int[] leftId, rightId;
			IComparer comparer;

			public DualObjectListWorker(object[] left, object[] right, IComparer comparer)
			{
				this.left = left;
				this.right = right;
				this.comparer = comparer;

				// 左右の配列から同じ値を探すため一つの配列にし、一度ソートする
				int len = left.Length + right.Length;
				list = new int[len];
				for (int i=0; i<len; i++) {
					list[i] = i;
				}
				Array.Sort(list, this);
				object[] buffer = new object[list.Length];
				for (int i=0; i<buffer.Length; ++i) {
					buffer[i] = this[list[i]];
				}

				leftId = new int[left.Length];
				rightId = new int[right.Length];
				// With both inputs empty there is no first element to read.
				if (len == 0) {
					return;
				}

				const int SKIP_NUMBER = 0;
				int generation = SKIP_NUMBER+1;
				int begin = 0;
				object prev = this[list[begin]];
				for (int i=1; i<len; ++i) {
					if (comparer.Compare(prev, this[list[i]]) != 0) {
						// generation advances only when SetIndex used it, so ids stay dense.
						if (SetIndex(begin, i, generation)) {
							++generation;
						}
						begin = i;
						prev = this[list[i]];
					}
				}
				SetIndex(begin, len, generation);
			}

			public int Compare(object x, object y)
			{
				// Array.Sort passes boxed indices from list, mapped here to their values.
				return comparer.Compare(this[(int)x], this[(int)y]);
			}
			public object this[int n]
			{
				get {
					if (n < left.Length) {
						return left[n];
					} else {
						return right[n-left.Length];
					}
				}
			}

			public int[] LeftId
			{
				get {
					return leftId;
				}
			}
			public int[] RightId
			{
				get {
					return rightId;
				}
			}

			/// <summary>
			/// Writes nothing and returns false when every entry in [begin, end) is on one side.
			/// </summary>
			public bool SetIndex(int begin, int end, int number)
			{
				bool first = (list[begin] < left.Length);
				bool on = false;
				for (int i=begin+1; i<end; ++i) {
					if (first != (list[i] < left.Length)) {
						on = true;
						break;
					}
				}
				if (! on) {
					return false;
				}

				for (int i=begin; i<end; ++i) {
					int j = list[i];
					if (j < left.Length) {
						leftId[j] = number;
					} else {
						rightId[j-left.Length] = number;
					}
				}
				return true;
			}
		}

		/// <summary>
		/// Splits an id list into runs of nonzero ids, each followed by its 0s. Example:
		/// [5,0,0,7,8] gives IdList [5,7,8] and IndexList (1,2),(2,0).
		/// </summary>
		private class SkipIdList
		{
			private IndexData[] indexList;
			private int[] idList;


			public SkipIdList(int[] list)
			{
				ArrayList idxList = new ArrayList();
				ArrayList newList = new ArrayList();
				for (int pos = 0; pos < list.Length; ) {
					int begin = pos;
					for (; pos<list.Length && list[pos]!=0; ++pos);
					int mid = pos;
					for (; pos<list.Length && list[pos]==0; ++pos);
					idxList.Add(new IndexData(mid-begin, pos-mid));
					newList.AddRange(new SubList(list, begin, mid-begin));
				}
				// 処理しやすいように末尾に終端を入れる
				idxList.Add(new IndexData(1, 0));
				indexList = (IndexData[])idxList.ToArray(typeof(IndexData));
				idList = (int[])newList.ToArray(typeof(int));
			}

			public int[] IdList
			{
				get {
					return idList;
				}
			}
			public IndexData[] IndexList
			{
				get {
					return indexList;
				}
			}

			public struct IndexData
			{
				public int IdCount;
				public int SkipCount;
				public IndexData(int idCount, int skipCount)
				{
					IdCount = idCount;
					SkipCount = skipCount;
				}
			}
		}
		#endregion 入力列をIDに変換して効率よく比較するためのクラス

		///<summary>文字列専用の比較クラス(序数での比較を行う)</summary>
		private class OrdinalComparer : IComparer
		{
			public int Compare(object x, object y)
			{
				return String.CompareOrdinal((string)x, (string)y);
			}
		}
	}
}
