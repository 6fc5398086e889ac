using System;
using System.Collections;
using SeldaDor.Diff;
using SeldaDor.Text;

namespace SeldaDor
{
	public partial class DataManager
	{
		// text[]をindexの位置に挿入します。diff[i]はtext[i]とtext[i+1]の差分です。
		public void Insert(int index, TextItem[] text, TextDiff[] diff)
		{
			if (text.Length == 0) return;

			lock (this)
			{
				int oldCount = this.Count;
				ArrayList block = new ArrayList();
				for (int i = 0; i < text.Length; ++i)
				{
					if (i != 0) block.Add(diff[i - 1]);
					block.Add(text[i]);
				}

				// A new empty diff joins the block to its neighbour; the diff that joined the
				// old neighbours now stands before the block and is renewed.
				if (oldCount == 0)
				{
					this.itemList.AddRange(block);
				}
				else if (index < oldCount)
				{
					block.Add(new TextDiff());
					this.itemList.InsertRange(index * 2, block);
					if (index != 0) this.ReleaseDiff(index - 1);
				}
				else
				{
					block.Insert(0, new TextDiff());
					this.itemList.AddRange(block);
				}

				if (index < this.viewBegin) this.viewBegin += text.Length;
				if (index < this.viewEnd) this.viewEnd += text.Length;
				this.AfterModify();
			}

			if (AfterInsert != null)
				AfterInsert(index, text.Length);
		}

		// index, lengthで指定された要素を削除します。
		public void Remove(int index, int length)
		{
			if (length == 0) return;

			if (BeforeRemove != null)
				BeforeRemove(index, length);

			lock (this)
			{
				// Each text goes with the diff after it; at the end of the list, with the diff
				// before it.
				if (index + length < this.Count)
				{
					this.itemList.RemoveRange(index * 2, length * 2);
					if (index != 0) this.ReleaseDiff(index - 1);
				}
				else if (index != 0)
				{
					this.itemList.RemoveRange(index * 2 - 1, length * 2);
				}
				else
				{
					this.itemList.Clear();
				}

				this.viewBegin = RemovedIndex(this.viewBegin, index, length);
				this.viewEnd = RemovedIndex(this.viewEnd, index, length);
				if (this.errorItem != -1)
				{
					this.errorItem = (index <= this.errorItem && this.errorItem < index + length)
						? -1 : RemovedIndex(this.errorItem, index, length);
				}
				this.AfterModify();
			}

			if (AfterRemove != null)
				AfterRemove(index, length);
		}

		// 削除後の位置。削除された範囲の中はindexに寄せます。
		private static int RemovedIndex(int pos, int index, int length)
		{
			if (pos < index) return pos;
			if (pos < index + length) return index;
			return pos - length;
		}

		// 挿入・削除の後、内部スレッドに知らせます。処理中の位置は古いので捨てます。
		private void AfterModify()
		{
			this.itemWorkIndex = -1;
			this.ResetReadyState(true);
		}
	}
}
