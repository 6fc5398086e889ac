/*
 * Writes a text report of the regions that differ across a consecutive run of items held by a
 * DataManager. Each adjacent pair of items has a diff. Every differing line group in a diff
 * becomes a set holding one line range per item: MakeRanges carries the range through the chain of
 * diffs, and ExpandRanges pads it with context lines. MergeRangesList is then run once per item to
 * combine overlapping sets, and Write prints each set as "****"-headed blocks. Nothing is written
 * unless all items in the range are ready.
 */
using System;
using System.IO;
using System.Collections;
using SeldaDor.Diff;
using SeldaDor.Text;

namespace SeldaDor
{
	/// <summary>
	/// レポートファイルを作るクラス
	/// </summary>
	public class ReportFileMaker
	{
		#region 変数、型の宣言

		/// <summary>
		/// Indexes used in this class run from 0 to ItemRange.Count - 1 and are relative to
		/// ItemRange.Begin. GetTextItem and GetDiffItem add that offset.
		/// </summary>
		private DataManager DataManager;
		private IntRange ItemRange;
		public ReportFileMaker(DataManager dataManager, IntRange itemRange)
		{
			DataManager = dataManager;
			ItemRange = itemRange;
		}

		public class FCTypeReportConfig
		{
			public bool RowLayout;
			/// <summary>
			/// This is the number of context lines added on each side of every differing region;
			/// ExpandRanges clamps the result to each item's bounds.
			/// </summary>
			public int PaddingLineCount;
			public int RowSeparator;
			public string GroupTitle;
			public string GroupEnd;
		}

		#endregion

		#region レポート保存

		public void SaveFCTypeReport(TextWriter writer, FCTypeReportConfig config)
		{
			// テキストアイテムの取得処理が終了していない場合, 例外を発生する．
			if (!DataManager.TemporaryReady(ItemRange.Begin, ItemRange.Count))
			{
				throw new Exception("データの読み込み中にエラーが発生した為、データの保存を中止しました。");
			}
			
			// 差分があるグループを求める．
			ArrayList list = new ArrayList();
			// Diff i compares item i with item i + 1, so Count items give Count - 1 diffs. Each
			// differing line group becomes one set of ranges, taken from the diff's left item.
			for(int i = 0; i < ItemRange.Count - 1; i++)
			{
                TextDiff diff = GetDiffItem(i);
			
				TextDiff.IGetHalfInfo left = diff.LeftInfo;
			
				for(int j = 0; j < diff.line.Count; j++)
				{
					IntRange lineRange = new IntRange(left.ToDiffLine(j), left.ToLine(j+1));
					bool isNonDiff = diff.line.IsNonDiffGroup(j);
				
					// 差分のある場合, 配列に加える．
					if(!isNonDiff)
					{
						list.Add(ExpandRanges(MakeRanges(i, lineRange), config.PaddingLineCount));
					}
				}
			}
			
			// 融合できる配列のリストを融合する．
			for(int i = 0; i < ItemRange.Count; i++)
			{
                // Each pass sorts and sweeps by one item's ranges only. Repeating the pass for
                // every item lets sets that overlap in any item combine.
                MergeRangesList(list, i);
            }
			// 配列をレポートに出力する．
			IntRange[][] ranges = (IntRange[][])list.ToArray(typeof(IntRange[]));
			for(int i = 0; i < ranges.Length; i++)
			{
                Write(writer, config, ranges[i]);
			}
		}

		private void Write(TextWriter writer, FCTypeReportConfig config, IntRange[] ranges)
		{
			// 行の番号とソースを出力する．
			for(int i = 0; i < ranges.Length; i++)
			{
				TextItem item = GetTextItem(i);
				// Every item gets a header "**** title:Begin", even when its range is empty,
				// followed by its lines from Begin up to, but not including, End.
				writer.WriteLine("**** " + item.Title + ":" + ranges[i].Begin);
				for(int j = ranges[i].Begin; j < ranges[i].End; j++)
				{
					writer.WriteLine(item.Text[j]);
				}
			}
			writer.WriteLine("****");
			writer.WriteLine("");
		}

        #endregion

