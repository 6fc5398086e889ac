/*
 * A plain pair of integers mapping a source value to a destination.
 */
namespace SeldaDor
{
#pragma warning disable 1591
	public struct IntMapping
	{
		public int Src;
		public int Dest;
	}
#pragma warning restore 1591
}
