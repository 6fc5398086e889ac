/*
 * Copies caret positions along the chain of text items held by a DataManager. It starts at
 * SyncBase and moves outward to the left down to SyncBegin and to the right up to SyncEnd,
 * translating each position through the TextDiff between neighbouring items. When a diff is not
 * ready yet, the walk stops and records its position in nextSyncIndex_*. It then subscribes to
 * that diff's ReadyDiffEvent and resumes from the recorded position, through syncInvoke, once the
 * diff is computed. Changing the base or the range drops the subscriptions and restarts from the
 * base. CaretSyncFinished fires after every pass, including ones that stopped early.
 */
using System;
using SeldaDor.Diff;
using SeldaDor.Text;

namespace SeldaDor
{
	public class CaretManager : IDisposable
	{
		public event NoParamMethod CaretSyncFinished;

		private int nextSyncIndex_Left;
		private TextDiff waitForReadyDiff_Left;
		private int nextSyncIndex_Right;
		private TextDiff waitForReadyDiff_Right;

		private DataManager manager;
		private int syncIndex, syncLength, syncBase;
		private ISyncInvoke syncInvoke;

		public CaretManager(DataManager manager, ISyncInvoke syncInvoke)
		{
			this.manager = manager;
			this.syncInvoke = syncInvoke;

			this.syncIndex = 0;
			this.syncLength = 0;
			// Until SyncBase is set, both resume indexes are -1.
			this.syncBase = -1;

			ClearWaitState();

			this.waitForReadyDiff_Left = null;
			this.waitForReadyDiff_Right = null;
		}


		public void Dispose()
		{
			// Unsubscribing from pending diffs stops them from calling back into this manager
			// after disposal.
			this.ClearWaitState();
		}


		public int SyncBase
		{
			get { return syncBase; }
			set { syncBase = value; this.ClearWaitState();  }
		}

		public int SyncBegin
		{
			get { return this.syncIndex; }
		}

		public int SyncEnd
		{
			get { return this.syncIndex + syncLength; }
		}

		public void SetSyncRange(int index, int length)
		{
			this.syncIndex = index;
			this.syncLength = length;
			this.ClearWaitState();
		}

		public void SyncCaret()
		{
			ClearWaitState();
			SyncToLeft();
			SyncToRight();

			if (CaretSyncFinished != null) CaretSyncFinished();
		}

		private void ClearWaitState()
		{
			this.ClearDiffNotify();

			this.nextSyncIndex_Left = this.syncBase;
			this.nextSyncIndex_Right = this.syncBase;
		}

		private void ClearDiffNotify()
		{
			if (this.waitForReadyDiff_Left != null)
			{
				this.waitForReadyDiff_Left.ReadyDiffEvent -= OnDiffReady;
				this.waitForReadyDiff_Left = null;
			}
			if (this.waitForReadyDiff_Right != null)
			{
				this.waitForReadyDiff_Right.ReadyDiffEvent -= OnDiffReady;
				this.waitForReadyDiff_Right = null;
			}
		}

		private void OnDiffReady(Object sender, EventArgs args)
		{
			// The continuation is posted through syncInvoke, so the sync runs on the invoker's
			// thread and not on the thread that raised ReadyDiffEvent.
			syncInvoke.BeginInvoke(new EventHandler(OnDiffReady_Impl), sender, args);
		}

		private void OnDiffReady_Impl(Object sender, EventArgs args)
		{
			// The resume indexes are deliberately not reset here, so each walk continues from
			// where it stopped.
			this.ClearDiffNotify();
			SyncToLeft();
			SyncToRight();

			if (CaretSyncFinished != null) CaretSyncFinished();
		}

		private void SyncToLeft()
		{
			int index = this.nextSyncIndex_Left;
			// The walk visits the pairs (index-1, index) from the resume point down to the pair at
			// syncIndex. For example, with base 2 and syncIndex 0 it visits (1,2) and then (0,1).
			// If diff 0 is not ready, index stays 1 and the walk resumes there.
			for (; index > this.syncIndex; --index)
			{
				TextItem left  = manager.GetTextItem(index - 1);
				TextItem right = manager.GetTextItem(index);
				// A pair counts as in sync when either cached translation (left.CaretRight or
				// right.CaretLeft) already equals the neighbour's current caret. Only when both
				// differ is the caret mapped across.
				if (left.CaretRight != right.CaretState.Range.Range)
				{
					if (right.CaretLeft != left.CaretState.Range.Range)
					{
						TextDiff diff = manager.GetDiffItem(index - 1);
						if (!diff.IsReady)
						{
							diff.ReadyDiffEvent += OnDiffReady;
							this.waitForReadyDiff_Left = diff;
							break;
						}

						CaretState rightState = right.CaretState;
						// The translated range is cached in right.CaretLeft so the next pass sees
						// this pair as synced. The left item gets a copy of the right's state
						// carrying the mapped range.
						right.CaretLeft = diff.RightToLeft(rightState.Range.Range);
						rightState.Range = TextRangeEx.Make(right.CaretLeft);
						left.CaretState = rightState;
					}
				}
			}
			this.nextSyncIndex_Left = index;
		}

		private void SyncToRight()
		{
			int index = this.nextSyncIndex_Right;
			// The last pair visited is (end-2, end-1), because the bound is one less than SyncEnd.
			for (; index < this.syncIndex + this.syncLength - 1; ++index)
			{
				TextItem left  = manager.GetTextItem(index);
				TextItem right = manager.GetTextItem(index + 1);
				if (left.CaretRight != right.CaretState.Range.Range)
				{
					if (right.CaretLeft != left.CaretState.Range.Range)
					{
						TextDiff diff = manager.GetDiffItem(index);
						if (!diff.IsReady)
						{
							diff.ReadyDiffEvent += OnDiffReady;
							this.waitForReadyDiff_Right = diff;
							break;
						}

						CaretState leftState = left.CaretState;
						// This mirrors SyncToLeft: the mapped range is cached in left.CaretRight,
						// and the right item receives the left's state with that range.
						left.CaretRight = diff.LeftToRight(leftState.Range.Range);
						leftState.Range = TextRangeEx.Make(left.CaretRight);
						right.CaretState = leftState;
					}
				}
			}
			this.nextSyncIndex_Right = index;
		}
	}
}