        #region 出力レポート範囲の解析
        private IntRange[] MakeRanges(int index, IntRange lineRange)
		{
			// Assigning fields of fresh array elements works because IntRange is a value type. The
			// array starts with default ranges and is filled outward from index.
			IntRange[] ranges = new IntRange[ItemRange.Count];
			ranges[index] = lineRange;
			// The range is carried outward from the item that differs, one diff at a time, so
			// every item gets the matching lines. A Begin is carried as "after the line before it",
			// so lines the other item has inserted right there (an empty range) are taken in.
			for(int i = index; i > 0; i--)
			{
				ranges[i-1].Begin = Math.Min(GetDiffItem(i-1).RightToLeft(ranges[i].Begin), GetDiffItem(i-1).RightToLeft(ranges[i].Begin - 1) + 1);
				ranges[i-1].End = GetDiffItem(i-1).RightToLeft(ranges[i].End);
			}
			for(int i = index+1; i < ItemRange.Count; i++)
			{
				// This mirrors the backward pass: LeftToRight through diff i - 1 carries item i -
				// 1's range into item i.
				ranges[i].Begin = Math.Min(GetDiffItem(i-1).LeftToRight(ranges[i-1].Begin), GetDiffItem(i-1).LeftToRight(ranges[i-1].Begin - 1) + 1);
				ranges[i].End = GetDiffItem(i-1).LeftToRight(ranges[i-1].End);
			}
			return ranges;
        }
        #endregion

        #region ハイライト範囲の加工
        /// <summary>
		/// 引数で指定された範囲を前後に拡張する．
		/// </summary>
		/// <param name="expand">拡張する行数</param>
		private IntRange[] ExpandRanges(IntRange[] array, int expand)
		{
			for(int i = 0; i < ItemRange.Count; i++)
			{
				TextItem item = GetTextItem(i);
				// For example, with Begin 2 and expand 3, Begin clamps to 0; with End 98, expand 3
				// and LineCount 100, End clamps to 100.
				array[i].Begin = Math.Max(array[i].Begin - expand, 0);
				array[i].End = Math.Min(array[i].End + expand, item.LineCount);
			}
			return array;
        }
        #endregion

        #region ハイライト範囲のマージ

        /// <summary>
		/// 融合できる配列をすべて融合する．
		/// </summary>
		/// <returns>融合した配列</returns>
		private static IntRange[] MergeRanges(IntRange[] array1, IntRange[] array2)
		{
			for(int i = 0; i < array1.Length; i++)
			{
				// array1 is widened in place to cover both ranges in every item, and array1 itself
				// is returned.
				array1[i].Begin = Math.Min(array1[i].Begin, array2[i].Begin);
				array1[i].End = Math.Max(array1[i].End, array2[i].End);
			}
			return array1;
		}
		private static void MergeRangesList(ArrayList list, int sortIndex)
		{
			// リストの要素部数が0である場合, すぐに処理を抜ける．
			if(list.Count == 0) return;

			// リストをソートしてから, リストを配列に変換する．
			list.Sort(new CompRanges(sortIndex));
			IntRange[][] array = (IntRange[][])list.ToArray(typeof(IntRange[]));

			// すべての配列の融合できるものを融合する．
			IntRange[] tmp = array[0];
			list.Clear();
			for(int i = 1; i < array.Length; i++)
			{
                // ソート処理中のインデックスの範囲がまったく重なっていない場合, リストに新しい配列を加えて, temp変数を更新する．
				IntRange[] array2 = array[i];
				// Ranges that only touch stay separate: [10,15) followed by [15,20) are two sets.
				// [10,16) and [15,20) merge into [10,20), and every other item's range is widened
				// to the union as well. Each set is compared only with the running set, so the
				// merge depends on the sort order above.
				if(tmp[sortIndex].End <= array2[sortIndex].Begin)
				{
					list.Add(tmp);
					tmp = array2;
				}
				// 融合できる場合, 配列を融合する．
				else
				{
					tmp = MergeRanges(tmp, array2);
				}
			}
			list.Add(tmp);
		}

		private class CompRanges : IComparer
		{
			private int index;
			public CompRanges(int index)
			{
				this.index = index;
			}
			public int Compare(Object x, Object y)
			{
				IntRange[] ix = (IntRange[])x;
				IntRange[] iy = (IntRange[])y;
				// The order is whatever IntRange.CompareTo gives for the two sets' ranges at the
				// chosen item.
				return ix[index].CompareTo(iy[index]);
			}
		}
        #endregion

        #region private修飾子の関数

        /// <summary>
		/// 指定したインデックスのファイルのテキストアイテムの行データーベースを返す．
		/// </summary>
		/// <param name="index">オブジェクトへのインデックス</param>
		/// <returns>要求された行データーベースのテキストアイテム</returns>
		private TextDiff GetDiffItem(int index)
		{
			// As MakeRanges uses it, the diff at relative index i has item i on its left side and
			// item i + 1 on its right.
			return DataManager.GetDiffItem(ItemRange.Begin + index);
		}	

		/// <summary>
		/// 指定したインデックスのファイルのテキストアイテムを返す．
		/// </summary>
		/// <param name="index">オブジェクトへのインデックス</param>
		/// <returns>要求されたテキストアイテム</returns>
		private TextItem GetTextItem(int index)
		{
			return DataManager.GetTextItem(ItemRange.Begin + index);
		}
		#endregion
	}
}
