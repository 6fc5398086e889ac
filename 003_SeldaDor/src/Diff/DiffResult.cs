/*
 * Turns the runs produced by the diff algorithm into a table of groups and maps positions between
 * the two sides through it. Each group is a matching run followed by a differing part on each
 * side. It records where the group starts on the left and on the right and how long its matching
 * run is. A trailing sentinel holds the totals, so group n's differing part ends where group n+1
 * starts. The IGetHalfInfo wrappers select the left or right column and binary-search it to find
 * the group that holds a position.
 */
using System;
using System.Collections.Generic;

namespace SeldaDor.Diff {
    public class DiffResult  {
        /// <summary>
        /// Count+1 entries; the last one is the sentinel, with sameCount 0.
        /// </summary>
        private ItemType[]	items;

        /// <summary>
        /// Each group starts where the previous group's matching run and unmatched elements end.
        /// Example: the runs {same 2, left 1, right 0} and {same 3, left 0, right 2} give (0,0,2),
        /// (3,2,3) and the sentinel (6,7,0).
        /// </summary>
        public DiffResult(SeldaDor.Utility.SedResultItem[] items) {
            this.items = new ItemType[items.Length + 1];

            int left = 0, right = 0;
            for(int n=0; n < items.Length; n++) {
                this.items[n].leftPos = left;
                this.items[n].rightPos = right;
                this.items[n].sameCount = items[n].same;
                left += (items[n].left + items[n].same);
                right += (items[n].right + items[n].same);
            }

            this.items[items.Length].leftPos = left;
            this.items[items.Length].rightPos = right;
            this.items[items.Length].sameCount = 0;
        }

        public ItemType this[int n] { get { return items[n]; } }
        public int Count { get { return items.Length - 1; } }

        public IGetHalfInfo LeftInfo { get { return new GetLeftInfoObject(this); } }
        public IGetHalfInfo RightInfo { get { return new GetRightInfoObject(this); } }

        public bool IsNonDiffGroup(int n) {
            if(n < Count-1) {
                return false;
            }
            return ( items[n].leftPos + items[n].sameCount==items[n+1].leftPos ) && 
                   ( items[n].rightPos+items[n].sameCount==items[n+1].rightPos ); 
        }

        /// <summary>左のテキストのある行から、右のテキストの対応する行を取得</summary>
        public int LeftToRight(int n) {
            if(n < 0) {
                return n;
            }

            int group = LeftInfo.ToGroup(n);
            n = n - items[group].leftPos + items[group].rightPos;

            if(group < Count) {
                n = Math.Min(n, items[ group+1 ].rightPos);
            }

            return n;
        }

        /// <summary>右のテキストのある行から、左のテキストの対応する行を取得</summary>
        public int RightToLeft(int n) {
            if(n < 0) {
                return n;
            }

            int group = RightInfo.ToGroup(n);
            n = n - items[group].rightPos + items[group].leftPos;

            if(group < Count) {
                n = Math.Min(n, items[ group+1 ].leftPos);
            }

            return n;
        }

        #region 中間テーブルを出力するための補助クラス
        /// <summary>
        /// Orders items by leftPos alone; CompRight below does the same by rightPos.
        /// </summary>
        public class CompLeft : System.Collections.IComparer {
            public int Compare(object x, object y) {
                int left = ((ItemType)x).leftPos, right = ((ItemType)y).leftPos;
                return left.CompareTo(right);
            }
        }
        public class CompRight : System.Collections.IComparer {
            public int Compare(object x, object y) {
                int left = ((ItemType)x).rightPos, right = ((ItemType)y).rightPos;
                return left.CompareTo(right);
            }
        }
        #endregion

        public struct ItemType {
            public int leftPos, rightPos, sameCount;
        }

        #region 各ホイールの情報を取得するためのラッパー

        public abstract class IGetHalfInfo {
            protected DiffResult result;

            protected IGetHalfInfo(DiffResult result) {
                this.result = result;
            }

            public abstract System.Collections.IComparer PosComparer { get;}

            public abstract int ToPos(int group);
        
            /// <summary>
            /// Start of the group's differing part on this side, just past its matching run.
            /// </summary>
            public int ToDiffPos(int group) {
                return ToPos(group) + result.items[group].sameCount;	//リスト上の位置を行に戻す
            }
        
            /// <summary>
            /// Finds the last group whose start on this side is at or before pos. An exact hit
            /// returns its index; otherwise BinarySearch's complement is the first larger entry,
            /// and the group before it holds pos. Example: starts 0, 3, 6 with pos 4 give ~2, so
            /// group 1; pos 6 gives the sentinel index 2; a negative pos gives -1.
            /// </summary>
            public int ToGroup(int pos) {
                ItemType item;
                item.leftPos = item.rightPos = pos;
                item.sameCount = 0;				//このフィールドはIComparerからは参照しない
                pos = Array.BinarySearch(result.items, 0, result.items.Length, item, PosComparer);
                if(pos < 0) {					//全く同じ項目が中間テーブルにない
                    pos = ~pos - 1;				//見つからなかった場合、負数を返して来るので戻す
                }
                return pos;
            }
        
            /// <summary>
            /// Begin is found as in ToGroup(int). End is searched from Begin onward and, when not
            /// an exact hit, becomes the first group starting after range.End, not the group
            /// containing it. The pair therefore bounds every group the range touches.
            /// </summary>
            public IntRange ToGroup(IntRange range) {
                System.Collections.IComparer comp = PosComparer;
                IntRange ans;

                ItemType item;
                item.leftPos = item.rightPos = range.Begin;
                item.sameCount = 0;
                ans.Begin = Array.BinarySearch(result.items, 0, result.items.Length, item, comp);
                if(ans.Begin < 0) {
                    ans.Begin = ~ans.Begin - 1;
                }

                item.leftPos = item.rightPos = range.End ;
                ans.End = Array.BinarySearch(result.items, ans.Begin, result.items.Length - ans.Begin, item, comp);
                if(ans.End < 0) {
                    ans.End = ~ans.End;
                }

                return ans;
            }
        }

        private class GetLeftInfoObject : IGetHalfInfo {
            public GetLeftInfoObject(DiffResult result) : base(result) { }

            private class Comp : System.Collections.IComparer {
                public int Compare(object x, object y) {
                    int left = ((ItemType)x).leftPos, right = ((ItemType)y).leftPos;
                    return left.CompareTo(right);
                }
            }
        
            public override System.Collections.IComparer PosComparer { get { return new Comp(); } }
            public override int ToPos(int group) { return result.items[group].leftPos; }
        }

        private class GetRightInfoObject : IGetHalfInfo {
            public GetRightInfoObject(DiffResult result) : base(result) { }

            public class Comp : System.Collections.IComparer {
                public int Compare(object x, object y) {
                    int left = ((ItemType)x).rightPos, right = ((ItemType)y).rightPos;
                    return left.CompareTo(right);
                }
            }

            public override System.Collections.IComparer PosComparer { get { return new Comp(); } }
            public override int ToPos(int group) { return result.items[group].rightPos; }
        }

        #endregion
    }
}
