/*
 * Checks that SedAlgorithmEx gives runs of matching, left-only and right-only elements for
 * comma-separated inputs, and that DiffResult maps line numbers both ways.
 */
using NUnit.Framework;
using SeldaDor.Diff;
using SeldaDor.Utility;

namespace Belrovik.Tests
{
	public class DiffCoreTests
	{
		static string Runs(SedResultItem[] items)
		{
			string s = "";
			foreach (SedResultItem item in items) {
				// Runs print as [same,left,right], so "[1,0,1][2,0,0]" means one match and one
				// right-only element, then two matches.
				s += string.Format("[{0},{1},{2}]", item.same, item.left, item.right);
			}
			return s;
		}

		static SedResultItem[] Calc(string left, string right)
		{
			// An empty string becomes an empty array, because splitting it would give one empty
			// element.
			return new SedAlgorithmEx().CalculateOrdinalString(
				left.Length == 0 ? new string[0] : left.Split(','), right.Length == 0 ? new string[0] : right.Split(','));
		}

		[Test]
		public void SedAlgorithmExGivesSameLeftRightRuns()
		{
			Assert.AreEqual("[3,0,0]", Runs(Calc("a,b,c", "a,b,c")));
			Assert.AreEqual("[1,0,1][2,0,0]", Runs(Calc("a,b,c", "a,x,b,c")));
			Assert.AreEqual("[1,1,0][1,0,0]", Runs(Calc("a,b,c", "a,c")));
			Assert.AreEqual("[1,1,1][1,0,0]", Runs(Calc("a,b,c", "a,x,c")));
			Assert.AreEqual("[0,1,0][2,0,1]", Runs(Calc("x,a,b", "a,b,y")));
			Assert.AreEqual("[0,0,2]", Runs(Calc("", "a,b")));
			Assert.AreEqual("[0,0,0]", Runs(Calc("", "")));
		}

		[Test]
		public void DiffResultMapsLinesBothWays()
		{
			// left a,b,c,d   right a,x,y,c,d : b changed into x,y
			DiffResult diff = new DiffResult(Calc("a,b,c,d", "a,x,y,c,d"));
			Assert.AreEqual(0, diff.LeftToRight(0));
			Assert.AreEqual(3, diff.LeftToRight(2));
			Assert.AreEqual(4, diff.LeftToRight(3));
			Assert.AreEqual(2, diff.RightToLeft(3));
			Assert.AreEqual(0, diff.RightToLeft(0));
		}
	}
}
