/*
 * Provides value types for half-open int ranges and for mappings that carry a Src run onto a Dest
 * run of equal Length. IntRangeMappingList starts from an identity mapping. Each Add takes a
 * mapping written in the previous stage's Dest coordinates and cuts it against the previous
 * pieces, which yields pieces from the original Src to the new Dest. MappingData completes the
 * pieces, sorts them by Dest and merges adjacent ones. The static DestToSrc and SrcToDest then
 * translate single positions through that array.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace SeldaDor
{
	public struct IntRange : IComparable
	{
		public int Begin, End;

		public int Count
		{
			get { return End - Begin; }
		}

		public IntRange(int begin, int end)
		{
			Begin = begin;
			End = end;
		}

		public int CompareTo(object obj)
		{
			// The argument is cast, so an object that is not an IntRange throws. Ranges are
			// ordered by Begin, with End breaking ties.
			IntRange range = (IntRange)obj;

			int diff = Begin.CompareTo(range.Begin);
			if (diff != 0) return diff;

			return End.CompareTo(range.End);
		}
	}



	public struct IntRangeMapping
	{
		public int Src, Dest, Length;

		public IntRangeMapping(int src, int dest, int length)
		{
			this.Src = src;
			this.Dest = dest;
			this.Length = length;
		}

		public int SrcEnd
		{
			get { return Src + Length; }
		}
		public int DestEnd
		{
			get { return Dest + Length; }
		}


		// Destの小さい順にソートする比較関数。
		public class CompByDest : IComparer
		{
			public static CompByDest Instance = new CompByDest();

			public int Compare(object x, object y)
			{
				IntRangeMapping i1 = (IntRangeMapping)x;
				IntRangeMapping i2 = (IntRangeMapping)y;

				return i1.Dest.CompareTo(i2.Dest);
			}
		}
	}



	public class IntRangeMappingList
	{
		public IntRangeMappingList()
		{
			// The identity piece covers every non-negative position.
			list.Add(new IntRangeMapping(0, 0, int.MaxValue));
		}

		public IntRangeMappingList(IntRangeMappingList src)
		{
			// The copy starts empty: each Add composes onto the source's finished mappings.
			prevData = src.MappingData;
		}

		public void Add(IntRangeMapping mapping)
		{
			// A fresh list composes its first Add onto its identity mapping.
			if (prevData == null)
			{
				prevData = MappingData;
				list.Clear();
			}

			// Finds the earlier mapping whose Dest range covers mapping.Src, stepping back one
			// when Src lies inside a range (or in the gap after it, which the loop skips) rather
			// than at its start.
			int index = Array.BinarySearch(prevData, new IntRangeMapping(0, mapping.Src, 0), IntRangeMapping.CompByDest.Instance);
			if (index < 0)
			{
				index = ~index;
				if (index != 0) --index;
			}

			for (int i = index; i < prevData.Length; ++i)
			{
				if (mapping.SrcEnd <= prevData[i].Dest)
					break;
				if (prevData[i].DestEnd <= mapping.Src)
					continue;

				IntRangeMapping newMap;
				// Each piece is the overlap of the new mapping's Src run with an earlier Dest run.
				// For example, with the identity {0,0,Max} and the mapping {Src 8, Dest 5, Len
				// 10}: beginDest = 8 and Length = 18-8 = 10, so Src = 8 and Dest = 8-8+5 = 5,
				// giving {8,5,10}.
				int beginDest = Math.Max(prevData[i].Dest, mapping.Src);
				newMap.Length = Math.Min(prevData[i].DestEnd, mapping.SrcEnd) - beginDest;
				newMap.Src = beginDest - prevData[i].Dest + prevData[i].Src;
				newMap.Dest = beginDest - mapping.Src + mapping.Dest;
				list.Add(newMap);
			}

			isSorted = false;
		}

		public void Finish()
		{
			if (list.Count != 0)
			{
				IntRangeMapping map = (IntRangeMapping)list[0];
				// The check looks at the first entry in its current order. If that entry does not
				// start at 0→0, a zero-length {0,0,0} piece is inserted, so a Dest lookup before
				// the first piece still finds a preceding entry.
				if (map.Src != 0 || map.Dest != 0)
					list.Insert(0, new IntRangeMapping());
			}
		}

		// Destでソートし、なるべく再マッピングをしなくてすむように結合する。
		public void SortByDest()
		{
			if (isSorted) return;
			if (list.Count != 0)
			{
				list.Sort(IntRangeMapping.CompByDest.Instance);

				int index = 0;
				IntRangeMapping r1 = (IntRangeMapping)list[0];
				for (int i = 1; i < list.Count; ++i)
				{
					IntRangeMapping r2 = (IntRangeMapping)list[i];
					// An entry merges into the previous one only when it continues it in both Src
					// and Dest. For example, {0,0,3} and {3,3,4} become {0,0,7}, and a zero-length
					// {0,0,0} absorbs a following {0,0,5}.
					if (r1.Src + r1.Length == r2.Src &&
						r1.Dest + r1.Length == r2.Dest)
					{
						r1.Length += r2.Length;
					}
					else
					{
						list[index] = r1;
						index++;
						r1 = r2;
					}
				}
				list[index] = r1;
				index++;

				// The merged entries are packed to the front, and the leftover tail is removed
				// here.
				list.RemoveRange(index, list.Count - index);
			}

			isSorted = true;
		}



		public static int DestToSrc(IntRangeMapping[] mappingList, int dest)
		{
			if (mappingList.Length == 0) return dest;
			IntRangeMapping key;
			key.Dest = dest;
			key.Src = 0;
			key.Length = 0;

			int index = Array.BinarySearch(mappingList, key, new IntRangeMapping.CompByDest());
			// A miss steps to the piece whose Dest precedes dest. With pieces {0,0,5} and
			// {8,5,10}, dest 7 gives 8+2 = 10, and dest 20 is clamped to that piece's end, giving
			// 18.
			if (index < 0)
				index = ~index - 1;

			IntRangeMapping data = mappingList[index];
			return data.Src + Math.Min(dest - data.Dest, data.Length);
		}


		// 元の値がマップの範囲外にある場合（マップの後ろにある場合）、
		// マップの最後の要素を返す。
		// マップの範囲内に存在しない場合(マップ内のDestは離散的な値をとる)、
		// マップを検索し、前方に対応するSrcの中から最も大きいものを返す。
		public static int SrcToDest(IntRangeMapping[] mappingList, int src)
		{
			if (mappingList.Length == 0) return src;

			IntRangeMapping maxMapping = mappingList[0];
			// The scan picks the piece with the largest Src not above src, with entry 0 as the
			// fallback. For example, src 12 selects {8,5,10} and gives 9, while src 6 selects
			// {0,0,5} and is clamped to 5.
			for (int i = 1; i < mappingList.Length; ++i)
			{
				if (mappingList[i].Src <= src && mappingList[i].Src > maxMapping.Src)
					maxMapping = mappingList[i];
			}

			return maxMapping.Dest + Math.Min(src - maxMapping.Src, maxMapping.Length);
		}


	
		public IntRangeMapping[] MappingData
		{
			get
			{
				// Every read runs Finish and the sort and returns a new array, so callers can keep
				// the result while Add goes on.
				Finish();
				SortByDest();
				return (IntRangeMapping[])list.ToArray(typeof(IntRangeMapping));
			}
		}

		IntRangeMapping[] prevData;
		ArrayList list = new ArrayList();
		bool isSorted = true;
	}
}
