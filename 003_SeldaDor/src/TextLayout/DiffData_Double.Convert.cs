/*
 * Builds typed interval lists for diffs. Convert turns a single diff list into alternating
 * intervals: None for each matching run and the given type for the differing part after it. Merge
 * converts a left and a right list, splits them at every boundary of either, and ORs their types,
 * so overlapping ranges carry both flags. TypeAt scans every interval for each point, so Merge's
 * work grows with points times intervals.
 */
using System.Collections.Generic;
using DiffType = SeldaDor.Diff.DiffType;

namespace SeldaDor.TextLayout
{
	public partial class DiffData_Double
	{
		/// <summary>
		/// 一致区間(pos から sameCount 文字)を None、その後の次の pos までを type とした区間列にする。
		/// </summary>
		public static DiffData_Double Convert(DiffData_Single item, DiffType type)
		{
			if (item == null)
			{
				return null;
			}
			// The constructor takes the interval count; the items array also holds a closing item
			// at index 2*Count.
			DiffData_Double ret = new DiffData_Double(item.Count * 2);
			for (int i = 0; i < item.Count; ++i)
			{
				ret.items[i * 2] = new ItemType(item[i].pos, DiffType.None);
				ret.items[i * 2 + 1] = new ItemType(item[i].diffPos, type);
			}
			// item[item.Count] is read as a final entry, and its pos closes the last interval.
			ret.items[item.Count * 2] = new ItemType(item[item.Count].pos, DiffType.None);
			return ret;
		}

		/// <summary>
		/// 左の差分(AddLeft)と右の差分(AddRight)を重ね、重なる区間を AddBoth にする。
		/// 長さ 0 の差分区間も長さ 0 の区間として残す。
		/// </summary>
		public static DiffData_Double Merge(DiffData_Single left, DiffData_Single right)
		{
			if (left == null)
			{
				return Convert(right, DiffType.AddRight);
			}
			if (right == null)
			{
				return Convert(left, DiffType.AddLeft);
			}
			DiffData_Double l = Convert(left, DiffType.AddLeft);
			DiffData_Double r = Convert(right, DiffType.AddRight);
			SortedSet<int> pointSet = new SortedSet<int>();
			foreach (ItemType item in l.items) pointSet.Add(item.pos);
			foreach (ItemType item in r.items) pointSet.Add(item.pos);
			int[] points = new int[pointSet.Count];
			pointSet.CopyTo(points);

			List<ItemType> result = new List<ItemType>();
			for (int n = 0; n < points.Length; ++n)
			{
				int p = points[n];
				// Example: AddLeft on [3,5) and AddRight on [4,6) give intervals from 3, 4 and 5
				// typed AddLeft, AddLeft|AddRight and AddRight.
				DiffType type = l.TypeAt(p, false) | r.TypeAt(p, false);
				DiffType zero = l.TypeAt(p, true) | r.TypeAt(p, true);
				// A zero-length interval at p becomes its own empty item before the item starting
				// at p, carrying its flags plus the type of what follows.
				if (zero != DiffType.None)
				{
					result.Add(new ItemType(p, zero | type));
				}
				// The last point only closes the list, so it gets None.
				result.Add(new ItemType(p, n + 1 < points.Length ? type : DiffType.None));
			}
			// The count passed excludes the closing item; the items array is then replaced by
			// result.
			DiffData_Double ret = new DiffData_Double(result.Count - 1);
			ret.items = result.ToArray();
			return ret;
		}

		// p から始まる(isEmpty なら p にある長さ 0 の)区間の種類
		private DiffType TypeAt(int p, bool isEmpty)
		{
			DiffType type = DiffType.None;
			for (int k = 0; k < Count; ++k)
			{
				if (isEmpty ? (items[k].pos == p && items[k + 1].pos == p)
					: (items[k].pos <= p && p < items[k + 1].pos))
				{
					type |= items[k].type;
				}
			}
			return type;
		}
	}
}
