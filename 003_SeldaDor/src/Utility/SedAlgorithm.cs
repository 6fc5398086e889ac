/*
 * Finds a shortest edit script between the two sides of an IEditGraph by Myers' O(ND) method and
 * returns it as SedResultItem runs. A forward pass records, for each edit count d, the furthest x
 * on each diagonal. A backward pass walks those records from the end point to build a step
 * sequence, which is then folded into runs.
 */
using System.Collections;

namespace SeldaDor.Utility
{
	/// <summary>
	/// 編集グラフ上の最短編集スクリプトを求めるアルゴリズム(O(ND)法)
	/// </summary>
	public class SedAlgorithm : ISedAlgorithm
	{
		public SedAlgorithm()
		{
		}

		/// <summary>
		/// 一致の並びと、その後に続く左だけ・右だけの要素数の列を返す。先頭要素の same は 0 のことがある
		/// </summary>
		public SedResultItem[] Calculate(IEditGraph editGraph)
		{
			int leftCount = editGraph.LeftCount, rightCount = editGraph.RightCount;
			int max = leftCount + rightCount;
			int offset = max + 1;
			// offset is max + 1, so diagonals from -max - 1 to max + 1 index into v.
			int[] v = new int[2 * max + 3];
			ArrayList trace = new ArrayList();

			// 前向きに各手数で到達できる最も遠い位置を求め、手数ごとに記録する
			for (int d = 0; d <= max; ++d) {
				int[] snapshot = new int[2 * d + 1];
				trace.Add(snapshot);
				bool found = false;
				for (int k = -d; k <= d; k += 2) {
					int x;
					if (k == -d || (k != d && v[offset + k - 1] < v[offset + k + 1])) {
						x = v[offset + k + 1];
					} else {
						x = v[offset + k - 1] + 1;
					}
					int y = x - k;
					while (x < leftCount && y < rightCount && editGraph.IsEnable(x, y)) {
						++x;
						++y;
					}
					v[offset + k] = x;
					snapshot[k + d] = x;
					if (x >= leftCount && y >= rightCount) {
						found = true;
						break;
					}
				}
				if (found) {
					break;
				}
			}

			// 終点から逆にたどり、一致数(>=0)・左だけ(-1)・右だけ(-2)の並びを後ろから作る
			ArrayList steps = new ArrayList();
			int px = leftCount, py = rightCount;
			for (int d = trace.Count - 1; d > 0; --d) {
				int[] prev = (int[])trace[d - 1];
				int k = px - py;
				bool down = (k == -d || (k != d && prev[k - 1 + d - 1] < prev[k + 1 + d - 1]));
				int prevK = down ? k + 1 : k - 1;
				int prevX = prev[prevK + d - 1];
				int startX = down ? prevX : prevX + 1;
				steps.Add(px - startX);
				steps.Add(down ? -2 : -1);
				px = prevX;
				py = prevX - prevK;
			}
			steps.Add(px);

			ArrayList list = new ArrayList();
			SedResultItem item = new SedResultItem();
			for (int i = steps.Count - 1; i >= 0; --i) {
				int step = (int)steps[i];
				if (step == -1) {
					++item.left;
				} else if (step == -2) {
					++item.right;
				} else if (step > 0) {
					// A new run starts only when the current run already has edits; matches of
					// length zero are skipped.
					if (item.left != 0 || item.right != 0) {
						list.Add(item);
						item = new SedResultItem();
					}
					item.same += step;
				}
			}
			// The last run is always added, so two empty sides give one run [0,0,0].
			list.Add(item);
			return (SedResultItem[])list.ToArray(typeof(SedResultItem));
		}
	}
}
