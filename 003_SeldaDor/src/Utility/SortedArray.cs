/*
 * Keeps a fixed-size object array ordered by an IComparer: the caller writes one slot through the
 * indexer, then calls Sort with that index or object to move just that element into place.
 */
using System;
using System.Collections;
using SeldaDor.Utility;

namespace SeldaDor.Utility
{
	/// <summary>
	///  入れる度にソートするクラス
	/// </summary>
	/// <remarks>
	///  挿入アルゴリズムでソートしています。<br/>
	///  前回から1要素しか入れ替わっていないため、その要素だけを前後に移動させます。<br/>
	/// </remarks>
	public class SortedArray
	{
		private object[] array;
		private IComparer comparer;

		public SortedArray(int length) : this(length, Comparer.Default)
		{
		}
		public SortedArray(int length, IComparer comp)
		{
			array = new object[length];
			comparer = comp;
		}

		public object this[int index]
		{
			get {
				return array[index];
			}
			set {
				array[index] = value;
			}
		}


		public int Length
		{
			get {
				return array.Length;
			}
		}


		/// <summary>
		/// Bubbles the element left while its predecessor compares greater, then right while its
		/// successor compares smaller; the rest must already be in order.
		/// </summary>
		public void Sort(int index)
		{
			int n = index;
			for ( ; n > 0; --n) {
				if (comparer.Compare(array[n-1], array[n]) > 0) {
					ListUtility.Swap(ref array[n-1], ref array[n]);
				} else {
					break;
				}
			}
			for ( ; n < array.Length-1; ++n) {
				if (comparer.Compare(array[n], array[n+1]) > 0) {
					ListUtility.Swap(ref array[n], ref array[n+1]);
				} else {
					break;
				}
			}
		}

		public void Sort(object obj)
		{
			this.Sort(Array.IndexOf(array, obj));
		}
	}
}
