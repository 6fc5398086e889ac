/*
 * Bit flags that combine; AddBoth means AddLeft and AddRight together.
 */
using System;

namespace SeldaDor.Diff
{
	/// <summary>
	/// 差分を含む行の差分の種類。
	/// </summary>
	[FlagsAttribute]
	public enum DiffType
	{
		None = 0,
		AddLeft = 0x01,
		AddRight = 0x02,
		AddBoth = AddLeft | AddRight,
	}
}
