/*
 * Compares two texts line by line and then character by character, and converts positions between
 * the two sides. Set diffs the lines' comparison texts, then for each line group builds CharDiffs
 * for matched lines whose text differs and one CharDiff over the joined differing lines. The
 * nested IGetHalfInfo objects turn a TextPos on one side into a CommonPos and back, which drives
 * LeftToRight/RightToLeft and the searches for the next and previous difference. Draw paints the
 * band that joins the two panes from the same table.
 */
using System;
using System.Diagnostics;
using System.Text;
using SeldaDor.Text;
using SeldaDor.Utility;

namespace SeldaDor.Diff {
    public class TextDiff {
        /// <summary>差分作業が完了して差分情報を取得できるようになったときに発生</summary>
        public event EventHandler ReadyDiffEvent;

        /// <summary>差分対象のテキスト(左)</summary>
        private TextItem left, right;

        /// <summary>
        /// Line-level table; it stays null until the first Set completes, and IsReady tests exactly
        /// that.
        /// </summary>
        public DiffResult line;
        public DiffDetail[] detail;
        public DiffType type;
        public TimeSpan processTime_LineDiff, processTime_CharDiff;

        /// <summary>差分作業が終わって情報を取得できるようになったか</summary>
        public bool IsReady { get { return line!=null; } }

