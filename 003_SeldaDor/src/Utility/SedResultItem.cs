namespace SeldaDor.Utility
{
	/// <summary>
	/// SESの一要素: 一致する same 個の後に、左だけの left 個と右だけの right 個が続く
	/// </summary>
	public struct SedResultItem
	{
		public int left;
		public int right;
		public int same;
	}
}
