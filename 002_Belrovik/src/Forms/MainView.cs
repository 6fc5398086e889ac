using SeldaDor;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Diagnostics;
using System.Text;
using Belrovik.Config;

namespace Belrovik.Forms
{
    public partial class MainView : Control
    {
        //--------------------------------
        // Event

        /// <summary>
        /// ビューの範囲が変わったときに呼ばれる
        /// </summary>
        public event NoParamMethod ViewRangeChanged;

        void SendEvent_ViewRangeChanged()
        {
            if (ViewRangeChanged != null)
            {
                ViewRangeChanged();
            }
        }

        //--------------------------------
        // Internal Class

        public class MainViewConfig
        {
            public double MaxDiffViewRate;
            public int MaxDiffViewPixel;
            [XmlElement(ElementName = "SyncScrollMode")]
            public SyncVScrollMode SyncVScrollMode;
            public bool SyncHScroll;
            public bool ShowTitle;
            public TextView.FindDiffOption FindDiffOption;

            public MainViewConfig()
            {
                this.SetDefault();
            }

            public void SetDefault()
            {
                this.MaxDiffViewRate = 0.25;
                this.MaxDiffViewPixel = 80;
                this.SyncVScrollMode = SyncVScrollMode.DiffGroup;
                this.SyncHScroll = false;
                this.ShowTitle = true;
                this.FindDiffOption = TextView.FindDiffOption.Both;
            }

            public MainViewConfig Clone()
            {
                MainViewConfig buf = new MainViewConfig();
                buf.MaxDiffViewRate = this.MaxDiffViewRate;
                buf.MaxDiffViewPixel = this.MaxDiffViewPixel;
                buf.SyncVScrollMode = this.SyncVScrollMode;
                buf.SyncHScroll = this.SyncHScroll;
                buf.ShowTitle = this.ShowTitle;
                buf.FindDiffOption = this.FindDiffOption;
                return buf;
            }
        }

        partial class HeaderDrawResource : IDisposable
        {
            Font Font;
            Graphics Graphics;

            Brush active_bgBrush = null;
            Brush active_textBrush = null;

            Brush inactive_bgBrush = null;
            Brush inactive_textBrush = null;

            Brush dropMarkBrush = null;

            Pen active_borderPen = null;
            Pen inactive_borderPen = null;

            Pen dropMarkBorderPen = null;

            Point[] posList = new Point[3];

            public HeaderDrawResource(Graphics g, Font font)
            {
                this.Graphics = g;
                this.Font = font;

                this.active_bgBrush = new SolidBrush(SystemColors.Control);
                this.active_textBrush = new SolidBrush(SystemColors.WindowText);

                this.inactive_bgBrush = new SolidBrush(SystemColors.ControlLight);
                this.inactive_textBrush = new SolidBrush(SystemColors.ControlDark);

                this.dropMarkBrush = new SolidBrush(Color.Orange);

                this.active_borderPen = new Pen(SystemColors.ActiveCaption);
                this.inactive_borderPen = new Pen(SystemColors.ControlDark);

                this.dropMarkBorderPen = new Pen(Color.Black);
            }

            public void Dispose()
            {
                if (active_bgBrush != null) active_bgBrush.Dispose();
                if (active_textBrush != null) active_textBrush.Dispose();
                if (inactive_bgBrush != null) inactive_bgBrush.Dispose();
                if (inactive_textBrush != null) inactive_textBrush.Dispose();
                if (dropMarkBrush != null) dropMarkBrush.Dispose();
                if (active_borderPen != null) active_borderPen.Dispose();
                if (inactive_borderPen != null) inactive_borderPen.Dispose();
                if (dropMarkBorderPen != null) dropMarkBorderPen.Dispose();
            }
        }

        //--------------------------------
        // Public Member

        public System.Text.Encoding[] OpenEncodings;
        public InputFilterConfig InputFilterConfig;

        private System.ComponentModel.Container components = null;

        //--------------------------------
        // Private Member

        ViewManagerEx managerEx = null;
        ViewManager manager { get { return managerEx == null ? null : managerEx.ViewManager; } }

        Control[] views = null;

        ViewDrawResource drawResource = null;
        SeldaDor.TextLayout.LayoutDrawResource[] drawResource_text = new SeldaDor.TextLayout.LayoutDrawResource[2];
        DiffView.ViewDrawResource[] drawResource_diff = new DiffView.ViewDrawResource[2];
        Belrovik.Config.ViewDrawConfig drawConfig;

        MainViewConfig config;
        bool autoCaretSync;

        int dropSrcIndex = -1;
        int dropTargetIndex = -1;

        int caretY;

        //--------------------------------

        public MainView()
        {
            this.AllowDrop = true;
            this.caretY = -1;

            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);

