/*
 * Keeps a sliding window of up to viewCountMax consecutive items over the DataManager's list of
 * text items, where diff view i sits between text views i and i+1. Insert, remove and reload
 * requests go to the DataManager, whose Before/After events come back into the handlers here.
 * Those handlers shift viewFirst, keep the active item visible, and raise enable, disable, move
 * and color events so listeners can update each slot. After a change, the caret sync range is
 * reset to the view plus one item on each side, and the CaretManager synchronizes carets from the
 * active item. Searches block the calling thread, pumping events through ISyncInvoke while diffs
 * are not ready, and end when FindStop clears the search state.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Runtime.CompilerServices;
using SeldaDor.Text;
using SeldaDor.Diff;

namespace SeldaDor
{
	/// <summary>ビューを管理するクラス</summary>
	//	====================
	//	用語解説
	//	ViewFirst		: ビュー領域における先頭アイテムのインデックス
	//	ViewCount		: ビュー領域のアイテム数
	//	ViewCountMax	: ビュー領域の最大アイテム数
	//	ActiveViewIndex	: ビュー領域における現在有効なアイテムのインデックス
	//	ColorIndexEnd	: 文書ブロックの行の色の一覧における次のインデックス
	//	ColorIndexFirst	: 文書ブロックの行の色の一覧における先頭のインデックスのインデックス
	//____________________
	public class ViewManager : IDisposable
	{
		//________________
		//メンバ定義
		DataManager manager;

		/// <summary>
		/// viewFirst is a data index; the insert, remove and resize paths keep viewCount at or
		/// below viewCountMax, and every index passed to the view events is a slot relative to
		/// viewFirst.
		/// </summary>
		int viewFirst, viewCount, viewCountMax;
		/// <summary>
		/// Colors cycle modulo colorIndexEnd, and colorIndexFirst is the color of slot 0; it is
		/// shifted together with viewFirst so a data item keeps its color while the view scrolls.
		/// </summary>
		int colorIndexEnd, colorIndexFirst;
		/// <summary>
		/// View-relative index of the active item, or -1 when there is none; activeText holds the
		/// same item so its CaretStateChanged subscription can be removed when the selection moves.
		/// </summary>
		int activeViewIndex;
		TextItem activeText;

		/// <summary>
		/// Synchronizes carets between neighbouring items inside a sync range, starting from
		/// SyncBase, and reports back through CaretSyncFinished.
		/// </summary>
		CaretManager caretManager;

		/// <summary>
		/// Used by the search loops to pump pending events while they wait for diffs.
		/// </summary>
		ISyncInvoke syncInvoke;

		//検索のスレッド状態メンバ
		FindType findType;

		//リロード前の状態
		int reloadData_viewFirst;
		/// <summary>
		/// Filled by OnBeforeReload and reapplied by OnAfterReload, so the view position, active
		/// slot and color phase survive a reload.
		/// </summary>
		int reloadData_activeView;
		int reloadData_color;

		//________________
		//コンストラクタ
		public ViewManager( DataManager manager, ISyncInvoke syncInvoke )
		{
			this.manager = manager;		this.syncInvoke = syncInvoke;

			viewFirst = 0;							viewCount = 0;							viewCountMax = 2;
			activeViewIndex = -1;					activeText = null;
			findType = FindType.None;

			// With three colors, slots cycle through 0, 1, 2 starting from color 0 at slot 0.
			colorIndexFirst = 0;					colorIndexEnd = 3;
			
			// Insert and remove handlers are attached through their own method because reloads
			// detach and reattach them.
			AddInsertRemoveHandler();
			manager.BeforeReload += OnBeforeReload;	manager.AfterReload += OnAfterReload;

			caretManager = new CaretManager( manager, syncInvoke );
			caretManager.CaretSyncFinished += OnCaretSyncFinished;
		}

		//________________
		//IDisposable メンバ

		public void Dispose()
		{
			RemoveInsertRemoveHandler();
			manager.BeforeReload -= OnBeforeReload;	manager.AfterReload -= OnAfterReload;

			// The active item may still hold the subscription made by SetActiveView_Impl.
			if ( activeText != null )  activeText.CaretStateChanged -= OnActiveCaretStateChanged;
			caretManager.CaretSyncFinished -= OnCaretSyncFinished;
			caretManager.Dispose();
		}

		//________________
		void AddInsertRemoveHandler()
		{
			manager.AfterInsert += OnAfterInsert;
			manager.AfterRemove += OnAfterRemove;
			manager.BeforeRemove += OnBeforeRemove;
		}
		void RemoveInsertRemoveHandler()
		{
			manager.AfterInsert -= OnAfterInsert;
			manager.AfterRemove -= OnAfterRemove;
			manager.BeforeRemove -= OnBeforeRemove;
		}

		//________________
		//プロパティ
		//	ViewCountMax
		public int ViewCountMax
		{
			get { return viewCountMax; }
			set {
				// Growing adds items from below the view first, then from above; shrinking drops
				// slots below the active item first. Afterwards the DataManager gets the new range
				// and carets are resynced.
				if ( viewCountMax == value ) return;

				if ( viewCountMax < value )
					ExpandViewCountMax( value );
				else
					ReduceViewCountMax( value );

				manager.SetViewRange( viewFirst, viewCount );
				UpdateCaretSyncRange();
				if ( viewCount != 0 )
					caretManager.SyncCaret();

				FinishWork();
			}
		}

		//	ColorIndexEnd
		public int ColorIndexEnd
		{
			get { return colorIndexEnd; }
			set {
				if ( colorIndexEnd == value ) return;
				// Changing the modulus alters the color of every slot, so the whole view is
				// re-notified.
				colorIndexEnd = value;    ChangeColorIndex( 0, viewCount );
			}
		}
		//	ColorIndexFirst
		public int ColorIndexFirst
		{
			get { return colorIndexFirst; }
		}

		//	いくらか独立したデータ系統のプロパティ
		//	DataManager
		public DataManager DataManager
		{
			get { return manager; }
		}
		//	ViewCount
		public int ViewCount
		{
			get { return viewCount; }
		}
		//	ActiveTextItem
		public TextItem ActiveTextItem
		{
			get
			{
				if ( activeViewIndex == -1 )
					return null;
				else
					return activeText;
			}
		}
		//	ActiveViewIndex
		public int ActiveViewIndex
		{
			get { return activeViewIndex; }
		}
		//	ViewFirst
		public int ViewFirst
		{
			get { return viewFirst; }
			// Setting scrolls by the difference, and MoveViewRange_Impl clamps that move to the
			// data, so the value read back can differ from the value assigned.
			set { MoveViewRange( value - viewFirst ); }
		}
		//	IsSearchNow
		public bool IsSearchNow
		{
			get { return findType != FindType.None; }
		}

		//________________
		//Add item (index is in view)
		//テキストの追加や削除操作に応じてインデックス管理の協調的な操作を行う
		public void Insert( int index, TextItem[] text, TextDiff[] diff )
		{
			// View indices are turned into data indices; the DataManager's AfterInsert event then
			// drives the view update in OnAfterInsert.
			manager.Insert( index + viewFirst, text, diff );
		}
		public void Insert( int index, TextItem[] text )
		{
			manager.Insert( index + viewFirst, text );
		}
		//Delete item
		public void Remove( int index, int length )
		{
			manager.Remove( index + viewFirst, length );
		}
		
		public void Reload( int index, int length )
		{
			manager.Reload( index + viewFirst, length );
		}
		public void ReloadAll()
		{
			// The view position, active slot and color phase are saved and reapplied after the
			// full reload, because the reload deactivates the view.
			int viewFirst = ViewFirst,  activeView = ActiveViewIndex;
			int colorIndex = colorIndexFirst;

			manager.Reload( 0, manager.Count );

			ViewFirst = viewFirst;		SetActiveView( activeView );
			colorIndexFirst = colorIndex;
			ChangeColorIndex( 0, ViewCount );
		}
		// これは飛んだ変更点の移動も含めた整合性のとれた挿入・削除、
		// この場合の変更点の移動は対象周辺以外の移動はない
		public void Move( int src, int dest )
		{
			// dest is an insertion point counted before removal; when it lies below src, removing
			// src shifts it up by one. Example: src 1 with dest 4 places the item at view index 3.
			if ( src < dest )
				dest--;
			if ( src == dest )
				return;

			int viewFirst = ViewFirst;
			dest += viewFirst;

			TextItem text = manager.GetTextItem( viewFirst + src );
			// The caret is captured before removal and reapplied once the item is active again, so
			// the moved item keeps the caret it had.
			CaretState caret = text.CaretState;
			Remove( src, 1 );
				manager.Insert( dest, new TextItem[]{ text } );
			// Restoring ViewFirst undoes any scroll that the remove and insert handlers made.
			ViewFirst = viewFirst;
			SetActiveView( dest - viewFirst );  text.CaretState = caret;
		}
		//________________
		//index はビュー上でのインデックス
		public void SetActiveView( int index )
		{
			// The sync base follows the new active item, and carets are resynced from it whenever
			// a slot is active.
			if ( ActiveViewIndex == index )  return;

			SetActiveView_Impl( index );
			UpdateCaretSyncBase();

			//ビューリストが空でなかったら
			if ( activeViewIndex != -1 )
				caretManager.SyncCaret();
		}
		public void SetActiveView_ByMove( int move )
		{
			// Moves the active item by move data items. It never goes past the ends of the data or
			// across a diff that is not ready, and it scrolls the view when the target leaves it.
			if ( viewCount == 0 )  return;

			//動かす文書ブロック diff を計算してから動かさないといけない
			if ( move < 0 )	//up
			{
				// Clamps the move to the items above and turns it into a positive count. Example:
				// active item at data index 2 with move -5 gives move 2.
				move = -Math.Max( -(viewFirst + activeViewIndex), move );

				for ( int i = 0;  i < move;  i++ )
				{
					// The diff between each item and the one above it must be ready; the walk
					// stops before the first one that is not.
					if ( !manager.GetDiffItem( viewFirst + ActiveViewIndex - i - 1 ).IsReady )
					{
						move = i;  break;
					}
				}
				//データを先読み
				caretManager.SetSyncRange( viewFirst + ActiveViewIndex - move, move + 1 );
				// Carets are synced across the walked items, starting from the old active item,
				// before the view changes.
				caretManager.SyncBase = viewFirst + ActiveViewIndex;
				caretManager.SyncCaret();
				// If the target lies above slot 0, the view scrolls up by the excess and the top
				// slot becomes active.
				if ( move > activeViewIndex )
				{
					MoveViewRange( -(move - activeViewIndex) );
					SetActiveView( 0 );
				}
				else
				{
					//	ビュー移動確定
					UpdateCaretSyncRange();
					SetActiveView( ActiveViewIndex - move );
				}
			}
			else if ( move > 0 )	//down
			{
				// Clamps the move so the target stays at or before the last data item.
				move = Math.Min( manager.Count - (viewFirst + activeViewIndex) - 1, move );

				for ( int i = 0;  i < move;  i++ )
				{
					// Checks the diff below each walked item.
					if ( !manager.GetDiffItem( viewFirst + activeViewIndex + i ).IsReady )
					{
						move = i;  break;
					}
				}

				//データを先読み
				caretManager.SetSyncRange( viewFirst + ActiveViewIndex, move + 1 );
				caretManager.SyncBase = viewFirst + ActiveViewIndex;
				// If the target passes the last slot, the view scrolls by the overshoot and the
				// target lands in the bottom slot.
				caretManager.SyncCaret();
				//一番下まで移動してしまった場合
				if ( move > viewCount - activeViewIndex - 1 )
				{
					//多い分だけスクロール
					MoveViewRange( move - (viewCount - activeViewIndex - 1) );
					SetActiveView( viewCount - 1 );
				}
				else
				{
					//	ビュー移動確定
					UpdateCaretSyncRange();
					SetActiveView( ActiveViewIndex + move );
				}
			}

		}

		//________________
		public void SetActiveView_ById( string id, TextPos originalCaretPos )
		{
			// A linear scan picks the first item whose id matches; nothing changes when no item
			// matches.
			for ( int i = 0, count = manager.Count;  i < count;  i++ )
				if ( manager.GetTextItem(i).IsMatchId(id) )
				{
					// Centers the match. Example: with viewCount 5 and the match at 10, ViewFirst
					// is asked for 8 and the match becomes slot 2. Near the ends of the data,
					// clamping shifts the slot instead.
					ViewFirst = i - (viewCount - 1) / 2;
					SetActiveView( i - viewFirst );
					ActiveTextItem.OriginalCaretPos = originalCaretPos;
					return;
				}
		}

		//________________
		//ビューインデックスではなく、データインデックス
		public void SetActiveView_ByDataIndex( int index )
		{
			//このデータが選ばれていたらかえる
			if ( index == viewFirst + activeViewIndex )  return;

			//すべてのデータは中央揃えにする。
			//選択データまでの範囲
			int first = Math.Min( viewFirst + activeViewIndex, index ),
				last = Math.Max( viewFirst + activeViewIndex, index );
			// Carets are synced across every item between the current and the target active item
			// before the view moves.
			caretManager.SetSyncRange( first, last - first + 1 );
			caretManager.SyncCaret();
			//寄せて、選択
			ViewFirst = index - (viewCount - 1) / 2;
			SetActiveView( index - viewFirst );
		}
		//________________
		//ビューのインデックスの値の移動
		//move すべき値
		//return 実際に移動した値
		public int MoveViewRange( int move )
		{
			// Returns the clamped move; a zero move raises no events and skips the caret sync.
			move = MoveViewRange_Impl( move );
			if ( move == 0 )  return 0;

			manager.SetViewRange( viewFirst, viewCount );
			UpdateCaretSyncRange();
			caretManager.SyncCaret();

			FinishWork();

			return move;
		}
		//________________


		//________________
		//文章ブロック diff での色の取得
		public int GetColorIndex( int index )
		{
			// Example: with colorIndexFirst 1 and colorIndexEnd 3, slots 0, 1, 2 and 3 get colors
			// 1, 2, 0 and 1.
			return (index + colorIndexFirst) % colorIndexEnd;
		}

		//________________
		//文章ブロックの行の種類を全体の行の範囲から一部分を抜き出す処理用に使う
		public void DataRange_To_ViewRange( ref int index, ref int length )
		{
			// Clips a data range to view slots. Example: with viewFirst 5 and viewCount 3, data
			// (3,4) becomes view (0,2) and data (7,5) becomes (2,1); a range wholly outside the
			// view yields length 0.
			index = index - viewFirst;
			if ( index < 0 )
			{
				length = length + index;
				index = 0;
			}
			if ( length < 0 )
			{
				length = 0;   return;
			}

			if ( index + length > viewCount )
				length = Math.Max( viewCount - index, 0 );
		}
		//________________
		//IndexOf,  LastIndexOf, etc...
		public void Find( Finder finder, bool toNext )
		{
			if ( toNext )
				Find_Next( finder );
			else
				Find_Prev( finder );
		}
		public void FindSelectionDiff( bool toNext )
		{
			if ( toNext )
				FindSelectionDiff_Next();
			else
				FindSelectionDiff_Prev();
		}
		public void FindStop()
		{
			// The search loops re-read findType after each DoEvents, so a call made while events
			// are pumped ends them; with no search running, this only raises SearchStateChanged.
			findType = FindType.None;
			ChangeSearchState();
		}
		//________________
		//ビュービュー領域の値に変更があったとき呼ばれるイベント
		//イベント
		//ビュービュー領域のアイテム数の変更時に呼ばれるイベント
		public event ViewCountChanged_EventHandler ViewCountChanged;
		//ビュービュー領域の最大アイテム数の変更時に呼ばれるイベント
		public event ViewCountChanged_EventHandler ViewCountMaxChanged;
		//ビュービュー領域のテキストの内容の有効状態の変更時に呼ばれるイベント
		public event NotifyTextView_EventHandler TextViewEnabled;
		/// <summary>
		/// Diff view i lies between text views i and i+1, so a view of n slots has n-1 diff views.
		/// </summary>
		public event NotifyDiffView_EventHandler DiffViewEnabled;
		public event ViewDisabled_EventHandler TextViewDisabled;
		public event ViewDisabled_EventHandler DiffViewDisabled;
		//ビュービュー領域のテキストの内容の位置の移動時に呼ばれるイベント
		public event ViewMoved_EventHandler TextViewMoved;
		/// <summary>
		/// src and dest are slots, not data indices.
		/// </summary>
		public event ViewMoved_EventHandler DiffViewMoved;
		//ビュープロパティの変更を通知するイベント
		public event ActiveViewChanged_EventHandler ActiveViewChanged;
		public event ColorIndexChanged_EventHandler ColorIndexChanged;

		//検索状態の変更・終了時に呼ばれるイベント
		public event NoParamMethod SearchStateChanged;
		//一連の作業が終わったときに呼ばれるイベント
		public event NoParamMethod WorkFinished;
		//キャレットの値が変更されたとき呼ばれるイベント
		public event NoParamMethod CaretSyncFinished;

		//非公開メソッド
		//________________
		void OnAfterInsert( int index, int length )
		{
			// index and length are the data positions of the inserted items. The neighbours'
			// cached caret ranges faced a different item before, so they are cleared.
			ClearCaretSyncCache( index, length );
			//データの流し込み
			int oldViewCount = viewCount;
			// valueCount is how far the view can grow; in a full view it is 0, and the inserted
			// items push existing slots out instead.
			int valueCount = Math.Min( viewCountMax - viewCount, length );
			SetViewCount( oldViewCount + valueCount );


			//最初のアイテムより前
			if ( index < viewFirst )
				viewFirst += length;
			//最初のアイテムと等しい
			else if ( index == viewFirst )
			{
				// Insertion at the top slot: the view shows the last valueCount inserted items
				// above the old ones. Example: max 5, count 3, four items inserted at viewFirst 10
				// give viewFirst 12 with two new items on top. An empty view keeps viewFirst and
				// shows the first inserted items.
				if ( oldViewCount != 0 )
					viewFirst += length - valueCount;

				// The color phase moves back so the old items keep their colors after shifting
				// down.
				ModifyColorIndexFirst( -valueCount );
				//結局は全体移動と最初の要素のイベント通知
				MoveView( 0, oldViewCount, valueCount );
				EnableView( 0, valueCount );
				//もしアクティブな文章ブロックがなかったら
				if ( activeViewIndex == -1 )
					SetActiveView( 0 );
				else
					activeViewIndex += valueCount;
			}
			//最初のアイテムより後
			else
			{
				// Insertion inside the view at or above the active slot: the active item keeps its
				// slot plus any growth, and old items above the insertion scroll off the top.
				index = index - viewFirst;

				//最初のアイテムも含めて文字列を変更した場合
				if ( index <= activeViewIndex )
				{
					// pos - valueCount old items leave the top, len old items above the insertion
					// stay, and pos new items appear. Example: full view of 5, one item inserted
					// at slot 2, active slot 3: pos 1 and len 1, so the top item leaves, old slot
					// 1 moves to 0 and the new item appears at slot 1.
					int pos = Math.Min( index + valueCount, length );   int len = index - (pos - valueCount);
					//最初のアイテムが valueCount 個削除
					viewFirst += length - valueCount;
					//最初の要素のチェックと、以降の移動
					DisableView( 0, pos - valueCount );
					// The diff that joined the item above the insertion to the item below it no
					// longer applies.
					if ( len != 0 )
						DisableDiffView( index - 1, 1 );

					MoveView( pos - valueCount, len, -(pos - valueCount) );
					MoveView( index, oldViewCount - index, valueCount );

					// When the inserted count is not a multiple of colorIndexEnd, the phase is
					// re-anchored so the active item keeps its color, and the surviving items
					// above are re-notified.
					if ( length % colorIndexEnd != 0 )
					{
						SetColorIndex( activeViewIndex + valueCount, GetColorIndex( activeViewIndex ) );
						ChangeColorIndex( 0, len );
					}
					EnableView( len, pos );
					activeViewIndex += valueCount;
				}
				else if ( index <= viewCount )
				{
					// Insertion below the active slot: pos old items are pushed off the bottom and
					// len old items below the insertion shift down. Example: full view of 5, one
					// item inserted at slot 3: pos 1 and len 1, so slot 4 is dropped, slot 3 moves
					// to 4 and the new item appears at slot 3.
					int pos = Math.Min( viewCount - index, length ) - valueCount;
					int len = oldViewCount - index - pos;
					//index + pos ～ viewCount まで viewCount - (index + count) で削除
					DisableTextView( index + len, pos );
									// Uses the view count from before growth, so the trailing diff
									// is clipped against the old layout.
									DisableDiffView( index + len - 1, pos + 1, oldViewCount );
					//index ～ active... まで count 分移動して、最後に追加アイテムの回収
					pos += valueCount;
					if ( len != 0 )
					{
						MoveView( index, len, pos );
						ChangeColorIndex( index + pos, len );
									DisableDiffView( index - 1, 1 );
					}
					EnableView( index, pos );
				}
			}

			// Carets are resynced over the new range, and the DataManager learns which data items
			// are now visible.
			UpdateCaretSyncRange();
			caretManager.SyncCaret();

			manager.SetViewRange( viewFirst, viewCount );
			FinishWork();
		}

		//________________
		void OnBeforeRemove( int index, int length )
		{
			// When the active item is about to be removed, carets are synced over the removed
			// block and its neighbours while the items still exist.
			if ( index <= viewFirst + activeViewIndex && viewFirst + activeViewIndex < index + length )
			{
				int x = index, y = length;
				ExpandRange( ref x, ref y );
				caretManager.SetSyncRange( x, y );
				caretManager.SyncCaret();
			}
			
			// The items next to the block will get new neighbours, so their cached caret ranges
			// are cleared.
			ClearCaretSyncCache( index, length );
		}
		void OnAfterRemove( int index, int length )
		{
			// index becomes view-relative and is negative when the removed block started above the
			// view.
			index = index - viewFirst;
			//全体を含んでいなかった場合アイテム位置だけを調整
			if ( index + length <= 0 )
			{
				// Block wholly above the view: only viewFirst moves.
				viewFirst -= length;
				UpdateCaretSyncRange();
				return;
			}
			//文書ブロックの範囲以上の場合はなにも行わずに、次に自動的に行われると思われる処理を待つ
			if ( viewCount <= index )
			{
				// Block starting at or past the last slot: the view is unchanged.
				UpdateCaretSyncRange();
				return;
			}
			// The active item's color is saved so it can be reapplied after the slots shift.
			int color = GetColorIndex( activeViewIndex );

			// oldIndex and removeCount describe the visible part of the removed block.
			int oldIndex = Math.Max( 0, index );
			int removeCount = Math.Min( index + length, viewCount ) - oldIndex;

			// freeTopCount counts the data items still above the view, and freeBottomCount those
			// below both the old view and the removed block; they refill the freed slots.
			int freeTopCount = viewFirst - Math.Max( 0, -index );
			int freeBottomCount = manager.Count + length - (viewFirst + Math.Max( viewCount, index + length ));

			//可視な部分ままでの部分の削除の場合は可視な部分から
			if ( index + length <= activeViewIndex )
			{
				// Block above the active slot: refill from the top first, so the active item keeps
				// its slot when enough items exist above.
				freeTopCount = Math.Min( removeCount, freeTopCount );
				freeBottomCount = Math.Min( removeCount - freeTopCount, freeBottomCount );

				activeViewIndex += freeTopCount - removeCount;
			}
			//可視な部分を超えていた場合は、どちらかもしくはから方にシフト
			else if ( activeViewIndex < index )
			{
				// Block below the active slot: refill from the bottom first, so the active slot is
				// unchanged when enough items remain below.
				freeBottomCount = Math.Min( removeCount, freeBottomCount );
				freeTopCount = Math.Min( removeCount - freeBottomCount, viewFirst );

				activeViewIndex += freeTopCount;
			}
			//可視な部分を含んでいた場合は新しいアクティブアイテムを求めてからFreeなアイテムを半分ずつ置き換える
			else
			{
				//余裕な領域が小さい方に制限
				if ( freeTopCount < removeCount / 2 )
					freeBottomCount = Math.Min( freeBottomCount, removeCount - freeTopCount );

				else if ( freeBottomCount < removeCount - removeCount / 2 )
					freeTopCount = Math.Min( freeTopCount, removeCount - freeBottomCount );

				else
				{
					// Active item removed: the refill is split in halves, and any shortfall on one
					// side goes to the other. Example: 5 removed with 10 free on each side take 2
					// from the top and 3 from the bottom.
					freeTopCount = Math.Min( freeTopCount, removeCount / 2 );
					freeBottomCount = removeCount - freeTopCount;
				}

				//新しいアクティブウィンドウの選択
				//削除部分に下の部分がある
				if ( index + length < viewCount )
				{
					// The item after the block becomes active; the block is already gone, so that
					// item now sits at data index viewFirst + index. Otherwise the item above the
					// block becomes active, or none.
					SetActiveView_Impl( index + length, manager.GetTextItem( viewFirst + index ) );
					activeViewIndex += freeTopCount - removeCount;
				}
				else if ( index > 0 )
				{
					SetActiveView_Impl( index - 1 );
					activeViewIndex += freeTopCount;
				}
				else
					SetActiveView_Impl( -1 );
			}
			// viewFirst drops by the removed items that were above the view and by the top refill.
			viewFirst -= Math.Max( 0, -index ) + freeTopCount;
			// freeMiddleCount is the number of surviving slots below the removed block.
			int freeMiddleCount = viewCount - (oldIndex + removeCount);

			DisableView( oldIndex, removeCount );
			MoveView( 0, oldIndex, freeTopCount );
			MoveView( oldIndex + removeCount, freeMiddleCount, -removeCount + freeTopCount );
			
			ChangeColorIndex( freeTopCount, oldIndex );
			ChangeColorIndex( oldIndex + freeTopCount, freeMiddleCount );
			//データを移動してからじゃないと
			//remove が最後だった場合が荷重テストでは起きる。
			SetViewCount( viewCount - removeCount + freeTopCount + freeBottomCount );
			manager.SetViewRange( viewFirst, viewCount );

			// When no old slot survives, both refills are enabled together so the diffs between
			// them are announced. Otherwise, the diff now joining the survivors on both sides is
			// enabled, and each refill is enabled separately.
			if ( oldIndex == 0 && freeMiddleCount == 0 )
				EnableView( 0, freeTopCount + freeBottomCount );
			else
			{
				if ( oldIndex != 0 && freeMiddleCount != 0 )  EnableDiffView( oldIndex + freeTopCount - 1, 1 );

				EnableView( 0, freeTopCount );
				EnableView( viewCount - freeBottomCount, freeBottomCount );
			}

			UpdateCaretSyncRange();
			//もしアクティブな文章ブロックが一瞬でもなくなった場合は最後のテキストを選択
			//(RemoveされたカレントアイテムがViewCountを超えていた場合、
			// activeViewIndex == -1 かつ zero == false になり得る)
			if ( viewCount != 0 && activeViewIndex == -1 )
			{
				// If items remain but none is active, slot freeTopCount becomes active, or the
				// slot above it when nothing came from below.
				if ( freeBottomCount != 0 )
					SetActiveView( freeTopCount );
				else
					SetActiveView( freeTopCount - 1 );
			}
			else if ( viewCount != 0 )
				caretManager.SyncCaret();

			// The phase is re-anchored so the active slot keeps the saved color, then every slot
			// is re-notified.
			SetColorIndex( activeViewIndex, color );
			ChangeColorIndex( 0, viewCount );
			
			FinishWork();
		}

		void OnBeforeReload( int index, int length )
		{
			// Insert and remove handlers stay detached until OnAfterReload, even when no visible
			// item is affected.
			DataRange_To_ViewRange( ref index, ref length );
			RemoveInsertRemoveHandler();

			if ( length == 0 )  return;

			// The state is saved and the view deactivated before the reloaded slots and the diffs
			// around them are disabled.
			reloadData_viewFirst = ViewFirst;
			reloadData_activeView = ActiveViewIndex;
			reloadData_color = colorIndexFirst;

			SetActiveView_Impl( -1 );

			DisableTextView( index, length );
			DisableDiffView( index - 1, length + 1 );
		}
		void OnAfterReload( int index, int length )
		{
			DataRange_To_ViewRange( ref index, ref length );
			AddInsertRemoveHandler();

			if ( length == 0 )  return;

			// The reloaded slots are re-enabled, then the saved view position, active slot and
			// color phase are reapplied.
			EnableTextView( index, length );
			EnableDiffView( index - 1, length + 1 );

			ViewFirst = reloadData_viewFirst;
			SetActiveView( reloadData_activeView );
			colorIndexFirst = reloadData_color;
			ChangeColorIndex( 0, ViewCount );

			FinishWork();
		}

		void OnCaretSyncFinished()
		{
			// Forwards the CaretManager's notification to this class's own subscribers.
			if ( CaretSyncFinished != null )
				CaretSyncFinished();
		}
		void OnActiveCaretStateChanged( CaretState oldCaret, CaretState newCaret )
		{
			// Any caret change in the active item triggers a resync from it.
			caretManager.SyncCaret();
		}

		//______________________________________________
		void SetViewCount( int count )
		{
			viewCount = count;	if ( ViewCountChanged != null )  ViewCountChanged( count );
		}
		void SetViewCountMax( int count )
		{
			viewCountMax = count;
			if ( ViewCountMaxChanged != null )
				ViewCountMaxChanged( count );
		}
		//____________________
		//move > 0 == down dir.  move < 0 == up dir.
		void MoveView( int index, int length, int move )
		{
			// Moving down notifies from the last item and moving up from the first, so each slot
			// is vacated before another item moves into it. The diff loops cover the length-1
			// diffs between the moved items.
			if ( move > 0 )
			{
				if ( TextViewMoved != null )
					for ( int i = length - 1;   0 <= i;   i-- )
						TextViewMoved( index + i, index + i + move );

				if ( DiffViewMoved != null )
					for ( int i = length - 2;   0 <= i;   i-- )
						DiffViewMoved( index + i, index + i + move );
			}
			else if ( move < 0 )
			{
				if ( TextViewMoved != null )
					for ( int i = 0;  i < length;  i++ )
						TextViewMoved( index + i, index + i + move );

				if ( DiffViewMoved != null )
					for ( int i = 0;  i < length - 1;  i++ )
						DiffViewMoved( index + i, index + i + move );
			}
		}
		void ChangeColorIndex( int index, int length )
		{
			if ( ColorIndexChanged == null )  return;
			if ( length == 0 )  return;

			ColorIndexChanged( index, length );
		}
		void ModifyColorIndexFirst( int move )
		{
			// Shifts the color phase modulo colorIndexEnd. Example: colorIndexFirst 2 with
			// colorIndexEnd 3 and a move of 2 gives 1.
			SetColorIndex( 0, colorIndexFirst + move );
		}
		void SetColorIndex( int index, int color )
		{
			// Picks colorIndexFirst so that GetColorIndex(index) returns color. Example: index 2,
			// color 0, colorIndexEnd 3: (0-2)%3 is -2, corrected to 1, and (2+1)%3 is 0.
			colorIndexFirst = (color - index) % colorIndexEnd;
			//負数から一致する添え字に変更
			if ( colorIndexFirst < 0 ) colorIndexFirst += colorIndexEnd;
		}

		//ActiveTextItem への変更
		//index は view manager 基準
		public void SetActiveView_Impl( int index )
		{
			// Changes the active slot without resyncing carets; SetActiveView adds the sync.
			TextItem item;
			if ( index == -1 )
				item = null;
			else
				item = manager.GetTextItem( viewFirst + index );

			SetActiveView_Impl( index, item );
		}
		/// <summary>
		/// Callers may pass the item directly, as OnAfterRemove does when the slot index still
		/// refers to the layout before the block was removed.
		/// </summary>
		void SetActiveView_Impl( int index, TextItem item )
		{
			//ActiveViewIndexの操作より前で
			if ( activeText != null )
				activeText.CaretStateChanged -= OnActiveCaretStateChanged;

			// The old subscription is dropped first, so only one item reports caret changes; the
			// event carries the old and new slot, either of which may be -1.
			int oldIndex = activeViewIndex;

			activeViewIndex = index;
			activeText = item;

			if ( activeText != null )
				activeText.CaretStateChanged += OnActiveCaretStateChanged;

			if ( ActiveViewChanged != null )
				ActiveViewChanged( oldIndex, index );
		}
		//________________
		//イベント通知
		//検索状態の変化についての通知
		void ChangeSearchState()
		{
			if ( SearchStateChanged != null )  SearchStateChanged();
		}
		//一連の作業が終わったときに呼ばれるイベントを呼ぶ
		void FinishWork()
		{
			if ( WorkFinished != null )  WorkFinished();
		}
		//________________
		void EnableView( int index, int length )
		{
			// Enables the text slots and the diffs around them, from index-1 to index+length-1, as
			// clipped by FixDiffViewRange. Example: EnableView(0,3) in a view of 3 announces diffs
			// 0 and 1.
			if ( length == 0 )  return;

			EnableTextView( index, length );
			EnableDiffView( index - 1, length + 1 );
		}
		void EnableTextView( int index, int length )
		{
			// Items are read at viewFirst + slot, so viewFirst must already hold its new value.
			if ( TextViewEnabled != null )
				for ( int i = 0; i < length; i++ )
					TextViewEnabled( index + i, manager.GetTextItem( viewFirst + index + i ) );
		}
		void EnableDiffView( int index, int length )
		{
			FixDiffViewRange( ref index, ref length );

			if ( DiffViewEnabled != null )
				for ( int i = 0; i < length; i++ )
					DiffViewEnabled( index + i, manager.GetDiffItem( viewFirst + index + i ) );
		}
		void DisableView( int index, int length )
		{
			if ( length == 0 )  return;

			DisableTextView( index, length );
			DisableDiffView( index - 1, length + 1 );
		}
		void DisableTextView( int index, int length )
		{
			if ( TextViewDisabled != null )
				for ( int i = 0;  i < length;  i++ )
					TextViewDisabled( index + i );
		}
		void DisableDiffView( int index, int length )
		{
			DisableDiffView( index, length, viewCount );
		}
		/// <summary>
		/// The view count is a parameter so callers can clip against a count other than the current
		/// one.
		/// </summary>
		void DisableDiffView( int index, int length, int viewCount )
		{
			FixDiffViewRange( ref index, ref length, viewCount );
			
			if ( DiffViewDisabled != null )
				for ( int i = 0;  i < length;  i++ )
					DiffViewDisabled( index + i );
		}
		//________________

		void Find_Prev( Finder finder )
		{
			// Walks backwards from the active item one data item at a time. pos counts the items
			// passed since the active slot last moved, and the view follows only on a match, a
			// wait or the end.
			findType = FindType.Find_Prev;  ChangeSearchState();
			int pos = 0;
			//検索の開始位置
			int index = viewFirst + activeViewIndex;
			bool fromHead = false;
			for ( ;; )
			{
				//見つかったら
				CaretState result;
				// The item is searched together with the diffs on both its sides; the first item
				// starts from its caret, and later ones have fromHead set.
				FindResult findResult = finder.FindPrev( manager.GetTextItem( index ), manager.GetDiffItemEx( index - 1 ), manager.GetDiffItemEx( index ), fromHead, out result );
				if ( findResult == FindResult.Ok )
				{
					SetActiveView_ByMove( -pos );
					ActiveTextItem.CaretState = result;  break;
				}
				else if ( findResult == FindResult.NotReady )
				{
					// Not ready: the view shows the progress, events are pumped so FindStop can
					// run, and the same item is retried after 50 ms.
					SetActiveView_ByMove( -pos );   syncInvoke.DoEvents();
					//検索中断命令のチェック
					if ( findType != FindType.Find_Prev )  break;
					//断念した場所から再開
					pos = 0;     Thread.Sleep( 50 );
				}
				//次の文章ブロック、新規文章ブロック
				else if ( findResult == FindResult.NotFound_Continue && index > 0 )
				{
					pos++;  index--;  fromHead = true;
				}
				//見つからず、次のにも進めない
				else
				{
					SetActiveView_ByMove( -pos );  break;
				}
			}
			findType = FindType.None;  ChangeSearchState();
		}
		void Find_Next( Finder finder )
		{
			// Mirror of Find_Prev, walking forward from the active item.
			findType = FindType.Find_Next;  ChangeSearchState();
			int pos = 0;
			//検索の開始位置
			int index = viewFirst + activeViewIndex;
			bool fromHead = false;
			for ( ;; )
			{
				//見つかったら
				CaretState result;
				FindResult findResult = finder.FindNext( manager.GetTextItem( index ), manager.GetDiffItemEx( index - 1 ), manager.GetDiffItemEx( index ), fromHead, out result );
				if ( findResult == FindResult.Ok )
				{
					SetActiveView_ByMove( pos );
					ActiveTextItem.CaretState = result;  break;
				}
				else if ( findResult == FindResult.NotReady )
				{
					SetActiveView_ByMove( pos );   syncInvoke.DoEvents();
					//検索中断命令のチェック
					if ( findType != FindType.Find_Next )  break;
					//断念した場所から再開
					pos = 0;     Thread.Sleep( 50 );
				}
				//次の文章ブロック、新規文章ブロック
				else if ( findResult == FindResult.NotFound_Continue && index < manager.Count - 1 )
				{
					// Advances only while a later item exists; NotFound_Stop or the last item ends
					// the search.
					pos++;  index++;  fromHead = true;
				}
				//見つからず、次のにも進めない
				else
				{
					SetActiveView_ByMove( pos );  break;
				}
			}
			findType = FindType.None;  ChangeSearchState();
		}
		//________________
		void FindSelectionDiff_Prev()
		{
			int line1, line2;
			// Uses the line range of the active caret; nothing happens without an active item.
			if ( !GetActiveLine( out line1, out line2 ) )  return;
			findType = FindType.SelectionDiff_Prev;  ChangeSearchState();
			int pos = 0;
			// Steps back while each diff above maps the selected lines into one unchanged group,
			// translating the lines into the upper item; the active item then moves to where that
			// fails.
			for ( int i = viewFirst + activeViewIndex;  i > 1;  i-- )
			{
				TextDiff diff = manager.GetDiffItem( i - 1 );
				while ( !diff.IsReady )
				{
					SetActiveView_ByMove( -pos );   syncInvoke.DoEvents();
					//検索の中断のチェック
					if ( findType != FindType.SelectionDiff_Prev )  break;
					//中断したら中断した場所から再開するためにリセット
					pos = 0;   Thread.Sleep( 50 );
				}
				//検索の中断のチェック
				if ( findType != FindType.SelectionDiff_Prev )  break;
				// RightInfo finds the group holding the first selected line; if the last selected
				// line reaches past that group's same run, the lines differ there.
				DiffResult.ItemType item = diff.line[diff.line.RightInfo.ToGroup( line1 )];
				if ( line2 >= item.rightPos + item.sameCount )  break;
				line1 += item.leftPos - item.rightPos;
				line2 += item.leftPos - item.rightPos;
				pos++;
			}
			// The extra step moves onto the item beyond the last one whose lines matched.
			pos++;

			SetActiveView_ByMove( -pos );
			findType = FindType.None;  ChangeSearchState();
		}
		void FindSelectionDiff_Next()
		{
			int line1, line2;
			if ( !GetActiveLine( out line1, out line2 ) )  return;
			findType = FindType.SelectionDiff_Next;  ChangeSearchState();
			int pos = 0;
			// Mirror of the previous search: diffs below the active item are read from their left
			// side, and lines are translated to the right side.
			for ( int i = viewFirst + activeViewIndex;  i < manager.Count - 1;  i++ )
			{
				TextDiff diff = manager.GetDiffItem( i );
				while ( !diff.IsReady )
				{
					SetActiveView_ByMove( pos );   syncInvoke.DoEvents();
					//検索の中断のチェック
					if ( findType != FindType.SelectionDiff_Next )  break;
					//中断したら中断した場所から再開するためにリセット
					pos = 0;   Thread.Sleep( 50 );
				}
				//検索の中断のチェック
				if ( findType != FindType.SelectionDiff_Next )  break;
				DiffResult.ItemType item = diff.line[diff.line.LeftInfo.ToGroup( line1 )];
				if ( line2 >= item.leftPos + item.sameCount )  break;
				line1 += item.rightPos - item.leftPos;
				line2 += item.rightPos - item.leftPos;
				pos++;
			}
			pos++;

			// SetActiveView_ByMove clamps this step to the data and stops at a diff that is not
			// ready.
			SetActiveView_ByMove( pos );
			findType = FindType.None;  ChangeSearchState();
		}
		//________________
		bool GetActiveLine( out int beginLine, out int endLine )
		{
			//アクティブなアイテムがなかったよ
			if ( activeViewIndex == -1 )
			{
				beginLine = endLine = 0;   return false;
			}

			//アクティブな文書ブロックから
			TextItem item = manager.GetTextItem( viewFirst + activeViewIndex );
			//行数を抽出
			beginLine = item.CaretState.Range.Begin.Line;
			// The begin and end lines of the active caret's range serve as the selection to
			// compare.
			endLine = item.CaretState.Range.End.Line;
			return true;
		}
		//________________
		//文書ブロック diff の表示領域の範囲修正
		void FixDiffViewRange( ref int index, ref int length )
		{
			FixDiffViewRange( ref index, ref length,  viewCount );
		}
		/// <summary>
		/// Clips a diff range to the diffs inside the view. Index -1, before slot 0, is dropped,
		/// and so is a last diff at viewCount-1 when the range ends exactly at viewCount; other
		/// ranges pass unchanged.
		/// </summary>
		void FixDiffViewRange( ref int index, ref int length, int viewCount )
		{
			//地味にFreeな部分が手前にある場合は前の差分が残る
			//index == -1 の場合
			if ( index == -1 )
			{
				index = 0;  length = length - 1;
			}
			//index + length に射影されるTextDiff文書ブロックは viewCount 次第では必要・・・
			if ( index + length == viewCount )
				length = length - 1;
		}
		
		//________________
		void ClearCaretSyncCache( int index, int length )
		{
			// Clears the cached caret ranges that face the changed block: the right side of the
			// item before it and the left side of the item after it.
			if ( index != 0 )
				manager.GetTextItem( index - 1 ).CaretRight = TextRange.Null;

			if ( index + length < manager.Count )
				manager.GetTextItem( index + length ).CaretLeft = TextRange.Null;
		}
		void UpdateCaretSyncRange()
		{
			// Sync covers the view plus one neighbour on each side where one exists.
			int index = viewFirst, length = viewCount;
			ExpandRange( ref index, ref length );
			caretManager.SetSyncRange( index, length );
			UpdateCaretSyncBase();
		}
		void UpdateCaretSyncBase()
		{
			//ビューに対象となるものがなかったら
			if ( activeViewIndex == -1 )
				caretManager.SyncBase = -1;
			else
				caretManager.SyncBase = viewFirst + activeViewIndex;
		}
		//________________
		//ある範囲の手前後ろに sync 用の diff をキャッシュ
		void ExpandRange( ref int index, ref int length )
		{
			// Example with 8 items: (0,3) becomes (0,4), and (5,3) becomes (4,4), which does not
			// grow at the end because it already reaches the last item.
			if ( index != 0 )
			{
				index = index - 1;
				length = length + 1;
			}
			if ( index + length < manager.Count )
				length = length + 1;
		}
		//________________
		int MoveViewRange_Impl( int move )
		{
			int index, length;

			//moveを先送りすると上下に移動するアイテムに違いがあった場合、誤動作に繋がる可能性がある。(viewFirst変更に伴う未調整)
			if ( move < 0 )
			{
				// Up: the move is clamped to the items above. When fewer than viewCount slots
				// change, the surviving slots shift and only the new top slots are enabled;
				// otherwise the whole view is redrawn below.
				move = -Math.Max( -viewFirst, move );

				if ( move < viewCount )
				{
					// An active item that would scroll off the bottom is first replaced by the
					// lowest surviving slot.
					if ( activeViewIndex >= viewCount - move )
						SetActiveView( viewCount - move - 1 );

					index = viewCount - move;
					DisableView( index, move );
					MoveView( 0, index, move );

					viewFirst -= move;
					activeViewIndex += move;

					ModifyColorIndexFirst( -move );
					EnableView( 0, move );

					return -move;
				}

				// Large moves fall through with a signed offset for the full redraw.
				move = -move;
			}
			else if ( move > 0 )
			{
				// Down: the move is clamped to the items below the view; an active item that would
				// scroll off the top is replaced by the first surviving slot.
				move = Math.Min( manager.Count - (viewFirst + viewCount), move );

				if ( move < viewCount )
				{
					if ( activeViewIndex < move )
						SetActiveView( move );

					length = viewCount - move;
					DisableView( 0, move );
					MoveView( move, length, -move );

					viewFirst += move;
					activeViewIndex -= move;

					ModifyColorIndexFirst( move );
					EnableView( length, move );

					return move;
				}
			}
			else
				return 0;

			//手動で非表示、再表示
			int oldIndex = activeViewIndex;
			// Full redraw: deactivate, disable all slots, shift viewFirst and the color phase,
			// enable all slots, then reactivate the same slot, which now holds a different item.
			SetActiveView( -1 );
			DisableView( 0, viewCount );

			viewFirst += move;
			ModifyColorIndexFirst( move );
			EnableView( 0, viewCount );

			SetActiveView( oldIndex );

			return move;
		}
		//________________
		//ビューを(DataManager上で)上下に縮める
		void ReduceViewCountMax( int viewCountMax )
		{
			// Slots below the active item are dropped first and the rest from the top, so the
			// active item stays visible. Example: count 6, new max 3, active slot 4: one slot
			// leaves from the bottom, two from the top, and the active item moves to slot 2.
			if ( viewCount > viewCountMax )
			{
				int removeNum = viewCount - viewCountMax;
				int bottomRemoveNum = Math.Min( viewCount - activeViewIndex - 1, removeNum );
				int topRemoveNum = removeNum - bottomRemoveNum;
				
				ModifyColorIndexFirst( topRemoveNum );
				viewFirst += topRemoveNum;
				activeViewIndex -= topRemoveNum;

				DisableView( viewCount - bottomRemoveNum, bottomRemoveNum );
				DisableView( 0, topRemoveNum );

				MoveView( topRemoveNum, viewCount - removeNum, -topRemoveNum );

				SetViewCount( viewCount - removeNum );
			}
			// The maximum is updated even when the current count already fits.
			SetViewCountMax( viewCountMax );
		}
		//ビューを(DataManager上で)上下に拡げる
		void ExpandViewCountMax( int viewCountMax )
		{
			// Grows toward the new maximum, limited by the item count, filling from below first
			// and the rest from above. Example: 10 items, viewFirst 6, count 3, new max 6: one
			// slot is added below and two above, giving viewFirst 4.
			SetViewCountMax( viewCountMax );
			int newCount = Math.Min( manager.Count, viewCountMax ) - viewCount;
			int newBottomCount = Math.Min( manager.Count - (viewFirst + viewCount), newCount );
			int newTopCount = newCount - newBottomCount;

			ModifyColorIndexFirst( -newTopCount );
			viewFirst -= newTopCount;
			activeViewIndex += newTopCount;

			SetViewCount( viewCount + newCount );

			MoveView( 0, viewCount - newCount, newTopCount );
			
			EnableView( 0, newTopCount );
			EnableView( viewCount - newBottomCount, newBottomCount );
		}
		//________________
		[Conditional("DEBUG")]		void DebugAssert_TextView_Valid( int index ) {}
		[Conditional("DEBUG")]		void DebugAssert_TextView_Valid( int index, int length ) {}

		[Conditional("DEBUG")]		void DebugAssert_DiffView_Valid( int index ) {}
		[Conditional("DEBUG")]		void DebugAssert_DiffView_Valid( int index, int length ) {}

		//________________
		//デリゲートの実体化
		public delegate void ViewCountChanged_EventHandler( int count );
		/// <summary>
		/// Indices in these handlers are view slots, not data indices.
		/// </summary>
		public delegate void NotifyTextView_EventHandler( int index, TextItem item );
		public delegate void NotifyDiffView_EventHandler( int index, TextDiff item );
		public delegate void ViewDisabled_EventHandler( int index );
		public delegate void ViewMoved_EventHandler( int src, int dest );
		public delegate void ActiveViewChanged_EventHandler( int oldIndex, int newIndex );
		public delegate void ColorIndexChanged_EventHandler( int index, int length );
		//検索用
		enum FindType
		{
			/// <summary>
			/// None means no search is running; each other value marks which search loop runs, and
			/// that loop stops once the value changes.
			/// </summary>
			None,
			SelectionDiff_Prev,
			SelectionDiff_Next,
			Find_Prev,
			Find_Next,
		}
		/// <summary>
		/// Ok ends the search with a caret, NotFound_Continue moves to the next item, NotReady
		/// waits and retries, and NotFound_Stop ends the search without a match.
		/// </summary>
		public enum FindResult	{  Ok, NotFound_Continue, NotFound_Stop, NotReady  }
		public interface Finder
		{
			/// <summary>
			/// left and right are the diffs with the items before and after, taken from
			/// GetDiffItemEx at index-1 and at index.
			/// </summary>
			FindResult FindNext( TextItem item, TextDiff left, TextDiff right, bool fromHead, out CaretState result );
			FindResult FindPrev( TextItem item, TextDiff left, TextDiff right, bool fromFoot, out CaretState result );
		}
	}
}
