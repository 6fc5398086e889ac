/*
 * Keeps text items and the diffs between neighbouring items in a single alternating list, and runs
 * a background thread that prepares them around the visible range. Each cycle, ReadyOne chooses
 * one job under the lock: first the items and diffs inside the view in order, then items moving
 * outward before and after the view up to readyRange. It runs the job outside the lock, and
 * CheckReadyData then discards the result if the view has moved away meanwhile. SetViewRange and
 * SetReadyRange release data that leaves the cache window and wake the thread. A failed item load
 * parks the thread until FixError removes that item, and the thread only runs after Start.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Threading;
using SeldaDor.Diff;
using SeldaDor.Text;

namespace SeldaDor
{
	public partial class DataManager : IDisposable
	{
		#region 公開メソッド

		public DataManager()
		{
			itemList = new ArrayList();
			// The five slots back viewBegin, viewEnd, the two work indexes and errorItem. This
			// lets ClearValues reset all of them to -1 in one loop.
			indexList = new int[5];

			this.readyRange = 2;
			this.cacheRange = 5;

			this.isDispose = false;
			this.errorItem = -1;
			this.errorMessageQueue = new Queue();

			ClearValues();

			// Worker wake-up signal; it is auto-reset, so one Set releases one WaitOne.
			this.internalEvent = new AutoResetEvent(false);
			this.internalThread = new Thread(InternalThreadHandler);
			this.internalThread.Priority = ThreadPriority.BelowNormal;
		}

		public void Dispose()
		{
			this.isDispose = true;
			this.internalEvent.Set();
		}



		// 要素数です。
		public int Count
		{
			// n items carry n-1 diffs, so the list holds 2n-1 entries. For example, 5 entries give
			// (5+1)/2 = 3 items, and an empty list gives 0.
			get { return (this.itemList.Count + 1) / 2; }
		}


		// 比較前の準備をします。スレッドを開始します。
		public void Start()
		{
			this.internalThread.Start();
		}


		public delegate void ModifyItem_EventHandler(int index, int length);
		public event ModifyItem_EventHandler AfterInsert;
		public event ModifyItem_EventHandler BeforeRemove;
		public event ModifyItem_EventHandler AfterRemove;

		public event ModifyItem_EventHandler BeforeReload;
		public event ModifyItem_EventHandler AfterReload;

		public event NoParamMethod ErrorOccured;


		// text[]をindexの位置に挿入します。
		public void Insert(int index, TextItem[] text)
		{
			if (text.Length == 0) return;

			// Fresh, not-ready diffs are created only for the gaps between the new items.
			TextDiff[] diffList = new TextDiff[text.Length - 1];
			for (int i = 0; i < diffList.Length; ++i)
			{
				diffList[i] = new TextDiff();
			}

			Insert(index, text, diffList);
		}

		// text[]を最後に追加します。
		public void Append(TextItem[] text)
		{
			Insert(this.Count, text);
		}

		// すべての要素をクリアします。
		public void Clear()
		{
			int removeCount = this.Count;
			if (removeCount == 0) return;

			if (BeforeRemove != null)
				BeforeRemove(0, removeCount);


			// The lock keeps the loader thread from choosing work while the list is being emptied.
			// ClearValues resets the view to 0..0 without waking the thread.
			lock (this)
			{
				this.itemList.Clear();
				this.ClearValues();
			}


			if (AfterRemove != null)
				AfterRemove(0, removeCount);


			// A full collection is forced right after the list is emptied.
			System.GC.Collect();
		}

		// index, lengthで指定された要素を再読込します。
		public void Reload(int index, int length)
		{
			if (this.BeforeReload != null)
				this.BeforeReload(index, length);


			// The same item objects are reused: they are released so that they load again, and
			// reinserting them creates fresh diffs so their comparisons are recomputed.
			TextItem[] text = new TextItem[length];
			for (int i = 0; i < length; ++i)
			{
				text[i] = GetTextItem(index + i);
			}


			int prevBegin = this.viewBegin;
			int prevEnd = this.viewEnd;

			this.Remove(index, length);

			foreach (TextItem t in text)
				t.Release();

			this.Insert(index, text);

			// The view range captured before Remove is restored.
			this.SetViewRange(prevBegin, prevEnd - prevBegin);



			if (this.AfterReload != null)
				this.AfterReload(index, length);
		}

		// エンコード変更などにより、
		// ステータスが「古い」となっているものを再読み込みします。
		public void UpdateAll()
		{
			// Count is read again on every pass. Reload(index, 1) leaves the count unchanged, so
			// the loop still covers every item once.
			for (int index = 0; index < this.Count; ++index)
			{
				TextItem item = this.GetTextItem(index);
				if (item.IsReady && item.IsObsolete)
					this.Reload(index, 1);
			}
		}


		// n番目のTextDiffを取得します。
		public TextDiff GetDiffItem(int n) { return (TextDiff)itemList[n * 2 + 1]; }

		public TextDiff GetDiffItemEx(int n)
		{
			// -1 and Count-1 stand for the outer edges before the first item and after the last,
			// where no diff exists. For example, with Count 3 the diffs are 0 and 1, and n = 2
			// yields null.
			if (n == -1 || n == this.Count - 1)
				return null;
			else
				return this.GetDiffItem(n);
		}

		// n番目のTextItemを取得します。
		public TextItem GetTextItem(int n) { return (TextItem)itemList[n * 2]; }



		// 最後に描画された範囲を登録します。
		// この範囲を中心に読み込みを行います。
		public void SetViewRange(int index, int length)
		{
			this.SetViewRange(index, length, true);
		}

		private void SetViewRange(int index, int length, bool release)
		{
			int begin = index;
			int end = index + length;
			// An unchanged range returns early, so no data is released and the worker is not
			// woken.
			if (begin == this.viewBegin && end == this.viewEnd)
				return;

			lock (this)
			{
				// The cache window is [view-cacheRange, view+cacheRange). For example, with
				// cacheRange 5, moving the view from 10..20 to 12..22 moves the window from 5..25
				// to 7..27 and releases items 5 and 6. The trailing part 27..25 is empty and
				// skipped.
				if (release)
					this.ReleaseData(
						viewBegin - cacheRange,
						viewEnd + cacheRange,
						begin - cacheRange,
						end + cacheRange);

				this.viewBegin = begin;
				this.viewEnd = end;

				this.ResetReadyState(true);
			}
		}


		// 事前に読み込みを行う範囲を設定します。
		public void SetReadyRange(int readyRange, int cacheRange)
		{
			// The cache window is raised to at least the ready range, so data loaded in advance is
			// not released at once.
			if (cacheRange < readyRange)
				cacheRange = readyRange;

			if (readyRange == this.readyRange && cacheRange == this.cacheRange)
				return;

			lock (this)
			{
				// This must run before the fields are assigned, because it compares the window
				// under the old this.cacheRange with the window under the new argument.
				this.ReleaseData(
					viewBegin - this.cacheRange,
					viewEnd + this.cacheRange,
					viewBegin - cacheRange,
					viewEnd + cacheRange);

				this.readyRange = readyRange;
				this.cacheRange = cacheRange;

				this.ResetReadyState(true);
			}
		}


		// 指定された範囲を一時的に読み込みます。
		public bool TemporaryReady(int index, int length)
		{
			int prevBegin = this.viewBegin;
			int prevEnd = this.viewEnd;

			// The loader sets this event after every job and on errors, so the loop below
			// re-checks after each step. Because the event is auto-reset, a Set that comes before
			// WaitOne is not lost.
			this.workProcessEvent = new AutoResetEvent(false);

			// Making the requested range the view gives it first priority with the worker. The
			// release flag is false, so the normal cache is not discarded for this temporary view.
			this.SetViewRange(index, length, false);

			while (true)
			{
				bool isReady = true;
				for (int i = 0; i < length; ++i)
				{
					if (!GetTextItem(index + i).IsReady)
					{
						isReady = false;
						break;
					}
				}
				// Only the diffs between the requested items are needed, which is length-1 of
				// them.
				for (int i = 0; i < length - 1; ++i)
				{
					if (!GetDiffItem(index + i).IsReady)
					{
						isReady = false;
						break;
					}
				}

				if (isReady || errorItem != -1)
					break;

				workProcessEvent.WaitOne();
			}


			this.workProcessEvent = null;

			this.SetViewRange(prevBegin, prevEnd - prevBegin, false);

			// The return value is true when the range became ready and false when a load error
			// stopped the wait.
			return errorItem == -1;
		}

		// エラーが出ている要素を削除します。
		public void FixError()
		{
			lock (this)
			{
				int item = this.errorItem;
				if (item != -1)
				{
					this.Remove(item, 1);
					this.errorItem = -1;
				}

				// The event is set even when no error is recorded. It lets the wait loop in
				// ProcessError exit and resumes loading.
				this.internalEvent.Set();
			}
		}

		public string PopErrorMessage()
		{
			lock (this)
			{
				if (this.errorMessageQueue.Count == 0)
					return null;

				// Messages come out in the order they were raised; null means the queue is empty.
				return (string)this.errorMessageQueue.Dequeue();
			}
		}

		#endregion
	
		#region 非公開メソッド

		/// <summary>
		/// Because of the Conditional attribute, calls to this method are compiled away in builds
		/// without DEBUG.
		/// </summary>
		[System.Diagnostics.Conditional("DEBUG")]
		private void DebugAssert_ValidViewRange()
		{
			System.Diagnostics.Debug.Assert(0 <= viewBegin);
			System.Diagnostics.Debug.Assert(viewBegin <= viewEnd);
			System.Diagnostics.Debug.Assert(viewEnd <= this.Count);
		}

		[System.Diagnostics.Conditional("DEBUG")]
		public void DebugAssert_ValidRange(int index, int length)
		{
			System.Diagnostics.Debug.Assert(0 <= index);
			System.Diagnostics.Debug.Assert(0 <= length);
			System.Diagnostics.Debug.Assert(index + length <= this.Count);
		}


		private void ClearValues()
		{
			for (int i = 0; i < this.indexList.Length; ++i)
			{
				// Setting every slot to -1 also means no item is in error and no job is recorded,
				// which CheckReadyData tests for.
				this.indexList[i] = -1;
			}

			this.viewBegin = 0;
			this.viewEnd = 0;
			this.ResetReadyState(false);
		}

		// キャッシュ範囲の中に入っているかどうかをチェックします。
		private bool IsInCacheRange(int index)
		{
			// The range is half-open: with view 10..20 and cacheRange 5, indexes 5 to 24 count as
			// cached.
			return (viewBegin - cacheRange <= index && index < viewEnd + cacheRange);
		}



		#region 内部スレッド


		// ready状態を初期化します。必要ならば内部スレッドを再開します。
		private void ResetReadyState(bool awake)
		{
			lock (this)
			{
				// Preparation restarts from the start of the view, in the in-view phase.
				this.readyInView = true;
				this.readyPos = 0;

				if (awake)
					this.internalEvent.Set();
			}
		}

		// スレッドの処理。
		private void InternalThreadHandler()
		{
			while (true)
			{
				// Dispose sets this flag and then the event, so a waiting thread wakes, sees the
				// flag and exits.
				if (this.isDispose)
					break;

				bool result = this.ReadyOne();

				// The field is copied to a local first, because TemporaryReady may set it to null
				// at any moment.
				AutoResetEvent workEvent = this.workProcessEvent;
				if (workEvent != null)
					workEvent.Set();

				if (!result)
				{
					// 何も処理しなかった場合
					System.GC.Collect();
					// When there is no work, the thread sleeps until a view change, a range
					// change, FixError or Dispose sets the event.
					this.internalEvent.WaitOne();
				}
			}
		}

		// 1つ要素を処理します。
		// 処理を行った場合にはtrueを、行わなかった場合にはfalseを返します。
		private bool ReadyOne()
		{
			NoParamMethod method = null;
			lock (this)
			{
				if (this.readyInView)
				{
					method = GetReadyMethod_InView();

					if (method == null)
					{
						// readyPos is reused: after the view is finished it counts the distance
						// outward from the view, starting at 0.
						this.readyInView = false;
						this.readyPos = 0;
					}
				}

				if (!this.readyInView)
				{
					method = GetReadyMethod_OutView();
				}
			}

			if (method != null)
			{
				try
				{
					// The job runs outside the lock, so other threads can query and change the
					// list while an item loads.
					method.Invoke();
				}
				catch (Exception ex)
				{
					this.ProcessError(ex);
					// The return value is true so the loop keeps going instead of sleeping;
					// ProcessError has already blocked until the error was resolved.
					return true;
				}

				this.CheckReadyData();
				return true;
			}
			else
			{
				return false;
			}
		}

		private void ProcessError(Exception e)
		{
			lock (this)
			{
				// Equal work indexes mark an item load, so only item failures set errorItem. A
				// failing diff only queues its message.
				if (itemWorkIndex1 != -1 && itemWorkIndex1 == itemWorkIndex2)
					this.errorItem = itemWorkIndex1;

				errorMessageQueue.Enqueue(e.Message);

				if (ErrorOccured != null)
					ErrorOccured();

				// Wakes TemporaryReady, which ends its wait on the error.
				AutoResetEvent workEvent = this.workProcessEvent;
				if (workEvent != null)
					workEvent.Set();
			}
			// The loader thread blocks here until FixError clears errorItem or Dispose is called.
			while (this.errorItem != -1 && !this.isDispose)
				this.internalEvent.WaitOne();
		}

		private void CheckReadyData()
		{
			lock (this)
			{
				// A value of -1 means no job has been recorded since the last clear.
				if (itemWorkIndex1 == -1) return;

				if (itemWorkIndex1 == itemWorkIndex2)
				{
					// The view may have moved while the job ran. An item loaded outside the cache
					// window is released at once, and a diff is dropped if either of its items is
					// outside the window.
					if (!IsInCacheRange(itemWorkIndex))
						GetTextItem(itemWorkIndex).Release();
				}
				else if (itemWorkIndex1 + 1 == itemWorkIndex2 && itemWorkIndex1 != -1)
				{
					if (!IsInCacheRange(itemWorkIndex1) || !IsInCacheRange(itemWorkIndex2))
						ReleaseDiff(itemWorkIndex1);
				}
			}
		}

		// 表示範囲内にあるアイテムを順に準備していきます。
		private NoParamMethod GetReadyMethod_InView()
		{
			// readyPos persists between calls, so the ready prefix is not scanned again. For view
			// 3..6 the order is item 3, item 4, diff 3, item 5, diff 4.
			int index = viewBegin + readyPos;
			if (viewEnd <= index) return null;

			if (!GetTextItem(index).IsReady)
				return GetItemWorkMethod(index);

			while (viewBegin + readyPos + 1 < viewEnd)
			{
				if (!GetTextItem(viewBegin + readyPos + 1).IsReady)
					return GetItemWorkMethod(viewBegin + readyPos + 1);

				if (!GetDiffItem(viewBegin + readyPos).IsReady)
					return GetDiffWorkMethod(viewBegin + readyPos);

				readyPos++;
			}

			return null;
		}

		// 表示範囲外にあるアイテムを順に準備していきます。
		private NoParamMethod GetReadyMethod_OutView()
		{
			// The outward distance is the larger of the two margins, capped at readyRange. For
			// example, with Count 20, view 2..10 and readyRange 2, max(2,10)=10 gives a distance
			// of 2.
			int range = Math.Min(Math.Max(viewBegin, this.Count - viewEnd), readyRange);

			while (readyPos < range)
			{
				// 表示範囲前のアイテムを先に読み込む。
				int index = viewBegin - readyPos - 1;
				if (0 <= index)
				{
					if (!GetTextItem(index).IsReady)
						return GetItemWorkMethod(index);

					// Each item before the view also gets the diff linking it to the next item.
					// With view 2..10, step 0 prepares item 1 and diff 1.
					if (index + 1 < viewEnd && !GetDiffItem(index).IsReady)
						return GetDiffWorkMethod(index);
				}

				// 次に後方のアイテム。
				index = viewEnd + readyPos;
				if (index < Count)
				{
					if (!GetTextItem(index).IsReady)
						return GetItemWorkMethod(index);

					// Each item after the view gets the diff linking it to the item before it.
					// With view 2..10, step 0 prepares item 10 and diff 9.
					if (index != 0 && !GetDiffItem(index - 1).IsReady)
						return GetDiffWorkMethod(index - 1);
				}

				// 次の行へ映る。
				readyPos++;
			}

			return null;
		}

		private NoParamMethod GetItemWorkMethod(int index)
		{
			// Both work indexes become equal here, which is how CheckReadyData and ProcessError
			// tell an item job from a diff job.
			this.itemWorkIndex = index;
			return GetTextItem(index).Ready;
		}

		private NoParamMethod GetDiffWorkMethod(int index)
		{
			this.itemWorkIndex1 = index;
			this.itemWorkIndex2 = index + 1;
			// The diff and its two items are captured now, under the lock, so Execute works on
			// these objects even if the list changes while it runs.
			return new ReadyDiffMethod(GetDiffItem(index), GetTextItem(index), GetTextItem(index + 1)).Execute;
		}

		private class ReadyDiffMethod
		{
			private TextDiff diff;
			private TextItem left;
			private TextItem right;

			public ReadyDiffMethod(TextDiff diff, TextItem left, TextItem right)
			{
				this.diff = diff;
				this.left = left;
				this.right = right;
			}

			public void Execute()
			{
				diff.Set(left, right);
			}
		}


		// begin〜endの範囲をキャッシュ範囲から外します。
		private void ReleaseData(int begin, int end)
		{
			// The range is clipped to the list, so windows that reach past either end are safe to
			// pass.
			if (begin < 0) begin = 0;
			if (end > Count) end = Count;
			if (begin >= end) return;

			for (int i = begin; i < end; ++i)
			{
				this.GetTextItem(i).Release();
			}

			// Diffs are checked from the one that links into the range on the left up to the last
			// existing one. For example, with Count 10, releasing 7..10 frees items 7 to 9 and
			// checks diffs 6 to 8.
			if (begin != 0) --begin;
			if (end == Count) --end;

			for (int i = begin; i < end; ++i)
			{
				// A diff is freed as soon as either of its items is no longer ready.
				if (!this.GetTextItem(i).IsReady || !this.GetTextItem(i + 1).IsReady)
				{
					if (this.GetDiffItem(i).IsReady)
						this.ReleaseDiff(i);
				}
			}
		}

		// キャッシュ範囲を移動する際に、
		// キャッシュから外れる部分のデータを開放します。
		private void ReleaseData(int oldBegin, int oldEnd, int newBegin, int newEnd)
		{
			ReleaseData(oldBegin, newBegin);
			ReleaseData(newEnd, oldEnd);
		}

		// n番目のDiffItemを、Releaseされた状態に戻します。
		private void ReleaseDiff(int index)
		{
			// The diff is replaced with a new one rather than reset, so GetDiffItem returns an
			// unready diff and the worker recomputes it.
			this.itemList[index * 2 + 1] = new TextDiff();
		}

		#endregion


		#endregion


		#region プロパティ

		private int viewBegin
		{
			get { return this.indexList[0]; }
			set { this.indexList[0] = value; }
		}
		private int viewEnd
		{
			get { return this.indexList[1]; }
			set { this.indexList[1] = value; }
		}

		private int itemWorkIndex
		{
			get { return this.itemWorkIndex1; }
			// Setting this property marks an item job by setting both work indexes to the same
			// value.
			set { this.itemWorkIndex1 = this.itemWorkIndex2 = value; }
		}

		private int itemWorkIndex1
		{
			get { return this.indexList[2]; }
			set { this.indexList[2] = value; }
		}
		private int itemWorkIndex2
		{
			get { return this.indexList[3]; }
			set { this.indexList[3] = value; }
		}

		private int errorItem
		{
			get { return this.indexList[4]; }
			set { this.indexList[4] = value; }
		}

		#endregion


		#region 非公開データ


		// 格納データ。
		// 2n   : n番目のTextItem
		// 2n+1 : n番目のTextDiff
		private ArrayList itemList;
		private int[] indexList;
		private Queue errorMessageQueue;

		// 事前に読み込む範囲。
		private int readyRange;
		// 事前にキャッシュする範囲。
		private int cacheRange;

		/// <summary>
		/// This event is non-null only while TemporaryReady is waiting.
		/// </summary>
		private AutoResetEvent workProcessEvent = null;


		#region 内部スレッド関連


		// スレッドを終了させるかどうか。
		private bool isDispose;

		// 内部スレッド。
		private Thread internalThread;

		// スレッドの起動を通知するAutoResetEvent。
		private AutoResetEvent internalEvent;


		// ページ準備時に使用する情報。
		private bool readyInView;
		private int readyPos;


		#endregion

		#endregion
	}
}
