namespace SeldaDor.Text
{
	public partial struct CaretState
	{
		/// <summary>
		/// 選択なしでposにあるキャレット（caretPos == selectPos と同じ）
		/// </summary>
		public CaretState(TextPosEx pos)
			: this(pos, pos)
		{
		}
	}
}
