/*
 * Presents count elements of an int array, starting at begin, as an ICollection. CopyTo boxes each
 * element into the target array, enumeration goes through an ArraySegment, and SyncRoot is the
 * underlying array.
 */
using System;
using System.Collections;

namespace SeldaDor.Utility
{
	/// <summary>
	/// 整数配列の一部をコレクションとして見せる(ArrayList.AddRange 用)
	/// </summary>
	public class SubList : ICollection
	{
		private int[] list;
		private int begin, count;

		public SubList(int[] list, int begin, int count)
		{
			this.list = list;
			this.begin = begin;
			this.count = count;
		}

		public int Count { get { return count; } }
		public bool IsSynchronized { get { return false; } }
		public object SyncRoot { get { return list; } }

		public void CopyTo(Array array, int index)
		{
			for (int i = 0; i < count; ++i) {
				array.SetValue(list[begin + i], index + i);
			}
		}

		public IEnumerator GetEnumerator()
		{
			return ((IEnumerable)new ArraySegment<int>(list, begin, count)).GetEnumerator();
		}
	}
}
