/*
 * Keeps copies of a ViewManager's text items and diffs in two arrays, updated from the manager's
 * capacity, enable, move and disable events. Diff slot i lies between text slots i and i+1, so the
 * diff array is one shorter. Callers read slots by index or compute a vertical alignment of all
 * texts. Disable notices are passed on through this class's own events after the slot is cleared,
 * and Dispose unsubscribes before disposing the wrapped manager.
 */
using System;
using SeldaDor.Diff;
using SeldaDor.Text;

namespace SeldaDor
{
	/// <summary>
	/// ViewManager の拡張部分
	/// </summary>
	public class ViewManagerEx
	{
		private ViewManager manager;
		private SeldaDor.Text.TextItem[] textList = new TextItem[0];
		private SeldaDor.Diff.TextDiff[] diffList = new TextDiff[0];

		public ViewManagerEx(ViewManager manager)
		{
			this.manager = manager;
			manager.ViewCountMaxChanged += manager_ViewCountMaxChanged;
			manager.TextViewEnabled += manager_TextViewEnabled;
			manager.TextViewMoved += manager_TextViewMoved;
			manager.TextViewDisabled += manager_TextViewDisabled;
			manager.DiffViewEnabled += manager_DiffViewEnabled;
			manager.DiffViewMoved += manager_DiffViewMoved;
			manager.DiffViewDisabled += manager_DiffViewDisabled;
			// The capacity event only reports later changes, so the arrays are sized to the
			// current capacity here.
			manager_ViewCountMaxChanged(manager.ViewCountMax);
		}

		public void Dispose()
		{
			manager.ViewCountMaxChanged -= manager_ViewCountMaxChanged;
			manager.TextViewEnabled -= manager_TextViewEnabled;
			manager.TextViewMoved -= manager_TextViewMoved;
			manager.TextViewDisabled -= manager_TextViewDisabled;
			manager.DiffViewEnabled -= manager_DiffViewEnabled;
			manager.DiffViewMoved -= manager_DiffViewMoved;
			manager.DiffViewDisabled -= manager_DiffViewDisabled;
			// The wrapped manager is disposed too, so the ViewManager property is unusable
			// afterwards.
			manager.Dispose();
		}

		public ViewManager ViewManager
		{
			get
			{
				return manager;
			}
		}

		public int ViewCount
		{
			get
			{
				return manager.ViewCount;
			}
		}

		public TextItem GetTextItem(int index)
		{
			return textList[index];
		}

		public TextDiff GetDiffItem(int index)
		{
			return diffList[index];
		}

		public TextDiff GetDiffItemEx(int index)
		{
			// Index -1 and the last view have no diff beyond them, so null is returned instead of
			// reading a diff slot.
			if (index == -1 || index == manager.ViewCount - 1) {
				return null;
			}
			return diffList[index];
		}

		/// <summary>
		/// 差分で揃えて並べた時の各テキストの先頭の行位置を求め，全体の行数を返す．
		/// 隣り合うテキストは一致する行が最も長く続く部分で揃える．
		/// テキストか差分の準備ができていない場合は -1 を返す．
		/// </summary>
		public int GetBasePositionList(int[] basePositionList)
		{
			int count = manager.ViewCount;
			// Every text, and every diff between neighbouring texts, must be ready; with zero
			// views this loop is skipped and 0 is returned.
			for (int i = 0; i < count; i++) {
				if (textList[i] == null || !textList[i].IsReady) return -1;
				if (i < count - 1 && (diffList[i] == null || !diffList[i].IsReady)) return -1;
			}
			if (count == 0) return 0;

			int top = 0;
			// The caller's array must hold at least ViewCount entries, and the first text anchors
			// the chain at 0.
			basePositionList[0] = 0;
			for (int i = 0; i < count - 1; i++) {
				DiffResult line = diffList[i].line;
				int same = 0, shift = 0;
				// Only a strictly longer run replaces the current one, so ties keep the first run
				// found; a diff with no runs leaves the shift at 0.
				for (int n = 0; n < line.Count; n++) {
					if (line[n].sameCount > same) {
						same = line[n].sameCount;
						shift = line[n].leftPos - line[n].rightPos;
					}
				}
				// Offsets accumulate: base[0]=0 and shift 3 give base[1]=3, then shift -5 gives
				// base[2]=-2, making top -2.
				basePositionList[i + 1] = basePositionList[i] + shift;
				top = Math.Min(top, basePositionList[i + 1]);
			}

			int height = 0;
			for (int i = 0; i < count; i++) {
				// Subtracting top lifts the lowest start to 0; the example becomes 2, 5, 0, and
				// height is the largest start plus that text's line count.
				basePositionList[i] -= top;
				height = Math.Max(height, basePositionList[i] + textList[i].LineCount);
			}
			return height;
		}

		/// <summary>
		/// Add and remove lock this instance while changing the handler list.
		/// </summary>
		public event ViewManager.NotifyTextView_EventHandler TextViewDisabled
		{
			add
			{
				lock (this) {
					disabledTextView += value;
				}
			}

			remove
			{
				lock (this) {
					disabledTextView -= value;
				}
			}
		}
		private ViewManager.NotifyTextView_EventHandler disabledTextView;

		public event ViewManager.NotifyDiffView_EventHandler DiffViewDisabled
		{
			add
			{
				lock (this) {
					disabledDiffView += value;
				}
			}

			remove
			{
				lock (this) {
					disabledDiffView -= value;
				}
			}
		}
		private ViewManager.NotifyDiffView_EventHandler disabledDiffView;


		// ViewManager からの通知を受けて自分のリストを更新する

		private void manager_ViewCountMaxChanged(int count)
		{
			// The arrays only grow; a smaller or equal capacity keeps every slot and its contents.
			if (count <= textList.Length) return;
			SeldaDor.Text.TextItem[] oldTextList = textList;
			textList = new TextItem[count];
			Array.Copy(oldTextList, textList, oldTextList.Length);

			SeldaDor.Diff.TextDiff[] oldDiffList = diffList;
			// count exceeds the old text length here, so count-1 is at least the old diff length
			// and the copy fits.
			diffList = new TextDiff[count - 1];
			Array.Copy(oldDiffList, diffList, oldDiffList.Length);
		}

		private void manager_TextViewEnabled(int index, SeldaDor.Text.TextItem item)
		{
			textList[index] = item;
		}

		private void manager_TextViewMoved(int src, int dest)
		{
			// A move hands over the reference and empties the source slot, which stays null until
			// enabled again.
			textList[dest] = textList[src];
			textList[src] = null;
		}

		private void manager_TextViewDisabled(int index)
		{
			// The item is read before clearing, so handlers get the removed item while the slot
			// already reads null.
			SeldaDor.Text.TextItem item = textList[index];
			textList[index] = null;
			if (disabledTextView != null) {
				disabledTextView(index, item);
			}
		}

		private void manager_DiffViewEnabled(int index, TextDiff item)
		{
			diffList[index] = item;
		}

		private void manager_DiffViewMoved(int src, int dest)
		{
			diffList[dest] = diffList[src];
			diffList[src] = null;
		}

		private void manager_DiffViewDisabled(int index)
		{
			TextDiff item = diffList[index];
			diffList[index] = null;
			if (disabledDiffView != null) {
				disabledDiffView(index, item);
			}
		}
	}
}
