
/*
 * Stores a selection as an ordered range plus a flag saying which end holds the caret, so the
 * caret can sit on either side of the anchor. The two-position constructor sorts caret and anchor
 * into Begin and End and sets the flag. CaretPos reads the flag to return the caret end, and
 * equality compares both the flag and the range.
 */
namespace SeldaDor.Text
{
	/// <summary>
	/// テキストのキャレット位置を管理する構造体
	/// </summary>
	public partial struct CaretState
	{
		/// <summary>
		/// 範囲
		/// </summary>
		public TextRangeEx Range;
		/// <summary>
		/// キャレットの位置が開始or終了側にあるか
		/// </summary>
		public bool CaretIsBegin;

		public CaretState(bool caretIsBegin, TextRangeEx range)
		{
			Range = range;
			CaretIsBegin = caretIsBegin;
		}

		public CaretState(TextPosEx caretPos, TextPosEx selectPos)
			: this()
		{
			// When caretPos equals selectPos, the else branch runs and CaretIsBegin is false; the
			// range is empty in either case.
			if (caretPos < selectPos)
			{
				Range.Begin = caretPos;
				Range.End = selectPos;
				CaretIsBegin = true;
			}
			else
			{
				Range.Begin = selectPos;
				Range.End = caretPos;
				CaretIsBegin = false;
			}
		}

		/// <summary>
		/// キャレットの位置
		/// </summary>
		public TextPosEx CaretPos
		{
			get
			{
				if (CaretIsBegin)
				{
					return Range.Begin;
				}
				else
				{
					return Range.End;
				}
			}
		}

		/// <summary>
		/// 行の範囲
		/// </summary>
		public IntRange LineRange
		{
			get
			{
				return Range.LineRange;
			}
		}

		/// <summary>
		/// Nullか
		/// </summary>
		public bool IsNull
		{
			get
			{
				return this == Null;
			}
		}

		/// <summary>
		/// 空
		/// </summary>
		public static CaretState Empty
		{
			get
			{
				return new CaretState(true, TextRangeEx.Empty);
			}
		}

		/// <summary>
		/// Null
		/// </summary>
		public static CaretState Null
		{
			get
			{
				return new CaretState(TextPosEx.Null);
			}
		}

		public static bool operator ==(CaretState l, CaretState r)
		{
			return l.CaretIsBegin == r.CaretIsBegin && l.Range == r.Range;
		}

		public static bool operator !=(CaretState l, CaretState r)
		{
			return !(l == r);
		}

		public override bool Equals(object obj)
		{
			return obj is CaretState && this == (CaretState) obj;
		}

		public override int GetHashCode()
		{
			// Equal states have equal parts and so give the same sum.
			return CaretIsBegin.GetHashCode() + Range.GetHashCode();
		}
	}
}
