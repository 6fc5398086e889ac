/*
 * Builds a character-level DiffResult between two strings or two StringBuilders. Each pair is
 * wrapped in an IEditGraph whose match test is character equality, SedAlgorithmEx runs over that
 * graph, and its result items go to the DiffResult base. GetDiffType then reports which sides have
 * unmatched characters.
 */
using System.Text;
using SeldaDor.Utility;

namespace SeldaDor.Diff {
    public class CharDiff : DiffResult {
        #region CompStringBuilderObject

        /// <summary>
        /// Holds both builders by reference, so the counts and IsEnable see whatever the builders
        /// contain when the algorithm runs. This lets TextDiff refill one pair of builders for each
        /// line group and reuse a single graph.
        /// </summary>
        public class CompStringBuilder_EditGraph : IEditGraph {
            private StringBuilder left, right;
            public CompStringBuilder_EditGraph(StringBuilder left, StringBuilder right) {
                this.left = left; this.right = right;
            }

            public int LeftCount { get { return left.Length; } }
            public int RightCount { get { return right.Length; } }
            /// <summary>
            /// A true result marks a match point in the edit graph: the character at index left on
            /// one side equals the one at index right on the other.
            /// </summary>
            public bool IsEnable(int left, int right)  { return this.left[left]==this.right[right]; }
            public IEditGraph GetReverse() { return new CompStringBuilder_EditGraph(right, left); }
        }

        #endregion

        #region CompStringObject

        public class CompString_EditGraph : IEditGraph {
            private string left, right;
            public CompString_EditGraph(string left, string right) {
                this.left = left; this.right = right;
            }

            public int LeftCount { get { return left.Length; } }
            public int RightCount { get { return right.Length; } }
            public bool IsEnable(int left, int right)  { return this.left[left]==this.right[right]; }
            public IEditGraph GetReverse() { return new CompString_EditGraph(right, left); }
        }

        #endregion

        //-------------------------------------------

        #region コンストラクタ・メソッド

        public CharDiff(StringBuilder left, StringBuilder right) :
                    base( new SedAlgorithmEx().Calculate(new CompStringBuilder_EditGraph(left, right))) {
        }

        public CharDiff(string left, string right) :
                    base( new SedAlgorithmEx().Calculate(new CompString_EditGraph(left, right))) {
        }

        public CharDiff(SeldaDor.Utility.SedResultItem[] data) : base(data) {}

        /// <summary>
        /// Sets AddLeft when any group has characters on the left between the end of its matching
        /// run and the next group's start, and AddRight likewise on the right. Reading this[n+1]
        /// stays in range because a sentinel sits at index Count. Example: items (0,0,2),(3,2,0)
        /// set only AddLeft, because 0+2 differs from 3 while 0+2 equals 2.
        /// </summary>
        public DiffType GetDiffType() {
            DiffType result = DiffType.None;

            for(int n=0; n < Count; n++) {
                if( this[n].leftPos + this[n].sameCount != this[n+1].leftPos)
                    result |= DiffType.AddLeft;
                if( this[n].rightPos + this[n].sameCount != this[n+1].rightPos)
                    result |= DiffType.AddRight;
            }

            return result;
        }

        #endregion
    }
}