            if (this.manager != null)
            {
                this.manager.ViewCountChanged -= new ViewManager.ViewCountChanged_EventHandler(OnViewCountChanged);
                this.manager.ViewCountMaxChanged -= new ViewManager.ViewCountChanged_EventHandler(OnViewCountMaxChanged);

                this.manager.TextViewEnabled -= new ViewManager.NotifyTextView_EventHandler(OnTextViewEnabled);
                this.manager.DiffViewEnabled -= new ViewManager.NotifyDiffView_EventHandler(OnDiffViewEnabled);
                this.manager.TextViewDisabled -= new ViewManager.ViewDisabled_EventHandler(OnTextViewDisabled);
                this.manager.DiffViewDisabled -= new ViewManager.ViewDisabled_EventHandler(OnDiffViewDisabled);
                this.manager.TextViewMoved -= new ViewManager.ViewMoved_EventHandler(OnTextViewMoved);
                this.manager.DiffViewMoved -= new ViewManager.ViewMoved_EventHandler(OnDiffViewMoved);

                this.manager.ActiveViewChanged -= new ViewManager.ActiveViewChanged_EventHandler(OnActiveViewChanged);
                this.manager.ColorIndexChanged -= new ViewManager.ColorIndexChanged_EventHandler(OnColorIndexChanged);
                this.manager.WorkFinished -= OnWorkFinished;

                this.manager.CaretSyncFinished -= OnCaretSyncFinished;
            }
        }

        #region コンポーネント デザイナで生成されたコード 

        /// <summary> 
        /// デザイナ サポートに必要なメソッドです。このメソッドの内容を 
        /// コード エディタで変更しないでください。
        /// </summary>
        private void InitializeComponent() {
            this.AllowDrop = true;
            this.Anchor = AnchorStyles.None;
            this.DragEnter += new DragEventHandler(MainView_DragEnter);
            this.Resize += new EventHandler(MainView_Resize);
            this.DragLeave += new EventHandler(MainView_DragLeave);
            this.DragDrop += new DragEventHandler(MainView_DragDrop);
            this.DragOver += new DragEventHandler(MainView_DragOver);
            this.MouseDown += new MouseEventHandler(MainView_MouseDown);
        }
        #endregion

        //--------------------------------

        public Belrovik.Config.ViewDrawConfig DrawConfig
        {
            set
            {
                this.drawConfig = value.Clone();
                this.drawResource = new ViewDrawResource(this.drawConfig);

                this.ReadyDrawResource();

                if (this.manager.ViewCount != 0) this.OnColorIndexChanged(0, this.manager.ViewCount);

                this.UpdateTextLayout();
                this.Invalidate();
            }
        }

        public ViewDrawResource DrawResource
        {
            get { return this.drawResource; }
        }

        public MainViewConfig ViewConfig
        {
            get { return this.config; }
            set
            {
                this.config = value.Clone();
                this.UpdateViewLayout();
                this.Invalidate();
            }
        }

        public ViewManager ViewManager
        {
            get { return this.manager; }
        }

        public bool AutoCaretSync
        {
            get { return this.autoCaretSync; }
            set
            {
                this.autoCaretSync = value;
            }
        }

        public SyncVScrollMode SyncVScrollMode
        {
            get { return this.config.SyncVScrollMode; }
            set
            {
                if (this.config.SyncVScrollMode == value)
                {
                    return;
                }

                this.config.SyncVScrollMode = value;

                if (value == SyncVScrollMode.Cursor)
                {
                    this.CaretSyncScroll();
                }
            }
        }

        public bool SyncHScroll
        {
            get { return this.config.SyncHScroll; }
            set { this.config.SyncHScroll = value; }
        }

        private int TextTitleHeight
        {
            get
            {
                if (this.config.ShowTitle == false)
                {
                    return 0;
                }
                return this.drawResource.TitleFont.Height + 8;
            }
        }

        //--------------------------------
        // Public Method

        public void Init(ViewManagerEx manager, ViewDrawConfig config)
        {
            this.managerEx = manager;

            this.autoCaretSync = true;
            this.views = new Control[0];
            this.config = new MainViewConfig();
            this.config.SetDefault();

            try
            {
                config.Font.CreateFont(null).Dispose();
            }
            catch (SeldaDor.Utility.CreateFontFailedException e)
            {
                MessageBox.Show("フォントの取得に失敗しました。\n既定の設定に変更します。" + "\n\n" + "詳細情報:" + "\n" + e.InnerException.Message, "フォントエラー");

                config.Font = SeldaDor.Utility.FontInfo.Font_to_FontInfo(ViewDrawResource.DefaultFont);
                config.UseCustomFont = false;
            }

            this.DrawConfig = config;

            this.manager.ViewCountChanged += new ViewManager.ViewCountChanged_EventHandler(OnViewCountChanged);
            this.manager.ViewCountMaxChanged += new ViewManager.ViewCountChanged_EventHandler(OnViewCountMaxChanged);

            this.manager.TextViewEnabled += new ViewManager.NotifyTextView_EventHandler(OnTextViewEnabled);
            this.manager.DiffViewEnabled += new ViewManager.NotifyDiffView_EventHandler(OnDiffViewEnabled);
            this.manager.TextViewDisabled += new ViewManager.ViewDisabled_EventHandler(OnTextViewDisabled);
            this.manager.DiffViewDisabled += new ViewManager.ViewDisabled_EventHandler(OnDiffViewDisabled);
            this.manager.TextViewMoved += new ViewManager.ViewMoved_EventHandler(OnTextViewMoved);
            this.manager.DiffViewMoved += new ViewManager.ViewMoved_EventHandler(OnDiffViewMoved);

            this.manager.ActiveViewChanged += new ViewManager.ActiveViewChanged_EventHandler(OnActiveViewChanged);
            this.manager.ColorIndexChanged += new ViewManager.ColorIndexChanged_EventHandler(OnColorIndexChanged);
            this.manager.WorkFinished += OnWorkFinished;

            this.manager.CaretSyncFinished += OnCaretSyncFinished;

            this.UpdateViewItemArray();
        }

