/*
 * Keeps the scroll positions of several stacked text views lined up by tracking each view's
 * TextItem, caret line and pixel offset, along with match lists for each pair of neighbouring
 * views. Init subscribes to the view manager's events. Those events run a chain: UpdateTextCount
 * sizes the parent and allocates the arrays, UpdateTextData loads the items, UpdateLineData drops
 * match lists whose caret line moved, and UpdateOffset resets offsets and repaints. Match lists
 * are built lazily in OnPaint, and when any of them is not ready the panel is only filled with
 * background. Ready events from the loading thread are moved to the UI thread with BeginInvoke
 * before they touch this shared state.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using SeldaDor;
using SeldaDor.Text;
using SeldaDor.Diff;
using SeldaDor.TextLayout;

namespace Belrovik.Forms {
  /// <summary>複数のTextViewのスクロール量をあわせるためのパネル</summary>
  public partial class LineCompView : Control {
    /// <summary>マージを限定する位置</summary>
    private struct PosData {
      /// <summary>文字位置</summary>
      public int CharPos;
      /// <summary>ピクセル位置</summary>
      public int PixelPos;

      /// <summary>構造体を初期化する</summary>
      /// <param name="charPos">文字位置</param>
      public PosData(int charPos) {
        // With the clamping constructor, a charPos of -3 becomes 0, and a charPos of 50 on a
        // 10-character text becomes 10.
        CharPos = charPos;
        // Int32.MinValue marks a position whose pixel value has not yet been measured by
        // SetPixelPos.
        PixelPos = Int32.MinValue;
      }
      /// <summary>構造体を初期化する(ただしcharPosはtextで指定された文字列内の文字数に収まるようにする)</summary>
      /// <param name="charPos">文字位置</param>
      /// <param name="text">文字列</param>
      public PosData(int charPos, string text) : this(Math.Max(Math.Min(charPos, text.Length), 0)) {}
    }
    
    /// <summary>マージを限定する範囲</summary>
    private partial struct RangeData {
      /// <summary>開始位置</summary>
      public PosData Begin;
      /// <summary>終了位置</summary>
      public PosData End;

      /// <summary>構造体を初期化する(範囲は常にtextの全体をしめす)</summary>
      /// <param name="text">文字列</param>
      public RangeData(string text) : this(0, text.Length, text) {}
      
      /// <summary>ピクセル位置を算出する</summary>
      /// <param name="layout">文字列のレイアウト</param>
      /// <param name="text">文字列</param>
      /// <param name="blockPosList">改行文字以外の改行情報</param>
      /// <param name="g">ピクセル位置の計測対象となるGDI+オブジェクト</param>
      public void SetPixelPos(NonReturnLayout layout, string text, float[] blockPosList, Graphics g) {
        // Both ends are measured in one call, so Begin and End receive pixel values from the same
        // layout pass.
        IntRange range = new IntRange(Begin.CharPos, End.CharPos);
        range = layout.MeasureCharacterRange(text, blockPosList, -1, range, g);
        // The measured range replaces the character range, so Begin and End now hold pixels taken
        // from range.Begin and range.End.
        Begin.PixelPos = range.Begin;
        End.PixelPos = range.End;
      }
    }

    /// <summary>差分情報</summary>
    private struct DiffData {
      /// <summary>一致情報の一覧</summary>
      public MatchData[] MatchList;
      
      /// <summary>文字位置順にソートされた一致情報の一覧から文字位置に対応するグループ番号(0オリジン)を探す</summary>
      /// <param name="charPos">文字位置</param>
      /// <returns>グループ番号(0オリジン)</returns>
      public int LeftChar_ToGroup(int charPos) {
        // Index 0 is never tested: a position before MatchList[1] belongs to group 0.
        for (int i=1; i < MatchList.Length; i++) {
          //MatchList[0]は0のみ、MatchList[length-1]は文字数のみの範囲を取るので、その間に位置するものを探す
          //これが見つからない場合はlength-1を返す
          if (charPos < MatchList[i].Left.Begin.CharPos) return i-1;
        }
        // The search returns the last group whose start is not after charPos. With starts 0, 5 and
        // 12, charPos 7 fails at i=1 (7<5 is false) and succeeds at i=2, giving group 1. A charPos
        // of 20 passes every test and gives group 2. A single-entry list gives 0, and an empty
        // list gives -1.
        return MatchList.Length-1;
      }
      
      /// <summary>グループ番号からスクロールバーの位置と右側の一致位置のピクセル位置の差を取得する</summary>
      /// <param name="group">グループ番号</param>
      /// <returns>スクロール位置と右側の一致位置のピクセル位置の差</returns>
      public int GetRightOffset(int group) {
        // The result is positive when the right side's match starts further along. For example, a
        // right begin of 120 and a left begin of 80 give an offset of 40.
        return MatchList[group].Right.Begin.PixelPos-MatchList[group].Left.Begin.PixelPos;
      }
    }

    /// <summary>行ごとの差分情報</summary>
    private struct MatchData {
      /// <summary>左側ビューの開始終了位置</summary>
      public RangeData Left;
      /// <summary>右側ビューの開始終了位置</summary>
      public RangeData Right;
    }

    /// <summary>TextViewの状態</summary>
    private struct TextData {
      /// <summary>TextViewに表示しているTextItem</summary>
      public TextItem Text;
      /// <summary>TextViewのScrollState格納されているスクロール情報に対応するスクロール位置(文字位置)</summary>
      public int Line;
      /// <summary>TextViewのスクロールに合わせてスクロール位置をあわせるためのオフセット値(ピクセル)</summary>
      public int PixelOffset;
    }
    
    /// <summary>現在表示しているTextViewとTextItemの一覧</summary>
    private TextData[] textDataList;

    /// <summary>隣り合うすべてのTextViewの一致情報</summary>
    private DiffData[] diffDataList;

    /// <summary>RekisaのMainFormを取得する</summary>
    private MainView mainView;
    
    /// <summary>マルチビューイベントの管理クラス</summary>
    private ViewManagerEx managerEx;
    
    /// <summary>設定項目</summary>
    private LineCompViewConfig config;

    /// <summary>コンストラクタ</summary>
    public LineCompView() {}
    
    /// <summary>LineCompViewの以降マネージャに関するメッセージの受取設定とイベント通知設定を行う</summary>
    /// <param name="managerEx">マルチビューイベントの管理クラス</param>
    /// <param name="config">設定情報</param>
    /// <param name="mainView">RekisaのMainFormを取得する</param>
    public void Init(ViewManagerEx managerEx, LineCompViewConfig config, MainView mainView) {
      // UpdateTextCount and OnPaint read these three fields, so they must be set before the
      // control is shown or receives events.
      this.managerEx = managerEx;
      this.mainView = mainView;
      this.config = config;
      
      // Enable events come from the base ViewManager, while the disable events below are raised by
      // managerEx itself.
      ViewManager mgr = managerEx.ViewManager;
      mgr.WorkFinished += mgr_WorkFinished;
      mgr.CaretSyncFinished += mgr_CaretSyncFinished;
      mgr.ViewCountChanged += mgr_ViewCountChanged;
      mgr.TextViewEnabled += mgr_TextViewEnabled;
      mgr.DiffViewEnabled += mgr_DiffViewEnabled;
      managerEx.TextViewDisabled += managerEx_TextViewDisabled;
      managerEx.DiffViewDisabled += managerEx_DiffViewDisabled;
    }

    /// <summary>ダブルバッファリング、カスタム描画を使用する設定にする</summary>
    protected override void OnCreateControl() {
      base.OnCreateControl();
      // These styles give flicker-free, fully custom drawing through OnPaint.
      SetStyle(ControlStyles.DoubleBuffer | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint, true);
    }

    /// <summary>ビューの表示状態の設定に合わせて行数を更新する</summary>
    /// <param name="e">イベントデータ</param>
    protected override void OnVisibleChanged(EventArgs e) {base.OnVisibleChanged(e); UpdateTextCount();}
    
    /// <summary>ビューの表示位置をスクロール状態としてあつかう必要があるので表示位置を更新する</summary>
    /// <param name="e">イベントデータ</param>
    protected override void OnSizeChanged(EventArgs e) {base.OnSizeChanged(e); UpdateOffset();}

    /// <summary>スクロールバーの描画、つまりTextViewのスクロールと連動してスクロールバーの両側の座標を合わせる描画を行う</summary>
    /// <param name="e">描画に使用するGDI+オブジェクトやら表示エリアやらを保持するイベントデータ</param>
    protected override void OnPaint(PaintEventArgs e) {
      // The list is null when the panel is hidden, when there are fewer than two views, or after a
      // view was disabled, and in that case nothing is drawn.
      if (textDataList == null) return;
      if (!ReadyTextData(e.Graphics)) {
        // The whole client area is covered, so nothing from an earlier paint remains while match
        // data is still pending.
        e.Graphics.FillRectangle(mainView.DrawResource.Background_Out, ClientRectangle);
        return;
      }
      // This point is reached only when every adjacent pair has a non-null match list.
      PaintLineComp(e.Graphics);
    }
    
    /// <summary>TextView作業完了</summary>
    private void mgr_WorkFinished() {UpdateTextCount();}
    /// <summary>集中表示同期作業完了</summary>
    private void mgr_CaretSyncFinished() {UpdateLineData();}
    /// <summary>TextViewの数が変更された</summary>
    /// <param name="count">ビューの数(ビューを持たない場合は0)マルチビューも通常のビューとして0、1を返す</param>
    private void mgr_ViewCountChanged(int count) {UpdateTextCount();}
    /// <summary>TextViewが有効になった。TextViewに関わる情報を作る</summary>
    /// <param name="index">ビューのインデックスを意味する値で0以上viewCount未満の値</param>
    /// <param name="item">textViewにセットるするItem</param>
    private void mgr_TextViewEnabled(int index, TextItem item) {
      // Once the item's text is ready, the caret lines are re-read through UpdateLineData.
      item.ReadyTextEvent += item_ReadyTextEvent;
    }
    /// <summary>TextViewが無効になった。TextViewに関わる情報を解放する</summary>
    /// <param name="index">ビューのインデックスを意味する値で0以上viewCount未満の値</param>
    /// <param name="item">textViewにセットされていたitem</param>
    private void managerEx_TextViewDisabled(int index, TextItem item) {
      // Both lists are dropped together; WorkFinished or a view count change rebuilds them.
      textDataList = null;
      // Both arrays are cleared together, and a later WorkFinished or view count change rebuilds
      // them.
      diffDataList = null;
      item.ReadyTextEvent -= item_ReadyTextEvent;
    }
    /// <summary>DiffViewが有効になった。DiffViewに関わる情報を作る</summary>
    /// <param name="index">ビューのインデックスを意味する値で0以上viewCount未満の値</param>
    /// <param name="item">diffViewにセットされるItem</param>
    private void mgr_DiffViewEnabled(int index, TextDiff item) {
      // A finished comparison triggers the same line refresh as ready text.
      item.ReadyDiffEvent += item_ReadyDiffEvent;
    }
    /// <summary>DiffViewが無効になり、DiffViewに関わる情報を解放する</summary>
    /// <param name="index">ビューのインデックスを意味する値で0以上viewCount未満の値</param>
    /// <param name="item">diffViewにセットされていたitem</param>
    private void managerEx_DiffViewDisabled(int index, TextDiff item) {
      textDataList = null;
      diffDataList = null;
      // The handler is removed from the outgoing item so it no longer reaches this panel.
      item.ReadyDiffEvent -= item_ReadyDiffEvent;
    }
    
    //以下の2つは読み込みスレッドから呼ばれるので、更新はUIスレッドで行う
    /// <summary>TextItemのテキスト作成完了</summary>
    /// <param name="sender">呼び出し元</param>
    /// <param name="e">イベントデータ</param>
    private void item_ReadyTextEvent(object sender, EventArgs e) {BeginInvoke(new NoParamMethod(UpdateLineData));}
    
    /// <summary>TextDiffです比較完了</summary>
    /// <param name="sender">呼び出し元</param>
    /// <param name="e">イベントデータ</param>
    private void item_ReadyDiffEvent(object sender, EventArgs e) {BeginInvoke(new NoParamMethod(UpdateLineData));}
    
    /// <summary>文字数の変更を反映させる</summary>
    private void UpdateTextCount() {
      //非表示です、あるいは2以上のビューを持たない場合はパネルのサイズを畳む
      if (!Visible || managerEx.ViewCount <= 1) {
        // The panel is collapsed by shrinking its parent container, not this control.
        Parent.Height = 0;
        textDataList = null;
        diffDataList = null;
        return;
      }
      //TextViewと対応するテキストを保持する文字列配列を作成する。
      textDataList = new TextData[managerEx.ViewCount];
      //隣り合うテキスト同氏の対応表を保持する配列を作成する
      diffDataList = new DiffData[managerEx.ViewCount-1];
      //テキスト1行当たり(上余白 + 1行と2行の間の行間 + 下余白)*テキストエリアの行数 + テキスト行間 * (テキストエリアの行数 - 1) + 絵の上下余白、でパネル全体の大きさを決める
      Parent.Height = managerEx.ViewCount * (config.Padding_Top + mainView.DrawResource.Font.Height + config.Padding_Bottom) + (managerEx.ViewCount - 1) * config.LineSpaceHeight + config.Margin * 2;
      //Textの実体を得る
      UpdateTextData();
    }

    /// <summary>現在表示しているTextViewとTextItemの一覧を更新する</summary>
    private void UpdateTextData() {
      //文字列配列が作成されていないなら何もしない
      if (textDataList == null) return;
      //現在表示しているテキストの数
      int num = managerEx.ViewCount;
      //文字列配列を初期化する
      for (int i=0; i < num; i++) {
        // A slot may receive null just after the view count changes, and UpdateLineData skips such
        // slots.
        textDataList[i].Text = managerEx.GetTextItem(i); //TextItemを取得する
        // No real caret line equals Int32.MinValue, so the next UpdateLineData treats every view
        // as changed and discards all match lists.
        textDataList[i].Line = Int32.MinValue; //強制的に更新を伝えるためにとりあえずスクロール位置として取りえない値を代入する
      }
      //対応表を初期化する
      for (int i=0; i < num-1; i++) diffDataList[i].MatchList = null;
      // Running this directly rebuilds the match state for the new set of items.
      UpdateLineData(); //行情報の更新
    }

    /// <summary>行情報を更新する</summary>
    private void UpdateLineData() {
      //文字列配列が作成されていないなら何もしない
      if (textDataList == null) return;
      //現在表示しているテキストの数
      int num = managerEx.ViewCount;
      //TextViewの集中表示箇所に変更があった場合、対応表を捨てて再作成を促す
      for (int i=0; i < num; i++) {
        //ビュー数の変更直後はTextViewEnabledより前なのでTextItemがまだない(WorkFinishedで入る)
        if (textDataList[i].Text == null) continue;
        // The caret line serves as the anchor that the match lists are built around.
        int line = textDataList[i].Text.CaretState.CaretPos.Line;
        if (line != textDataList[i].Line) {
          textDataList[i].Line = line;
          // A changed view invalidates both pairs it belongs to. With three views, a change in
          // view 1 clears diffDataList[0] and diffDataList[1].
          if (0 < i) diffDataList[i-1].MatchList = null;
          if (i < num-1) diffDataList[i].MatchList = null;
        }
      }
      // This runs even when no line changed, so offsets are reset and the panel repaints on every
      // caret sync.
      UpdateOffset(); //スクロールオフセットの更新を促す
    }
    
    /// <summary>スクロールオフセットを更新する</summary>
    private void UpdateOffset() {
      //文字列配列が作成されていないなら何もしない
      if (textDataList == null) return;
  
      //スクロールオフセットがなんにせよ使えないような値を入れてrepaint
      int num = managerEx.ViewCount;
      // Int32.MinValue marks each offset as unusable, so it has to be recomputed before it is
      // used.
      for (int i=0; i < num; i++) textDataList[i].PixelOffset = Int32.MinValue;
      // Invalidate queues a repaint, and OnPaint rebuilds any missing match lists before drawing.
      Invalidate();
    }
    
    /// <summary>文字列情報が最新であることを確認する</summary>
    /// <param name="g">位置情報を作成するためのGDI+オブジェクト</param>
    /// <returns>文字列情報を正常に更新できた場合はtrue、非同期作業などによりスクロールが確定できない場合はfalse</returns>
    private bool ReadyTextData(Graphics g) {
      // Match data is the only readiness condition checked here.
      if (!ReadyDiffData(g)) return false;
      return true;
    }
    
    /// <summary>対応表の作成(隣り合うビューの文字の対応付け)</summary>
    /// <param name="g">文字位置の算出に使用する描画状態保持オブジェクト</param>
    /// <returns>false : もう1度思わすように呼ばなければならない</returns>
    private bool ReadyDiffData(Graphics g) {
      // There is one pair per adjacent view, so with a single view the loop does not run and the
      // method returns true.
      int num = diffDataList.Length;
      for (int i=0; i < num; i++) {
        // Only missing lists are built, so pairs that are already matched are kept from earlier
        // paints.
        if (diffDataList[i].MatchList == null) diffDataList[i].MatchList = ReadyMatchDataList(i, g);
        // A null result means this pair cannot be matched yet. The loop stops here, and later
        // pairs stay unbuilt until a following paint retries them.
        if (diffDataList[i].MatchList == null) return false;
      }
      return true;
    }
  }
  
	/// <summary>LineCompViewの設定</summary>
	public class LineCompViewConfig {
    /// <summary>消失点同士の垂直距離</summary>
    public int LineSpaceHeight = 18;
    /// <summary>消失点同士の水平距離</summary>
    public int Padding_X = 4;
    /// <summary>消失点と上端の距離</summary>
    public int Padding_Top = 2;
    /// <summary>消失点と下端の距離</summary>
    public int Padding_Bottom = 2;
    /// <summary>上下の空白</summary>
    public int Margin = 2;
    
    /// <summary>クローンを作る</summary>
    /// <returns>複製した設定</returns>
    public LineCompViewConfig Clone() {return (LineCompViewConfig)MemberwiseClone();}
  }
}