        /// <summary>
        /// Returns without changing any field if either text is not ready; each text is locked only
        /// while its readiness and arrays are read. The table is built into a local and assigned to
        /// the field after detail and type are filled, just before ReadyDiffEvent is raised.
        /// </summary>
        public void Set(TextItem left, TextItem right) {
            DateTime start = DateTime.Now;

            string[] left_src, right_src, left_comp, right_comp;
            lock(left) if(!left.IsReady) return; else {
                left_comp = left.CompareText;
                left_src = left.Text;
            }
            lock(right) if(!right.IsReady) return; else {
                right_comp = right.CompareText;
                right_src = right.Text;
            }


            // Lines are matched on CompareText, while the character diffs below compare Text, so
            // matched lines can still differ.
            DiffResult line = new DiffResult( new SedAlgorithmEx().CalculateOrdinalString(left_comp, right_comp) );
            DateTime middle = DateTime.Now;

            int line_count = line.Count;
            detail = new DiffDetail[ line_count ];
            StringBuilder left_buf = new StringBuilder(), right_buf = new StringBuilder();
            // The graph holds these builders by reference. Each iteration fills them before
            // ped.Calculate(edit) and empties them afterwards, so one graph and one algorithm
            // instance serve every group.
            IEditGraph edit = new CharDiff.CompStringBuilder_EditGraph(left_buf, right_buf);
            SedAlgorithmEx ped = new SedAlgorithmEx();

            type = DiffType.None;
            for(int n=0; n < line_count; n++) {
                bool is_make = false;
                // One slot for each line of the matching run. A slot gets a CharDiff only when the
                // two lines' Text differs, and the whole array is set back to null when no slot
                // was filled.
                detail[n].SameRange = new CharDiff[line[n].sameCount];
                for(int m=0; m < line[n].sameCount; m++) {
                    string left_same = left_src[ line[n].leftPos + m ],
                        right_same = right_src[ line[n].rightPos + m ];

                    if(!left_same.Equals( right_same )) {
                        detail[n].SameRange[m] = new CharDiff(left_same, right_same);
                        is_make = true;
                    }
                }

                if(!is_make) {
                    detail[n].SameRange = null;
                }

                // Joins this group's differing left lines, from the end of the matching run up to
                // the next group's start, with '\n' between them; the trailing '\n' is cut below.
                // Example: lines "ab" and "c" give "ab\nc".
                for(int m=line[n].leftPos + line[n].sameCount; m < line[n+1].leftPos; m++) {
                    left_buf.Append(left_src[m]);
                    left_buf.Append('\n');
                }
                if(left_buf.Length != 0) {
                    left_buf.Length--;
                }

                for(int m=line[n].rightPos + line[n].sameCount; m < line[n+1].rightPos; m++) {
                    right_buf.Append(right_src[m]);
                    right_buf.Append('\n');
                }
                if(right_buf.Length != 0) {
                    right_buf.Length--;
                }

                detail[n].DiffRange = new CharDiff(ped.Calculate(edit));

                // Both buffers must be emptied here, or the next group's lines would be appended
                // to this group's text.
                left_buf.Remove(0, left_buf.Length);
                right_buf.Remove(0, right_buf.Length);

                // Collects which sides have differing characters; once type equals AddBoth, the
                // remaining groups are not examined.
                if(type!=DiffType.AddBoth)
                    type |= detail[n].DiffRange.GetDiffType();

                this.left = left;
                this.right = right;
            }
            DateTime end = DateTime.Now;

            processTime_LineDiff = middle - start;
            processTime_CharDiff = end - middle;

            this.line = line;

            if(ReadyDiffEvent!=null) {
                ReadyDiffEvent(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// A diff of a ready text against itself, for a text with no neighbour on one side: one
        /// matching run over all its lines.
        /// </summary>
        public static TextDiff CreateDummyDiff(TextItem item) {
            TextDiff diff = new TextDiff();
            diff.Set(item, item);
            return diff;
        }

        /// <summary>
        /// Maps line numbers straight through the table. The TextPos and TextRange overloads below
        /// go through a CommonPos instead, which carries the column across as well.
        /// </summary>
        public int LeftToRight(int l) { return line.LeftToRight(l); }
        public int RightToLeft(int l) { return line.RightToLeft(l); }

        public TextPos LeftToRight(TextPos pos) { return RightInfo.ToTextPos(LeftInfo.ToGroup(pos)); }
        public TextPos RightToLeft(TextPos pos) { return LeftInfo.ToTextPos(RightInfo.ToGroup(pos)); }
        public TextRange LeftToRight(TextRange range) { return RightInfo.ToTextRange(LeftInfo.ToGroup(range)); }
        public TextRange RightToLeft(TextRange range) { return LeftInfo.ToTextRange(RightInfo.ToGroup(range)); }

        /// <summary>
        /// Each access builds a new wrapper that reads line's side info when created, so Set must
        /// already have assigned line.
        /// </summary>
        public IGetHalfInfo LeftInfo { get { return new GetLeftInfoObject(this); } }
        public IGetHalfInfo RightInfo { get { return new GetRightInfoObject(this); } }

        #region 差分テーブル座標をCommonPosへ変換するboxing object

        public abstract class IGetHalfInfo {
            protected DiffResult.IGetHalfInfo info;
            
            protected TextDiff diff;
            protected TextItem text;

            protected IGetHalfInfo(TextDiff diff, DiffResult.IGetHalfInfo info, TextItem text) {
                this.diff = diff;
                this.info = info;
                this.text = text;
            }

            public int ToGroup(int line) { return info.ToGroup(line); }
            public IntRange ToGroup(IntRange lineRange) { return info.ToGroup(lineRange); }

            /// <summary>
            /// A line before the group's differing part lies in the matching run. Its offset in the
            /// run becomes Line, and if that line has a CharDiff the column is split into a char
            /// group and an offset from that group's start. A later line is measured by GetDistance
            /// from the differing part's first line and is located in DiffRange.
            /// </summary>
            public CommonPos ToGroup(TextPos pos) {
                int group = ToGroup(pos.Line);
                int line = ToDiffLine(group);
                if(pos.Line < line) {
                    int sub_line = pos.Line - ToLine(group), sg;

                    sg = DetailSame_ToGroup(group, sub_line, pos.Column);
                    if(sg==-1) {
                        return CommonPos.MakeBySame(group, sub_line, pos.Column);
                    } else {
                        return CommonPos.MakeBySame(group, sub_line, sg, pos.Column - DetailSame_ToPos(group, sub_line, sg));
                    }
                } else {
                    int diff = text.GetDistance(new TextPos(line, 0), pos), diff_group;
                    diff_group = DetailDiff_ToGroup(group, diff);
                    return CommonPos.MakeByDiff(group, diff_group, diff - DetailDiff_ToPos(group, diff_group));
                }
            }

            public CommonRange ToGroup(TextRange range) {
                return new CommonRange( ToGroup(range.Begin), ToGroup(range.End) );
            }

            public int ToLine(int group) { return info.ToPos(group); }
            public int ToDiffLine(int group) { return ToLine(group) + diff.line[group].sameCount; }

            /// <summary>
            /// Inverse of ToGroup(TextPos) for this side. In a differing part the offset is clamped
            /// to the next char group's start, so a place inside a longer run on the other side
            /// lands at this run's end. Example: char group 1 starts at 10 and group 2 at 11; Pos 3
            /// gives min(11, 13) = 11.
            /// </summary>
            public TextPos ToTextPos(CommonPos pos) {
                if(pos.IsNull)
                    return TextPos.Null;

                if(!pos.IsInDiff) {
                    int line = ToLine(pos.Group) + pos.Line;

                    if(pos.UseSubGroup) {
                        return new TextPos(line, DetailSame_ToPos(pos.Group, pos.Line, pos.SubGroup) + pos.Pos);
                    } else {
                        return new TextPos(line, pos.Pos);
                    }
                } else {
                    int diff = DetailDiff_ToPos(pos.Group, pos.SubGroup) + pos.Pos;
                    if(pos.SubGroup < this.diff.detail[pos.Group].DiffRange.Count) {
                        diff = Math.Min(DetailDiff_ToPos(pos.Group, pos.SubGroup+1), diff);
                    }
                
                    return text.GetNextTextPos( new TextPos(ToDiffLine(pos.Group), 0), diff);
                }
            }
            public TextRange ToTextRange(CommonRange range) {
                return new TextRange( ToTextPos(range.Begin), ToTextPos(range.End) );
            }

            public int DetailDiff_ToDiffPos(int group, int subGroup) {
                return DetailDiff_ToPos(group, subGroup) + diff.detail[group].DiffRange[subGroup].sameCount;
            }

            /// <summary>
            /// These return -1 when the line has no CharDiff, which ToGroup(TextPos) reads as a
            /// column that needs no splitting.
            /// </summary>
            public abstract int DetailSame_ToGroup(int group, int line, int pos);
            public abstract int DetailSame_ToPos(int group, int line, int subGroup);

            public abstract int DetailDiff_ToGroup(int group, int pos);
            public abstract int DetailDiff_ToPos(int group, int subGroup);

            #region 差分テーブルの一致するところ/しないところを移動するのに使う関数

            /// <summary>
            /// range is a line range on this side. The group holding Begin is skipped when Begin is
            /// already inside its differing part, or sits at its start while End reaches the next
            /// group, because that part is then covered. Going past the last group returns -1, as
            /// does a group that IsNonDiffGroup reports.
            /// </summary>
            public int GetNextDiffGroup(IntRange range) {
                int group = ToGroup( range.Begin );
                int top = ToDiffLine(group);

                if( range.Begin > top || 
                    (range.Begin == top && range.End >= ToLine(group+1))
                ) {
                    group++;
                    if(group == diff.line.Count) {
                        return -1;
                    }
                }

                if(!diff.line.IsNonDiffGroup(group))
                    return group;

                return -1;
            }
            /// <summary>
            /// When range.End is exactly at its group's start and range.Begin is at or before the
            /// previous group's differing part, that part is already covered, so the method steps
            /// back once more. The result can reach -1.
            /// </summary>
            public int GetPrevDiffGroup(IntRange range) {
                int group = ToGroup( range.End );

                if(group == 0) {
                    return -1;
                }

                group--;
                if(range.End == ToLine(group+1)) {
                    if(range.Begin <= ToLine(group) + diff.line[group].sameCount) {
                        group--;
                    }
                }

                return group;
            }

            /// <summary>
            /// Walks forward over char groups from the one holding range.Begin, or from 0 when
            /// Begin is in a matching run, and moves on when a DiffRange runs out. It returns the
            /// first differing range that compares greater than range; going past the last line
            /// group gives TextRange.Null.
            /// </summary>
            public TextRange GetNextDiffChars(TextRange range) {
                CommonPos range_begin = ToGroup( range.Begin );
                int group = range_begin.Group, sub;

                if(range_begin.IsInDiff)
                    sub = range_begin.SubGroup;
                else
                    sub = 0;

                while(true) {
                    if(sub == diff.detail[group].DiffRange.Count) {
                        group++;
                        if(group == diff.detail.Length) {
                            return TextRange.Null;
                        }

                        sub = 0;
                    }

                    if( !diff.line.IsNonDiffGroup(group) && !diff.detail[group].DiffRange.IsNonDiffGroup(sub) ) {
                        TextRange result = ToTextRange(ToDiffRange(group, sub));
                        if(result.IsNull)
                            return result;

                        if(result > range)
                            return result;
                    }

                    sub++;
                }
            }
            /// <summary>
            /// Backward counterpart: starts one char group before range.Begin's, or at the previous
            /// line group's last char group, and accepts a range when its EndBegin_CompareTo
            /// against range is negative.
            /// </summary>
            public TextRange GetPrevDiffChars(TextRange range) {
                CommonPos range_begin = ToGroup( range.Begin );
                int group = range_begin.Group, sub;

                if(range_begin.IsInDiff)
                    sub = range_begin.SubGroup - 1;
                else
                    sub = -1;

                while(true) {
                    if(sub == -1) {
                        group--;
                        if(group == -1) {
                            return TextRange.Null;
                        }

                        sub = diff.detail[group].DiffRange.Count - 1;
                    }


                    if( !diff.line.IsNonDiffGroup(group) && !diff.detail[group].DiffRange.IsNonDiffGroup(sub) ) {
                        TextRange result = ToTextRange(ToDiffRange(group, sub));
                        if(result.IsNull)
                            return result;

                        if(result.EndBegin_CompareTo(range) < 0)
                            return result;
                    }

                    sub--;
                }
            }
            /// <summary>
            /// Inside a differing part past its first char group, this returns the preceding char
            /// group's differing characters. When range.End sits at its char group's start and
            /// range.Begin already reaches them, it returns the one before instead. Otherwise it
            /// takes the previous line group's last char group and steps back once more in two
            /// cases: when IsNonDiffGroup reports it, or when range.End is on a run's first line
            /// and that char group has no differing characters on this side.
            /// </summary>
            public CommonRange GetPrevDiffChars_Impl(TextRange range) {
                CommonPos range_end = ToGroup( range.End );
                bool is_first_group = false;

                if( range_end.IsInDiff && range_end.SubGroup != 0 ) {
                    int before_top = diff.detail[ range_end.Group ].DiffRange[ range_end.SubGroup-1 ].sameCount;

                    CommonPos before = CommonPos.MakeByDiff(range_end.Group, range_end.SubGroup - 1, before_top);

                    if(range_end.Pos != 0 || before < ToGroup(range.Begin)) {
                        return new CommonRange( before, CommonPos.MakeByDiff(range_end.Group, range_end.SubGroup, 0) );
                    } else {
                        if(before.SubGroup != 0) {
                            return ToDiffRange(before.Group, before.SubGroup - 1);
                        }
                    }
                } else if(range_end.Line==0) {
                    is_first_group = true;
                }

                range_end.Group--;
                if(range_end.Group == -1) {
                    return CommonRange.Null;
                }

                range_end.SubGroup = diff.detail[ range_end.Group ].DiffRange.Count - 1;
                if(diff.detail[ range_end.Group ].DiffRange.IsNonDiffGroup(range_end.SubGroup)) {
                    range_end.SubGroup--;
                } else {
                    if(is_first_group) {
                        if( DetailDiff_ToDiffPos(range_end.Group, range_end.SubGroup+1) -
                            DetailDiff_ToDiffPos(range_end.Group, range_end.SubGroup) == 0
                        ) {
                            range_end.SubGroup--;
                        }
                    }
                }

                if(range_end.SubGroup == -1)
                    return CommonRange.Null;

                return ToDiffRange(range_end.Group, range_end.SubGroup);
            }

            /// <summary>
            /// From the end of char group subGroup's matching run to the start of char group
            /// subGroup+1, which is the sentinel for the last char group.
            /// </summary>
            public CommonRange ToDiffRange(int group, int subGroup) {
                return new CommonRange(CommonPos.MakeByDiff(group, subGroup, diff.detail[group].DiffRange[subGroup].sameCount),
                                        CommonPos.MakeByDiff(group, subGroup+1, 0));
            }

            #endregion
        }

        private class GetLeftInfoObject : IGetHalfInfo {
            /// <summary>
            /// Binds the table's left column and the left text, and the overrides read each
            /// CharDiff's LeftInfo; GetRightInfoObject mirrors this for the right side.
            /// </summary>
            public GetLeftInfoObject(TextDiff diff) : base(diff, diff.line.LeftInfo, diff.left) {}

            public override int DetailSame_ToGroup(int group, int line, int pos) {
                if(diff.detail[group].SameRange==null || diff.detail[group].SameRange[line]==null) {
                    return -1;
                } else {
                    return diff.detail[group].SameRange[line].LeftInfo.ToGroup(pos);
                }
            }

            public override int DetailSame_ToPos(int group, int line, int subGroup) {
                return diff.detail[group].SameRange[line].LeftInfo.ToPos(subGroup);
            }

            public override int DetailDiff_ToGroup(int group, int pos) {
                return diff.detail[group].DiffRange.LeftInfo.ToGroup(pos);
            }

            public override int DetailDiff_ToPos(int group, int subGroup) {
                return diff.detail[group].DiffRange.LeftInfo.ToPos(subGroup);
            }
        }

        private class GetRightInfoObject : IGetHalfInfo {
            public GetRightInfoObject(TextDiff diff) : base(diff, diff.line.RightInfo, diff.right) {}

            public override int DetailSame_ToGroup(int group, int line, int pos) {
                if(diff.detail[group].SameRange==null || diff.detail[group].SameRange[line]==null) {
                    return -1;
                } else {
                    return diff.detail[group].SameRange[line].RightInfo.ToGroup(pos);
                }
            }

            public override int DetailSame_ToPos(int group, int line, int subGroup) {
                return diff.detail[group].SameRange[line].RightInfo.ToPos(subGroup);
            }

            public override int DetailDiff_ToGroup(int group, int pos) {
                return diff.detail[group].DiffRange.RightInfo.ToGroup(pos);
            }

            public override int DetailDiff_ToPos(int group, int subGroup) {
                return diff.detail[group].DiffRange.RightInfo.ToPos(subGroup);
            }
        }
        #endregion

        #region 差分テーブル→ピクセルへ座標変換して描画
        public delegate int Line_To_PixelY(int line);

        /// <summary>
        /// Range holds line-group indices into line with End exclusive; End may be at most
        /// line.Count, since group End's start is read.
        /// </summary>
        public class DrawArgs {
            public System.Drawing.Graphics Graphics;
            public IntRange Range;
            public System.Drawing.Brush Brush_Out, Brush_Diff, Brush_Same;
            public Line_To_PixelY LeftLine_To_PixelY, RightLine_To_PixelY;
            public System.Drawing.Rectangle Rect;
        }

        /// <summary>
        /// Draws quadrilaterals with corners 0 and 1 on Rect's left edge and 2 and 3 on its right.
        /// If either side's first group starts below Rect.Top, the gap is filled with Brush_Out.
        /// Each group then fills its matching run with Brush_Same, ending one pixel above the run's
        /// end, and its differing part with Brush_Diff. Each quad's bottom edge becomes the next
        /// quad's top, and whatever remains above Rect.Bottom gets Brush_Out.
        /// </summary>
        public void Draw(DrawArgs args) {
            System.Drawing.Point[] p = new System.Drawing.Point[4];
            p[0].X = p[1].X = args.Rect.Left;
            p[2].X = p[3].X = args.Rect.Right;

            p[1].Y = args.LeftLine_To_PixelY(line[args.Range.Begin].leftPos);
            p[2].Y = args.RightLine_To_PixelY(line[args.Range.Begin].rightPos);

            if( p[1].Y > args.Rect.Top || p[2].Y > args.Rect.Top ) {
                p[0].Y = Math.Min(p[1].Y, args.Rect.Top);
                p[3].Y = Math.Min(p[2].Y, args.Rect.Top);
                
                args.Graphics.FillPolygon(args.Brush_Out, p);
            }


            for(int n=args.Range.Begin; n < args.Range.End; n++) {
                p[0].Y = p[1].Y;
                p[3].Y = p[2].Y;
                p[1].Y = args.LeftLine_To_PixelY(line[n].leftPos  + line[n].sameCount) - 1;
                p[2].Y = args.RightLine_To_PixelY(line[n].rightPos + line[n].sameCount) - 1;
                
                args.Graphics.FillPolygon(args.Brush_Same, p);

                p[0].Y = p[1].Y;
                p[3].Y = p[2].Y;
                p[1].Y = args.LeftLine_To_PixelY(line[n+1].leftPos);
                p[2].Y = args.RightLine_To_PixelY(line[n+1].rightPos);
                
                args.Graphics.FillPolygon(args.Brush_Diff, p);
            }

            int bottom = args.Rect.Bottom;
            if( p[1].Y < bottom || p[2].Y < bottom ) {
                p[0].Y = Math.Max(p[1].Y, bottom);
                p[3].Y = Math.Max(p[2].Y, bottom);
            
                args.Graphics.FillPolygon(args.Brush_Out, p);
            }
        }
        #endregion

        #region ネストしている要素の構造体
        /// <summary>情報アクセス用の、差分情報が存在するインスタンスへの参照</summary>
        public struct DiffDetail {
            ///<summary>差分情報を作る前の、差分情報が存在しない部分の情報</summary>
            public CharDiff[] SameRange;
            /// <summary>差分情報が存在する部分の差分情報</summary>
            public CharDiff DiffRange;
        }
        #endregion

        #region テスト用
        /// <summary>
        /// Calls to these methods are compiled only in builds that define DEBUG.
        /// </summary>
        [Conditional("DEBUG")]
        public void Assert_IsLeft(TextItem text) {
        }
        [Conditional("DEBUG")]
        public void Assert_IsRight(TextItem text) {
        }
        #endregion
    }
}