        public void SetActiveView(TextView view)
        {
            int num = this.manager.ViewCount;
            for (int i = 0; i < num; i++)
            {
                if (this.GetTextView(i) == view)
                {
                    this.manager.SetActiveView(i);
                    return;
                }
            }
        }

        public void FocusActiveView()
        {
            if (this.manager.ActiveViewIndex != -1)
            {
                this.GetTextView(this.manager.ActiveViewIndex).Focus();
            }
        }

        public void CaretSyncScroll()
        {
            if (this.autoCaretSync == false)
            {
                return;
            }

            int activeViewIndex = this.manager.ActiveViewIndex;
            if (activeViewIndex != -1)
            {
                var activeView = this.GetTextView(activeViewIndex);
                if (activeView.IsReady)
                {
                    activeView.Scroll_ToCaret();
                    activeView.SyncScroll_Left(true, true);
                    activeView.SyncScroll_Right(true, true);
                }
            }
        }

        public void UpdateSyncVScroll()
        {
            if (this.autoCaretSync)
            {
                this.CaretSyncScroll();
            }
            else
            {
                int activeViewIndex = this.manager.ActiveViewIndex;
                if (activeViewIndex != -1)
                {
                    var activeView = this.GetTextView(activeViewIndex);
                    activeView.SyncScroll_Left(true, true);
                    activeView.SyncScroll_Right(true, true);
                }
            }
        }

        public void UpdateSyncHScroll(TextView view)
        {
            if (this.config.SyncHScroll == false)
            {
                return;
            }

            int xpos = view.LeftPos;
            for (int i = 0; i < this.manager.ViewCount; i++)
            {
                this.GetTextView(i).LeftPos = xpos;
            }
        }

        public IntRange GetViewRange(int index)
        {
            return this.GetTextView(index).ViewRange;
        }

        public void SetCenterPos(int index, SeldaDor.Text.TextPosEx pos)
        {
            this.GetTextView(index).SetCenterPos(pos);
        }

        public void Reload()
        {
            if (this.manager.ViewCount == 0)
            {
                return;
            }

            int index = this.manager.ActiveViewIndex;
            if (index == -1)
            {
                return;
            }
            int line = this.GetTextView(index).TopLine;
            this.manager.Reload(index, 1);
            this.GetTextView(index).TopLine = line;
            this.UpdateSyncVScroll();
        }

        public void ReloadAll()
        {
            this.manager.ReloadAll();
        }

        public void PaintToFile(string filePath, System.Drawing.Imaging.ImageFormat imageFormat, System.Drawing.Imaging.EmfType emfType)
        {
            // BMP and PNG are drawn on a bitmap of the painted size: under Mono a metafile records
            // nothing and cannot be saved in a raster format.
            if (!imageFormat.Equals(System.Drawing.Imaging.ImageFormat.Emf))
            {
                Size size = this.GetPaintSize();
                using (Bitmap bitmap = new Bitmap(size.Width, size.Height))
                {
                    using (Graphics targetG = Graphics.FromImage(bitmap))
                    {
                        this.PaintTo(targetG);
                    }
                    bitmap.Save(filePath, imageFormat);
                }
                return;
            }
            using (Graphics g = this.CreateGraphics())
            {
                g.CompositingQuality = CompositingQuality.HighQuality;
                g.SmoothingMode = SmoothingMode.HighQuality;
                g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;

                IntPtr hdc = g.GetHdc();
                try
                {
                    using (System.Drawing.Imaging.Metafile metafile = new System.Drawing.Imaging.Metafile(hdc, emfType))
                    {
                        using (Graphics targetG = Graphics.FromImage(metafile))
                        {
                            this.PaintTo(targetG);
                        }

                        metafile.Save(filePath, imageFormat);
                    }
                }
                finally
                {
                    g.ReleaseHdc(hdc);
                }
            }
        }

        /// <summary>The size of what PaintTo draws: the panes, the bands, the titles and its margin.</summary>
        private Size GetPaintSize()
        {
            int viewCount = this.manager.ViewCount;
            int viewHeight = viewCount == 0 ? -1 : this.managerEx.GetBasePositionList(new int[viewCount]);
            if (viewHeight < 0)
            {
                throw new Exception("準備が完了していません。");
            }
            int viewWidth = this.GetDiffView(0).Width * (viewCount - 1);
            for (int i = 0; i < viewCount; i++)
            {
                SeldaDor.TextLayout.Layout layout = this.GetTextView(i).TextItem.Layout.ActiveLayout;
                viewWidth += layout.Width + layout.LineNumberWidth;
            }
            int margin = 1 + 16; // PaintTo: diffHalfPen.Width + 16
            int lineHeight = this.GetTextView(0).TextItem.Layout.ActiveLayout.LineHeight;
            return new Size(viewWidth + margin * 2, viewHeight * lineHeight + this.TextTitleHeight + margin * 2);
        }

