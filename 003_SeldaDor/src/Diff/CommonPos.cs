/*
 * Defines a position that names the same place in both texts of a diff: the line group, the line
 * inside that group's matching run (int.MaxValue inside its differing part), the character-diff
 * group inside that line or differing part (-1 when none), and an offset within it. Positions
 * compare over those four fields in that order, and CommonRange pairs two of them.
 */
namespace SeldaDor.Diff {
    /// <summary>左右や行またはグループをまたいでも互換性のある位置</summary>
    public struct CommonPos {
        public int Group;			//差分と一致のまとまりのうち、何個目か
        public int Line;			//一致グループ内での行。差分グループではMaxInt
        public int SubGroup;		//サブグループ内で何個目のグループか。サブグループを使わない
									//     (≒TextPosにしたとき必ず同じ位置になる)場合には-1
        public int Pos;				//グループやサブグループ内で何文字目か

        public static CommonPos MakeBySame(int group, int line, int column) {
            CommonPos ans;
            ans.Group = group;
            ans.Line = line;
            ans.SubGroup = -1;
            ans.Pos = column;
            return ans;
        }

        public static CommonPos MakeBySame(int group, int line, int subGroup, int pos) {
            CommonPos ans;
            ans.Group = group;
            ans.Line = line;
            ans.SubGroup = subGroup;
            ans.Pos = pos;
            return ans;
        }

        public static CommonPos MakeByDiff(int group, int subGroup, int pos) {
            CommonPos ans;
            ans.Group = group;
            ans.Line = int.MaxValue;
            ans.SubGroup = subGroup;
            ans.Pos = pos;
            return ans;
        }

        public bool IsInDiff { get { return Line==int.MaxValue; } }
        public bool UseSubGroup { get { return SubGroup!=-1; } }
        /// <summary>
        /// Only Group is checked, so any position whose Group is -1 counts as null.
        /// </summary>
        public bool IsNull { get { return Group==-1; } }
        public static CommonPos Null {
            get {
                CommonPos temp;
                temp.Group = temp.Line = temp.SubGroup = temp.Pos = -1;
                return temp;
            }
        }

        /// <summary>
        /// Compares Group, then Line, then SubGroup, then Pos. Since a differing part has Line
        /// int.MaxValue, MakeBySame(2, 1, 5) &lt; MakeByDiff(2, 0, 0) holds, so every matching-run
        /// position of a group sorts before that group's differing part.
        /// </summary>
        public static bool operator <(CommonPos left, CommonPos right) {
            if(left.Group!=right.Group)
                return left.Group < right.Group;

            if(left.Line!=right.Line)
                return left.Line < right.Line;
            
            if(left.SubGroup!=right.SubGroup)
                return left.SubGroup < right.SubGroup;
            
            return left.Pos < right.Pos;
        }

        public static bool operator >(CommonPos left, CommonPos right) {
            return right < left;
        }
    }

    /// <summary>左右や行またはグループをまたいでも互換性のあるふたつの位置の組み合わせ</summary>
    public struct CommonRange {
        public CommonPos Begin, End;

        public CommonRange(CommonPos pos) { Begin = End = pos; }
        public CommonRange(CommonPos begin, CommonPos end) { Begin = begin; End = end; }
        /// <summary>
        /// A range counts as null from its Begin alone; End is not looked at.
        /// </summary>
        public bool IsNull { get { return Begin.IsNull; } }
        public static CommonRange Null { get { return new CommonRange(CommonPos.Null); } }
    }
}