        public void PaintTo(Graphics g)
        {
            if (this.manager.ViewCount == 0)
            {
                return;
            }

            int diffViewWidth = this.GetDiffView(0).Width;
            int[] basePositionList = new int[this.manager.ViewCount];
            if (basePositionList == null)
            {
                throw new Exception("準備が完了していません。");
            }

            int text_lineHeight = this.GetTextView(0).TextItem.Layout.ActiveLayout.LineHeight;

            // 高さを取得
            int viewHeight = this.managerEx.GetBasePositionList(basePositionList);

            // 横幅を取得
            int viewWidth = 0;

            using (HeaderDrawResource headerDraw = new HeaderDrawResource(g, this.drawResource.TitleFont))
            using (Pen diffHalfPen = new Pen(this.drawConfig.Background_Out.ToColor(), 1))
            {
                float margin = diffHalfPen.Width + 16;

                g.FillRectangle(this.drawResource.Background_Same, new Rectangle(Point.Empty, this.GetPaintSize()));

                g.TranslateTransform(margin, this.TextTitleHeight + margin);

                viewWidth = 0;
                for (int i = 0; i < this.manager.ViewCount; i++)
                {
                    TextView textView = this.GetTextView(i);
                    int width = textView.TextItem.Layout.ActiveLayout.Width + textView.TextItem.Layout.ActiveLayout.LineNumberWidth;
                    int startY = basePositionList[i] * text_lineHeight;

                    textView.PaintTo(g, new Rectangle(viewWidth, startY, width, (viewHeight - basePositionList[i]) * text_lineHeight));

                    g.DrawRectangle(diffHalfPen,
                        viewWidth - diffHalfPen.Width / 2,
                        startY - diffHalfPen.Width / 2,
                        width + diffHalfPen.Width,
                        textView.TextItem.LineCount * text_lineHeight + diffHalfPen.Width);

                    headerDraw.Draw(textView.TextItem.ShortTitle,
                        new Rectangle(viewWidth, startY - this.TextTitleHeight, width, this.TextTitleHeight),
                        true, false, false);

                    viewWidth += width;

                    if (i != this.manager.ViewCount - 1)
                    {
                        g.SmoothingMode = SmoothingMode.AntiAlias;

                        SeldaDor.Diff.TextDiff diffItem = this.managerEx.GetDiffItem(i);
                        var args = new SeldaDor.Diff.TextDiff.DrawArgs();
                        args.Graphics = g;
                        args.Range.Begin = 0;
                        args.Brush_Out = this.drawResource.Background_Same;
                        args.Brush_Same = this.drawResource.Background_Same;
                        if (diffItem.line.IsNonDiffGroup(diffItem.line.Count - 1))
                        {
                            args.Range.End = diffItem.line.Count - 1;
                        }
                        else
                        {
                            args.Range.End = diffItem.line.Count;
                        }

                        if ((i + this.manager.ColorIndexFirst) % 2 == 0)
                        {
                            args.Brush_Diff = this.drawResource.Background_DiffHalf1;
                        }
                        else
                        {
                            args.Brush_Diff = this.drawResource.Background_DiffHalf2;
                        }

                        args.Rect.Y = 0;
                        args.Rect.X = viewWidth;
                        args.Rect.Width = diffViewWidth;
                        args.Rect.Height = viewHeight * text_lineHeight;

                        var textToPixelLeft = new LineToY(basePositionList[i] * text_lineHeight, text_lineHeight);
                        var textToPixelRight = new LineToY(basePositionList[i + 1] * text_lineHeight, text_lineHeight);

                        args.LeftLine_To_PixelY = new SeldaDor.Diff.TextDiff.Line_To_PixelY(textToPixelLeft.Calc);
                        args.RightLine_To_PixelY = new SeldaDor.Diff.TextDiff.Line_To_PixelY(textToPixelRight.Calc);

                        diffItem.Draw(args);
                        viewWidth += diffViewWidth;
                    }
                }
            }
        }

        public void Cmd_Copy()
        {
            if (this.manager.ActiveViewIndex == -1)
            {
                return;
            }

            try
            {
                string text = this.manager.ActiveTextItem.GetSelectedString();
                Clipboard.SetDataObject(text, true);
            }
            catch (Exception e)
            {
                MessageBox.Show(this, e.Message);
            }
        }

        public void Cmd_FindNext()
        {
            if (this.manager.ActiveViewIndex != -1)
            {
                this.GetTextView(this.manager.ActiveViewIndex).Cmd_Jump_NextDiff(this.config.FindDiffOption);
            }
        }

        public void Cmd_FindPrev()
        {
            if (this.manager.ActiveViewIndex != -1)
            {
                this.GetTextView(this.manager.ActiveViewIndex).Cmd_Jump_PrevDiff(this.config.FindDiffOption);
            }
        }

        public void Cmd_JumpNextDiffChars()
        {
            if (this.manager.ActiveViewIndex != -1)
            {
                this.GetTextView(this.manager.ActiveViewIndex).Cmd_Jump_NextDiffChars(this.config.FindDiffOption);
            }
        }

        public void Cmd_JumpPrevDiffChars()
        {
            if (this.manager.ActiveViewIndex != -1)
            {
                this.GetTextView(this.manager.ActiveViewIndex).Cmd_Jump_PrevDiffChars(this.config.FindDiffOption);
            }
        }

        //--------------------------------
        // Event

        protected override void OnPaint(PaintEventArgs pe)
        {
            int viewCount = this.manager.ViewCount;
            if (viewCount == 0)
            {
                return;
            }

            pe.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;

            using (HeaderDrawResource HeaderDraw = new HeaderDrawResource(pe.Graphics, this.drawResource.TitleFont))
            {
                for (int i = 0; i < viewCount; i++)
                {
                    TextView textView = (TextView)this.views[i * 2];
                    // Mono repaints this control inside a pane's Hide(), while ViewManager has the pane disabled.
                    if (textView.TextItem == null)
                        continue;
                    Rectangle headerRect = textView.Bounds;
                    headerRect.Y = 0;
                    headerRect.Height = this.TextTitleHeight;

                    HeaderDraw.Draw(textView.TextItem.ShortTitle,
                        headerRect,
                        i == this.manager.ActiveViewIndex,
                        this.dropTargetIndex == i,
                        this.dropTargetIndex == (i + 1));
                }
            }
        }

        protected override void OnPaintBackground(PaintEventArgs pe)
        {
            Rectangle bgRect = pe.ClipRectangle;

            if (this.drawResource == null)
            {
                using (Brush brush = new SolidBrush(SystemColors.ControlDarkDark))
                {
                    pe.Graphics.FillRectangle(brush, bgRect);
                }
                return;
            }

            if (this.manager.ViewCount != 0)
            {
                Rectangle viewRect = bgRect;
                viewRect.Y = this.TextTitleHeight;
                viewRect.Height = this.ClientSize.Height - viewRect.Top;
                bgRect.Intersect(viewRect);
            }

            pe.Graphics.FillRectangle(this.drawResource.Background_Out, bgRect);
        }

        private void MainView_Resize(object sender, EventArgs e)
        {
            if (this.manager != null)
            {
                this.UpdateViewLayout();
            }
        }

        //--------------------------------
        // Drag Event

        private void MainView_DragEnter(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                this.dropSrcIndex = -2;
            }

            this.UpdateDragEffect(e);
        }

        private void MainView_DragDrop(object sender, DragEventArgs e)
        {
            if (this.dropSrcIndex == -2)
            {
                string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);

                SeldaDor.Text.TextItem[] itemList = new SeldaDor.Text.TextItem[files.Length];
                for (int i = 0; i < itemList.Length; i++)
                {
                    itemList[i] = new SeldaDor.Text.TextItem(new SeldaDor.Text.TextSource_File(files[i], this.OpenEncodings),
                        this.InputFilterConfig.InputFilter,
                        this.InputFilterConfig.CompareFilter);
                }

                this.manager.Insert(XPos_to_DropIndex(PointToClient(new Point(e.X, 0)).X), itemList);
            }
            else
            {
                int oldLine = ((TextView)this.views[this.dropSrcIndex * 2]).TopLine;

                this.manager.Move(this.dropSrcIndex, this.dropTargetIndex);

                if (this.dropTargetIndex > this.dropSrcIndex)
                {
                    // 削除位置に影響
                    this.dropTargetIndex--;
                }

                ((TextView)this.views[this.dropTargetIndex * 2]).TopLine = oldLine;
                this.UpdateSyncVScroll();
            }

            this.dropSrcIndex = -1;
            this.SetDropTargetIndex(-1);
        }

        private void MainView_DragOver(object sender, DragEventArgs e)
        {
            this.UpdateDragEffect(e);
        }

        private void UpdateDragEffect(DragEventArgs e)
        {
            if (this.dropSrcIndex == -1)
            {
                this.SetDropTargetIndex(-1);
            }
            else
            {
                Point localPos = PointToClient(new Point(e.X, 0));
                this.SetDropTargetIndex(XPos_to_DropIndex(localPos.X));
            }

            if (this.dropTargetIndex == -1)
            {
                e.Effect = DragDropEffects.None;
            }
            else if (this.dropSrcIndex == -2)
            {
                e.Effect = DragDropEffects.Copy;
            }
            else
            {
                e.Effect = DragDropEffects.Move;
            }
        }

        private void MainView_DragLeave(object sender, EventArgs e)
        {
            if (this.dropSrcIndex == -2)
            {
                this.dropSrcIndex = -1;
            }

            this.SetDropTargetIndex(-1);
        }

        private void MainView_MouseDown(object sender, MouseEventArgs e)
        {
            int viewCount = this.manager.ViewCount;

            for (int i = 0; i < viewCount; i++)
            {
                if (this.views[i * 2].Left <= e.X && e.X <= this.views[i * 2].Right)
                {
                    this.manager.SetActiveView(i);
                    this.dropSrcIndex = i;
                    this.DoDragDrop(((TextView)this.views[i * 2]).TextItem.Title, DragDropEffects.Move);
                    break;
                }
            }

            this.dropSrcIndex = -1;
        }

        private void OnViewMouseWheel(object sender, MouseEventArgs e)
        {
            Point pos = MousePosition;
            pos = PointToClient(pos);

            int viewCount = this.manager.ViewCount;

            for (int i = 0; i < viewCount; i++)
            {
                TextView text = this.GetTextView(i);
                if (text.Bounds.Right < pos.X)
                {
                    continue;
                }

                if (text.IsReady == false)
                {
                    return;
                }

                bool isFront = (e.Delta > 0);

                text.ScrollLine(-SystemInformation.MouseWheelScrollLines * e.Delta / 120, true);

                var textPos = new SeldaDor.Text.TextPosEx(text.ViewPixelY_to_LogicalLine(e.Y), 0, 0);
                textPos = text.TextItem.FixTextPos(textPos);

                text.SyncScroll_Left(textPos, isFront, !isFront);
                text.SyncScroll_Right(textPos, isFront, !isFront);

                break;
            }
        }

        //--------------------------------

        private void OnViewCountChanged(int count)
        {
            this.UpdateViewLayout();
        }

        private void OnViewCountMaxChanged(int count)
        {
            this.UpdateViewItemArray();
            this.UpdateViewLayout();
        }

        private void OnTextViewEnabled(int index, SeldaDor.Text.TextItem item)
        {
            TextView textView = this.GetTextView(index);
            textView.Resource = this.drawResource_text[this.manager.GetColorIndex(index)];
            textView.TextItem = item;
            textView.Show();
        }

        private void OnDiffViewEnabled(int index, SeldaDor.Diff.TextDiff item)
        {
            DiffView diffView = this.GetDiffView(index);
            diffView.DrawResource = this.drawResource_diff[this.manager.GetColorIndex(index)];
            diffView.Set(this.GetTextView(index), this.GetTextView(index + 1), item);
            diffView.Show();
        }

        private void OnTextViewDisabled(int index)
        {
            TextView textView = this.GetTextView(index);
            textView.TextItem = null;
            textView.Resource = null;
            textView.Hide();
        }

        private void OnDiffViewDisabled(int index)
        {
            DiffView diffView = this.GetDiffView(index);
            diffView.Release();
            diffView.DrawResource = null;
            diffView.Hide();
        }

        private void OnTextViewMoved(int src, int dest)
        {
            this.SwapView(src * 2, dest * 2);
        }

        private void OnDiffViewMoved(int src, int dest)
        {
            this.views[src * 2 + 1].Invalidate();
            this.views[dest * 2 + 1].Invalidate();

            this.SwapView(src * 2 + 1, dest * 2 + 1);
        }

        private void OnActiveViewChanged(int oldIndex, int newIndex)
        {
            if (newIndex == -1)
            {
                TextView view = this.GetTextView(oldIndex);
                if (view.IsReady)
                {
                    this.caretY = view.LogicalLine_to_ViewPixelY(view.TextItem.CaretState.CaretPos);
                }
                this.Focus();
            }
            else
            {
                if (oldIndex == -1 && this.caretY != -1)
                {
                    TextView view = this.GetTextView(newIndex);
                    if (view.IsReady)
                    {
                        view.SetLogicalLinePos(this.caretY, view.TextItem.CaretState.CaretPos, true, true);
                    }
                }

                this.caretY = -1;
                this.GetTextView(newIndex).Focus();
            }

            this.Invalidate(false);
        }

        private void OnColorIndexChanged(int index, int length)
        {
            int i = 0;
            for (; i < length - 1; i++)
            {
                int num = index + i;
                this.GetTextView(num).Resource = this.drawResource_text[this.manager.GetColorIndex(num)];
                this.GetDiffView(num).DrawResource = this.drawResource_diff[this.manager.GetColorIndex(num)];
            }
            int num2 = index + i;
            this.GetTextView(num2).Resource = this.drawResource_text[this.manager.GetColorIndex(num2)];
        }

        private void OnWorkFinished()
        {
            this.Invalidate(false);
            this.Update();
        }

        private void OnCaretSyncFinished()
        {
            this.CaretSyncScroll();
        }

        //--------------------------------

        // ビュー要素リストを、ViewCountMaxに従ってサイズを修正する
        private void UpdateViewItemArray()
        {
            Control[] controlList = new Control[this.manager.ViewCountMax * 2 - 1];

            MouseEventHandler OnWheel = this.OnViewMouseWheel;

            if (this.views.Length < controlList.Length)
            {
                Array.Copy(this.views, 0, controlList, 0, this.views.Length);

                for (int i = this.views.Length; i < controlList.Length; i++)
                {
                    if (i % 2 == 0)
                    {
                        TextView textView = new TextView(this);
                        controlList[i] = textView;
                        textView.ViewRangeChanged += this.SendEvent_ViewRangeChanged;
                    }
                    else
                    {
                        controlList[i] = new DiffView(this);
                    }
                    controlList[i].MouseWheel += OnWheel;
                }
            }
            else
            {
                Array.Copy(this.views, 0, controlList, 0, controlList.Length);

                for (int i = controlList.Length; i < this.views.Length; i++)
                {
                    this.views[i].MouseWheel -= OnWheel;
                    this.views[i].Dispose();
                }
            }

            this.views = controlList;
        }

        // ビュー要素リストを再配置する
        private void UpdateViewLayout()
        {
            int num = this.manager.ViewCount;
            if (num == 0)
            {
                return;
            }

            Size clientSize = this.ClientSize;

            int textViewWidth = (int)(clientSize.Width / ((this.config.MaxDiffViewRate + 1) * (num - 1) + 1));
            int diffViewWidth = (int)(textViewWidth * this.config.MaxDiffViewRate);

            Rectangle viewRect = new Rectangle(0, this.TextTitleHeight, 0, clientSize.Height);
            viewRect.Height -= viewRect.Top;

            if (diffViewWidth > this.config.MaxDiffViewPixel)
            {
                diffViewWidth = this.config.MaxDiffViewPixel;
                textViewWidth = (clientSize.Width - diffViewWidth * (num - 1)) / num;
            }

            int pos = 0;
            for (int i = 0; i < num - 1; i++)
            {
                viewRect.X = pos;
                viewRect.Width = textViewWidth;
                this.views[i * 2].Bounds = viewRect;
                pos += textViewWidth + diffViewWidth;
            }

            viewRect.X = clientSize.Width - textViewWidth;
            viewRect.Width = textViewWidth;
            this.views[(num - 1) * 2].Bounds = viewRect;

#if DEBUG
            AsertValid();
#endif

            int diffViewY = this.TextTitleHeight;
            for (int i = 0; i < num - 1; i++)
            {
                this.views[i * 2 + 1].Bounds = new Rectangle(this.views[i * 2].Right, 0, this.views[i * 2 + 2].Bounds.Left - this.views[i * 2].Right, clientSize.Height);
                ((DiffView)this.views[i * 2 + 1]).BaseY = diffViewY;
            }

            this.Invalidate(false);
        }

        private void ReadyDrawResource()
        {
            this.drawResource_text[0] = new SeldaDor.TextLayout.LayoutDrawResource();
            this.drawResource_text[0].Same_Background = this.drawResource.Background_Same;
            this.drawResource_text[0].DiffLeft_Background = this.drawResource.Background_DiffHalf2;
            this.drawResource_text[0].DiffRight_Background = this.drawResource.Background_DiffHalf1;
            this.drawResource_text[0].DiffBoth_Background = this.drawResource.Background_DiffBoth;
            this.drawResource_text[0].DiffLeft_UnderLine = this.drawResource.UnderLine_DiffHalf2;
            this.drawResource_text[0].DiffRight_UnderLine = this.drawResource.UnderLine_DiffHalf1;
            this.drawResource_text[0].DiffBoth_UnderLine = this.drawResource.UnderLine_DiffBoth;
            this.drawResource_text[0].Out = this.drawResource.Background_Out;
            this.drawResource_text[0].LineNumber_Text = new SolidBrush(this.drawResource.LineNumber);
            this.drawResource_text[0].LineNumber_Border = new Pen(new HatchBrush(HatchStyle.LightUpwardDiagonal, this.drawResource.LineNumber, Color.Transparent), 1);
            this.drawResource_text[0].TextSelected_Background = new SolidBrush(SystemColors.Highlight);
            this.drawResource_text[0].TextSelected_Text = new SolidBrush(SystemColors.HighlightText);
            this.drawResource_text[0].TextNonSelected_Text = this.drawResource.Text;
            this.drawResource_text[0].LineNumber_Visible = this.drawConfig.ShowLineNumber;
            this.drawResource_text[0].LineNumber_PaddingLeft = 4;
            this.drawResource_text[0].LineNumber_PaddingRight = 4;
            this.drawResource_text[0].CaretWidth = this.drawConfig.CaretWidth;

            if (this.drawConfig.UseCustomFont)
            {
                this.drawResource_text[0].Font = this.drawConfig.Font.CreateFont(ViewDrawResource.DefaultFont);
            }
            else
            {
                this.drawResource_text[0].Font = ViewDrawResource.DefaultFont;
            }

            this.drawResource_text[0].TabSize = this.drawConfig.TabSize;

            this.drawResource_text[1] = this.drawResource_text[0].MakeSwapColor();

            this.drawResource_diff[0] = new DiffView.ViewDrawResource();
            this.drawResource_diff[0].Bk_Diff = this.drawResource_text[0].DiffRight_Background;
            this.drawResource_diff[0].Bk_Out = this.drawResource_text[0].Out;
            this.drawResource_diff[0].Bk_Ready = this.drawResource_text[0].Out;
            this.drawResource_diff[0].Bk_Same = this.drawResource_text[0].Same_Background;

            this.drawResource_diff[1] = this.drawResource_diff[0].Clone();
            this.drawResource_diff[1].Bk_Diff = this.drawResource_text[0].DiffLeft_Background;
        }

        private void AllScroll(int line)
        {
            for (int i = 0; i < this.manager.ViewCount; i++)
            {
                var view = this.GetTextView(i);
                view.ScrollLine(line, false);
            }
        }

        private void UpdateTextLayout()
        {
            int num = this.ViewManager.ViewCount * 2 - 1;
            for (int i = 0; i < num; i++)
            {
                if (i % 2 == 0)
                {
                    ((TextView)this.views[i]).UpdateTextLayout();
                }
                else
                {
                    this.views[i].Invalidate();
                }
            }
            this.UpdateSyncVScroll();
        }

        public bool FilterEvent_KeyDown(KeyEventArgs e)
        {
            if (e.Alt)
            {
                if (e.Control)
                {
                    if (e.KeyCode == Keys.Left)
                    {//Alt + Ctrl + Left：選択キャレットの取得
                        this.ViewManager.FindSelectionDiff(false);
                        return true;
                    }
                    else if (e.KeyCode == Keys.Right)
                    {//Alt + Ctrl + Right：選択テキストの取得
                        this.ViewManager.FindSelectionDiff(true);
                        return true;
                    }
                }
                else if (e.Shift)
                {
                    if (e.KeyCode == Keys.Left)
                    {//Alt + Shift + Left：範囲を1つ戻す
                        this.ViewManager.MoveViewRange(-1);
                        return true;
                    }
                    else if (e.KeyCode == Keys.Right)
                    {//Alt + Shift + Right：範囲を1つ進む
                        this.ViewManager.MoveViewRange(1);
                        return true;
                    }
                }
                else
                {
                    switch (e.KeyCode)
                    {
                        case Keys.Left:     //Alt + Left：左にフォーカスを移動
                            this.ViewManager.SetActiveView_ByMove(-1);
                            return true;

                        case Keys.Right:    //Alt + Right：右にフォーカスを移動
                            this.ViewManager.SetActiveView_ByMove(1);
                            return true;

                        case Keys.PageUp:   //Alt + PageUp：範囲をViewCount行分戻す
                            this.ViewManager.MoveViewRange(-this.ViewManager.ViewCount);
                            return true;

                        case Keys.PageDown: //Alt + PageDown：範囲をViewCount行分進める
                            this.ViewManager.MoveViewRange(this.ViewManager.ViewCount);
                            return true;

                        case Keys.Home:     //Alt + Home：範囲を最小値にあわせる
                            this.ViewManager.MoveViewRange(int.MinValue);
                            return true;

                        case Keys.End:      //Alt + End：範囲を最大値にあわせる
                            this.ViewManager.MoveViewRange(int.MaxValue);
                            return true;
                    }
                }
            }
            else if (e.Shift == false)
            {
                if (e.Control)
                {
                    switch (e.KeyCode)
                    {
                        case Keys.Up:       // Ctrl + Up: 上に全体をスクロール
                            this.AllScroll(-1);
                            return true;

                        case Keys.Down:     // Ctrl + Down: 下に全体をスクロール
                            this.AllScroll(1);
                            return true;

                        case Keys.PageUp:   // Ctrl + PageUp: 可視行数分だけ上に全体をスクロール
                            if (this.manager.ActiveViewIndex == -1)
                            {
                                break;
                            }
                            this.AllScroll(-this.GetTextView(this.manager.ActiveViewIndex).ViewLineCount);
                            return true;

                        case Keys.PageDown: // Ctrl + PageDown: 可視行数分だけ下に全体をスクロール
                            if (this.manager.ActiveViewIndex == -1)
                            {
                                break;
                            }
                            this.AllScroll(this.GetTextView(this.manager.ActiveViewIndex).ViewLineCount);
                            return true;
                    }
                }
                else
                {
                    if (e.KeyCode == Keys.Escape)
                    {
                        this.manager.FindStop(); //Escで探索中断
                    }
                }
            }

            return false;
        }

        //-------------------------------

        private TextView GetTextView(int index)
        {
            return (TextView)this.views[index * 2];
        }

        private DiffView GetDiffView(int index)
        {
            return (DiffView)this.views[index * 2 + 1];
        }

        private void SwapView(int index1, int index2)
        {
            Rectangle buf;
            Control control;

            buf = this.views[index1].Bounds;
            this.views[index1].Bounds = this.views[index2].Bounds;
            this.views[index2].Bounds = buf;

            control = this.views[index1];
            this.views[index1] = this.views[index2];
            this.views[index2] = control;
        }

        private void SetDropTargetIndex(int index)
        {
            if (this.dropSrcIndex != -1)
            {
                if (this.dropSrcIndex == index)
                {
                    index = -1;
                }
                if (this.dropSrcIndex + 1 == index)
                {
                    index = -1;
                }
            }

            if (this.dropTargetIndex == index)
            {
                return;
            }

            this.dropTargetIndex = index;
            this.Invalidate(false);
        }

        private int XPos_to_DropIndex(int x)
        {
            for (int i = 0; i < this.manager.ViewCount; i++)
            {
                Rectangle r = this.GetTextView(i).Bounds;
                if (x < r.Right)
                {
                    if (x < r.Left + r.Width / 2)
                    {
                        return i;
                    }
                    else
                    {
                        return i + 1;
                    }
                }
            }
            return 0;
        }

        [Conditional("DEBUG")]
        private void AsertValid()
        {
            for (int i = 1; i < this.manager.ViewCount; i++)
            {
            }
        }
    }
}
