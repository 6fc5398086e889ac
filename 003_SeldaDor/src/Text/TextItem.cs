/*
 * Defines the position and range value types for a line-based text model, and TextItem, which
 * turns a TextSource into a filtered, line-split text with a caret. Ready() reads the source text,
 * unifies line feeds, runs the input filter, splits the result into lines, keeps the offset
 * mapping between filtered and unfiltered text, and rebuilds the caret and LayoutManager.
 * Release() saves the caret in unfiltered coordinates and drops all derived data, so Ready() can
 * rebuild it later. The ToOriginal/FromOriginal methods convert between the two coordinate
 * systems. Shared state changes under lock(this), which is also the monitor used by the
 * synchronized event accessors.
 */
using System;
using System.Collections;
using System.Text;
using System.Xml.Serialization;
using SeldaDor.Utility;
using SeldaDor.TextLayout;
using System.Runtime.CompilerServices; // for MethodImplOptions

namespace SeldaDor.Text
{
	/// <summary>
	/// A TextPos with an extra ordering key, Ext, which breaks ties between positions at the same
	/// line and column. Code here sets Ext to int.MaxValue for clamped or end positions, so they
	/// sort after any other position at that spot.
	/// </summary>
	public struct TextPosEx
	{
		public TextPos Pos;
		public int Ext;

		public int Line { get { return Pos.Line ; } set { Pos.Line = value ; } }
		public int Column { get { return Pos.Column ; } set { Pos.Column = value ; } }

		public TextPosEx( TextPos pos, int ext )
		{
			Pos = pos;
			Ext = ext;
		}
		public TextPosEx( int line, int column, int ext )
		{
			this.Pos = new TextPos( line, column );
			this.Ext = ext;
		}

		/// <summary>
		/// All three fields are -1. TextPos.IsNull would report the inner Pos as null, because it
		/// checks only Line.
		/// </summary>
		public static TextPosEx Null { get { return new TextPosEx( -1, -1, -1 ); } }

		public static TextPosEx Max( TextPosEx l, TextPosEx r )
		{
			if( l<r ) return r;
			return l;
		}
		
		public static TextPosEx Min( TextPosEx l, TextPosEx r )
		{
			if( l<r ) return l;
			return r;
		}

		public static TextPosEx Make( TextPos pos ) { return new TextPosEx( pos.Line, pos.Column, 0 ); }

		public override bool Equals( Object obj )
		{ return obj is TextPosEx && this==(TextPosEx)obj ; }
		public override int GetHashCode()
		{ return Ext.GetHashCode() + Pos.GetHashCode() ; }

		public override string ToString()
		{ return "(" + Line + "," + Column + "," + Ext + ")" ; }

		public static bool operator ==( TextPosEx left, TextPosEx right ) { return left.Line==right.Line && left.Column==right.Column && left.Ext==right.Ext ; }
		public static bool operator !=( TextPosEx left, TextPosEx right ) { return !(left==right) ; }
		/// <summary>
		/// Lexicographic order on Line, then Column, then Ext. For example, (2,5,0) &lt; (2,5,1)
		/// and (2,5,9) &lt; (2,6,0).
		/// </summary>
		public static bool operator < ( TextPosEx left, TextPosEx right )
		{
			if( left.Line!=right.Line )    return left.Line < right.Line ;
			if( left.Column!=right.Column )return left.Column < right.Column ;
			return left.Ext < right.Ext ;
		}
		public static bool operator > ( TextPosEx left, TextPosEx right ) { return right<left ; }
		public static bool operator <=( TextPosEx left, TextPosEx right ) { return !(right<left) ; }
		public static bool operator >=( TextPosEx left, TextPosEx right ) { return !(right>left) ; }
	}

	/// <summary>
	/// A zero-based line and column pair. The relational operators order it by Line, then by
	/// Column.
	/// </summary>
	public struct TextPos : IComparable
	{
		public int Line, Column;
		public TextPos( int Line, int Column ){ this.Line = Line ; this.Column = Column ; }

		/// <summary>
		/// Only Line is checked, so any position with Line == -1 counts as null, whatever its
		/// column.
		/// </summary>
		public bool IsNull { get { return Line == -1 ; } }

		public static TextPos Null { get { return new TextPos( -1, -1 ) ; } }

		public static TextPos Max( TextPos l, TextPos r ) { if( l < r ) return r ; return l ; }
		public static TextPos Min( TextPos l, TextPos r ) { if( l < r ) return l ; return r ; }

		public int CompareTo( TextPos pos )
		{
			if( Line < pos.Line )    return -1 ;
			if( Line > pos.Line )    return 1 ;
			return Column.CompareTo( pos.Column ) ;
		}

		public static bool operator < ( TextPos l, TextPos r ) { return l.Line!=r.Line ? l.Line < r.Line : l.Column < r.Column ; }
		public static bool operator > ( TextPos l, TextPos r ) { return r<l ; }
		public static bool operator <=( TextPos l, TextPos r ) { return l.Line!=r.Line ? l.Line <= r.Line : l.Column <= r.Column ; }
		public static bool operator >=( TextPos l, TextPos r ) { return r<=l ; }
		public static bool operator ==( TextPos l, TextPos r ) { return l.Line == r.Line && l.Column == r.Column ; }
		public static bool operator !=( TextPos l, TextPos r ) { return !(l==r) ; }

		// for TreeMap and Hashtable.
		public override bool Equals( Object obj ) { return obj is TextPos && this == (TextPos)obj ; }
		public override int GetHashCode() { return Line + Column ; }

		public override string ToString()
		{
			return "{" + Line + "," + Column + "}" ;
		}

		#region IComparable 実装
		public int CompareTo( Object obj )
		{
			// Unboxing cast: a boxed value of another type throws InvalidCastException, and null
			// throws NullReferenceException.
			TextPos pos = (TextPos)obj ;
			if( Line < pos.Line )    return -1 ;
			if( Line > pos.Line )    return 1 ;
			if( Column < pos.Column )return -1 ;
			if( Column > pos.Column )return 1 ;
			return 0 ;
		}
		#endregion

	}

	/// <summary>
	/// Builds a table of line-start offsets once, then maps flat character offsets to line and
	/// column by binary search.
	/// </summary>
	public class TextPosMaker
	{
		private int[] posList ;
		public TextPosMaker( string text )
		{
			ArrayList al = new ArrayList() ;
			al.Add( 0 ) ;
			for( int i = 0 ; i < text.Length ; i++ ){
				if( text[ i ] == '\n' )    al.Add( i + 1 ) ;
			}
			// The appended text length lets an offset at the very end of the text resolve. For
			// "ab\ncd" the table is [0,3,5].
			al.Add( text.Length ) ;	//	要素数 = 行数 + 1
			posList = (int[])al.ToArray( typeof( int ) ) ;
		}

		//	位置から行・文字数 O(log n)
		public TextPos this[ int pos ]
		{
			get
			{
				int ret = Array.BinarySearch( posList, pos ) ;
				if( ret < 0 )    ret = ~ret - 1 ;
				return new TextPos( ret, pos - posList[ ret ] ) ;
			}
		}
	}


	/// <summary>
	/// A pair of TextPos values from Begin to End. The code treats it as half-open, and a range
	/// whose End is not after Begin counts as empty.
	/// </summary>
	public struct TextRange
	{
		public TextPos Begin;
		public TextPos End;
		public TextRange( TextPos pos ) : this( pos, pos ) {}
		public TextRange( TextPos begin, TextPos end ){ Begin = begin ; End = end ; }

		/// <summary>
		/// A reversed range, with End before Begin, also counts as empty.
		/// </summary>
		public bool IsEmpty { get { return End <= Begin ; } }

		public bool IsNull { get { return Begin.Line == -1 ; } }

		public IntRange LineRange { get				//	末尾に改行がなければ、末尾の開始行+１まで
		{
			// A range that ends at column 0 does not count End.Line: (2,4)-(5,0) gives
			// IntRange(2,5), while (2,4)-(5,3) gives IntRange(2,6).
			if( End.Column == 0 )    return new IntRange( Begin.Line, End.Line ) ;
			return new IntRange( Begin.Line, End.Line + 1 ) ;
		} }

		public static TextRange Empty { get { return new TextRange( new TextPos( 0, 0 ), new TextPos( 0, 0 ) ) ; } }
		public static TextRange Null { get { return new TextRange( TextPos.Null ) ; } }

		///<summary>0: 終位置：同位置、1: 終位置：end方が後ろ</summary>
		public int EndBegin_CompareTo( TextRange value )
		{
			// Orders by End first and uses Begin only to break ties, the reverse of operator <.
			if( End < value.End )return -1 ;
			if( End > value.End )return 1 ;
			return Begin.CompareTo( value.Begin ) ;
		}

		public static TextRange Intersect( TextRange l, TextRange r )
		{
			// The result may be reversed, with Begin after End, when the inputs do not overlap.
			// IsEmpty then reports it as empty.
			return new TextRange( TextPos.Max( l.Begin, r.Begin ), TextPos.Min( l.End, r.End ) ) ;
		}

		/// <summary>
		/// Computes the symmetric difference of two ranges as up to two ranges; out2 stays Empty
		/// when one range is enough. For example, (0,0)-(0,5) and (0,3)-(0,8) give out1 (0,0)-(0,3)
		/// and out2 (0,5)-(0,8).
		/// </summary>
		public static void GetXOR( TextRange in1, TextRange in2, out TextRange out1, out TextRange out2 )
		{
			out2 = TextRange.Empty ;
			if( in1.IsEmpty ){
				out1 = in2 ;
				return ;
			}
			if( in2.IsEmpty ){
				out1 = in1 ;
				return ;
			}
			// Strict comparisons, so ranges that only touch are not treated as disjoint here. They
			// fall through to the merge cases below.
			if( in1.End < in2.Begin || in2.End < in1.Begin ){
				out1 = in1 ;
				out2 = in2 ;
				return ;
			}
			// Adjacent ranges are joined into one, such as (0,0)-(0,3) with (0,3)-(0,6) giving
			// (0,0)-(0,6).
			if( in1.End == in2.Begin ){
				out1 = new TextRange( in1.Begin, in2.End ) ;
				return ;
			}
			if( in2.End == in1.Begin ){
				out1 = new TextRange( in2.Begin, in1.End ) ;
				return ;
			}
			// For overlapping or nested ranges, out1 runs between the two begins and out2 between
			// the two ends. (0,0)-(0,10) and (0,3)-(0,5) give (0,0)-(0,3) and (0,5)-(0,10).
			if( in1.Begin < in2.Begin ){
					out1 = new TextRange( in1.Begin, in2.Begin ) ;
			}else{
					out1 = new TextRange( in2.Begin, in1.Begin ) ;
			}
			if( in1.End < in2.End ){
					out2 = new TextRange( in1.End, in2.End ) ;
			}else{
					out2 = new TextRange( in2.End, in1.End ) ;
			}
		}

		public static bool operator == (TextRange l, TextRange r) { return l.Begin == r.Begin && l.End == r.End ; }
		public static bool operator != (TextRange l, TextRange r) { return ! (l==r) ; }

		public static bool operator <  (TextRange l, TextRange r)
		{
			if( l.Begin < r.Begin )    return true ;
			if( l.Begin > r.Begin )    return false ;
			return l.End < r.End ;
		}
		public static bool operator >  (TextRange l, TextRange r) { return r < l ; }
		public static bool operator <= (TextRange l, TextRange r)
		{
			if( l.Begin < r.Begin )    return true ;
			if( l.Begin > r.Begin )    return false ;
			return l.End <= r.End ;
		}
		public static bool operator >= (TextRange l, TextRange r) { return r <= l ; }

		// for TreeMap and Hashtable.
		public override bool Equals( Object obj ) { return obj is TextRange && this == (TextRange)obj ; }
		public override int GetHashCode() { return Begin.GetHashCode() + End.GetHashCode() ; }

		public override string ToString()
		{
			return "{" + Begin + "-" + End + "}" ;
		}
	}

	/// <summary>
	/// The TextRange counterpart built from TextPosEx. Range drops Ext, so two TextRangeEx values
	/// that differ only in Ext give the same Range.
	/// </summary>
	public struct TextRangeEx
	{
		public TextPosEx Begin, End;

		public TextRange Range { get { return new TextRange( Begin.Pos, End.Pos ) ; } }
		public IntRange LineRange { get { return Range.LineRange ; } }

		public bool IsEmpty { get { return Begin >= End ; } }

		public static TextRangeEx Empty { get { return new TextRangeEx( new TextPosEx( 0, 0, 0 ), new TextPosEx( 0, 0, 0 ) ) ; } }
		public static TextRangeEx Null { get { return new TextRangeEx( TextPosEx.Null ) ; } }

		public TextRangeEx( TextPosEx pos ){ Begin = End = pos ; }
		public TextRangeEx( TextPosEx begin, TextPosEx end ){ Begin = begin ; End = end ; }

		public static TextRangeEx Make( TextRange range ) { return new TextRangeEx( TextPosEx.Make( range.Begin ), TextPosEx.Make( range.End ) ) ; }

		public static bool operator ==( TextRangeEx left, TextRangeEx right ) { return left.Begin == right.Begin && left.End == right.End ; }
		public static bool operator !=( TextRangeEx left, TextRangeEx right ) { return !(left==right) ; }
		public override bool Equals( Object obj ) { return obj is TextRangeEx && this==(TextRangeEx)obj ; }
		public override int GetHashCode() { return Begin.GetHashCode() + End.GetHashCode() ; }
		public override string ToString() { return Begin.ToString() + " - " + End.ToString() ; }

		/// <summary>
		/// Same case analysis as TextRange.GetXOR, but compares with Ext as the last ordering key.
		/// </summary>
		public static void GetXOR( TextRangeEx in1, TextRangeEx in2, out TextRangeEx out1, out TextRangeEx out2 )
		{
			out2 = TextRangeEx.Empty ;
			if( in1.IsEmpty ){
				out1 = in2 ;
				return ;
			}
			if( in2.IsEmpty ){
				out1 = in1 ;
				return ;
			}
			if( in1.End < in2.Begin || in2.End < in1.Begin ){
				out1 = in1 ;
				out2 = in2 ;
				return ;
			}
			if( in1.End == in2.Begin ){
				out1 = new TextRangeEx( in1.Begin, in2.End ) ;
				return ;
			}
			if( in2.End == in1.Begin ){
				out1 = new TextRangeEx( in2.Begin, in1.End ) ;
				return ;
			}
			if( in1.Begin < in2.Begin ){
				out1 = new TextRangeEx( in1.Begin, in2.Begin ) ;
			}else{
				out1 = new TextRangeEx( in2.Begin, in1.Begin ) ;
			}
			if( in1.End < in2.End ){
				out2 = new TextRangeEx( in1.End, in2.End ) ;
			}else{
				out2 = new TextRangeEx( in2.End, in1.End ) ;
			}
		}
	}



	public partial class TextItem
	{
		/// <summary>
		/// NotReady means text, layout and the mapping tables are unset. Members marked "Readyのみ"
		/// read them without checking.
		/// </summary>
		private enum Status { NotReady, Ready } ;

		private EventHandler readyTextEvent ;
		private CaretStateChanged_EventHandler caretStateChanged ;
		private NoParamMethod updatePaint ;
		public delegate void CaretStateChanged_EventHandler( CaretState oldCaret, CaretState newCaret ) ;

		private Status status ;

		private TextSource source ;

		//	入力し終えた入力フィルタの出力　テキスト編集時に変更したらnull
		private string[] text ;
		//	行位置リスト　各行の位置（オフセット）を格納　末尾の改行の後が末尾位置　後処理で使いきる
		private int[] originalLineOffsetList ;
		//	入力し終えた入力フィルタの出力と入力（入力→出力）マッピング　終位置は前位置＋１　末尾の改行の位置が改行の位置　後処理で使いきる
		private IntRangeMapping[] inputFilterResult ;
		//	比較フィルタの出力　テキスト編集時にnullリセット
		private WeakReference compareFilterResult ;

		private LayoutManager layout ;

		/// <summary>
		/// caretState is in filtered coordinates and is valid while Ready. caretState_Original
		/// holds the caret in unfiltered coordinates while not Ready, for the next Ready() to map
		/// back.
		/// </summary>
		private CaretState caretState, caretState_Original ;
		private InputFilter inputFilter, compareFilter ;

		//	caretの境界で左右に開いているrange  caretPosは境界より右に配置
		public TextRange CaretLeft, CaretRight ;
		
		/// <summary>
		/// Set by Ready(). It covers reading, filtering, caret restore and LayoutManager
		/// construction.
		/// </summary>
		public TimeSpan processTime ;


		public TextItem( TextSource source ) : this( source, new InputFilter(), new InputFilter() ) {}


		public string Title { get {
			// An explicitly set title overrides the source's title. Assigning null restores the
			// fallback.
			if( title != null )    return title ;
			return source.Title ;
		} set {
			title = value ;
		} }
		private string shortTitle, title ;
		
		public string ShortTitle { get {
			if( shortTitle != null )    return shortTitle ;
			return source.ShortTitle ;
		} set {
			shortTitle = value ;
		} }
		public string FileTitle { get { return source.FileTitle ; } }

		public DateTime ModifyTime { get { return source.ModifyTime ; } }

		public bool IsObsolete { get { return source.IsObsolete ; } }

		public OpenInfo.ItemGroup OpenInfo { get {
			string[] e = null ;
			if( source.FirstEncodingList != null ){
				// Encoding names are written only when FirstEncodingList is set, and they come
				// from TryEncodingList. The raw title field is passed, so only an explicit
				// override is saved, never the source's own title.
				e = AppUtility.Encoding_to_EncodingName( source.TryEncodingList ) ;
			}
			return new OpenInfo.ItemGroup( source.Id, e, inputFilter.Id, compareFilter.Id, title ) ;
		} }

		public string Id { get { return source.Id ; } }

		public string LocalFilePath { get { return source.LocalFilePath ; } }

		public bool IsReady {
			get { return status == Status.Ready ; }
		}
		//	Readyのみ
		public string[] Text {
			get { return text ; }
		}
		//	Readyのみ
		public string[] CompareText {
			// The filtered compare text sits in a WeakReference, so the garbage collector may
			// reclaim it, and the next read recomputes it line by line. When the compare filter is
			// empty, the main text array itself is cached and returned.
			get {
				string [] text ;
				object obj = compareFilterResult.Target ;
				if( obj == null ){
					if( compareFilter.IsEmpty ){
						text = this.text ;
					}else{
						text = new string[ this.text.Length ] ;
						for( int i = 0 ; i < this.text.Length ; i++ ){
							ReplaceRegex.TargetData result = compareFilter.Operate( this.text[ i ] ) ;
							text[ i ] = result.Text ;
						}
					}
					compareFilterResult.Target = text ;
				}else{
					text = (string[])obj ;
				}
				return text ;
			}
		}
		//	Readyのみ
		public int LineCount {
			get{ return text.Length ; }
		}
		//	Readyのみ
		public CaretState CaretState {
			get {
				return caretState ;
			}
			// The caret is clamped to the text only when Ready. A change in Range.Range, which
			// ignores Ext, clears CaretLeft and CaretRight. When the range and CaretIsBegin are
			// both unchanged, the assignment returns without raising the event.
			set {
				CaretState oldValue ;
				lock( this ){
					oldValue = caretState ;
					caretState = value ;
					if( IsReady ){
						FixCaretState() ;
					}
					if( oldValue.Range.Range != caretState.Range.Range ){
						CaretLeft = TextRange.Null ;
						CaretRight = TextRange.Null ;
					}else if( caretState.CaretIsBegin == oldValue.CaretIsBegin ){
						return ;
					}
				} 
				// Raised after the lock is released, so handlers can take the lock again without
				// holding it during the callback. It receives the value as assigned.
				if( caretStateChanged != null )    caretStateChanged( oldValue, value ) ;
			}
		}

		//	Readyのみ
		public TextPos OriginalCaretPos {
			// When Ready, the live caret is mapped back to unfiltered coordinates. Otherwise the
			// saved unfiltered caret is returned, or (0,0) if none was saved.
			get {
				TextPos ret ;
				lock( this ){
					if( IsReady ){
						ret =  ToOriginalTextPos( CaretState.CaretPos.Pos ) ;
					} else {
						if( caretState_Original.IsNull ){
							ret = new TextPos( 0, 0 ) ;
						} else {
							ret = caretState_Original.CaretPos.Pos ;
						}
					}
				}
				return ret ;
			}
			set {
				// Not ready: kept in unfiltered coordinates for the next Ready to map.
				CaretState caret = new CaretState( TextPosEx.Make( value ) ) ;
				lock( this ){
					if( ! IsReady ){
						caretState_Original = caret ;
						return ;
					}
					// Mapping needs the Ready tables, so it stays inside the lock. The assignment
					// goes through the CaretState setter after the lock, which clamps the caret
					// and raises the event.
					caret = FromOriginalCaretState( caret ) ;
				}
				CaretState = caret ;
			}
		}

		public System.Text.Encoding Encoding { get { return source.Encoding ; } }

		public string EncodingName { get {
			// Markers are appended only when FirstEncodingList has more than one entry, or when
			// NextEncodingList is non-empty, checked in that order.
			if( source.Encoding == null )    return "" ;
			string enc = source.Encoding.WebName ;
			if( source.FirstEncodingList != null && source.FirstEncodingList.Length > 1 ) return enc + " ▼" ;
			if( source.NextEncodingList != null && source.NextEncodingList.Length != 0 ) return enc + " ▽" ;
			return enc ;
		} }

		public System.Text.Encoding[] TryEncodingList { get { return source.TryEncodingList ; } }
		public System.Text.Encoding[] FirstEncodingList { get { return source.FirstEncodingList ; } }
		public System.Text.Encoding[] NextEncodingList { get { return source.NextEncodingList ; } }

		//	Readyのみ
		public LayoutManager Layout { get {
			return layout ;
		} }

		public InputFilter InputFilter  { set {
			// Not locked and not applied until the next Ready(). The text that is already loaded
			// keeps the old filter's result.
			inputFilter = value ;
		} }
	
		public InputFilter CompareFilter  { set {
			lock( this ){
				compareFilter = value ;
				// Clears the cached compare text so the next CompareText read runs the new filter.
				compareFilterResult.Target = null ;
			}
		} }

		public TextPosEx LastTextPos { get {
			// End of the last line, with Ext at int.MaxValue so it orders after every other
			// position at that spot.
			return new TextPosEx( text.Length - 1, text[ text.Length - 1 ].Length, int.MaxValue ) ;
		} }

		//	フィルタを処理してReady  未Ready状態から呼んでもよい
		public void Ready()
		{
			// Returns at once if already Ready. Reading, filtering and splitting run before the
			// lock, and only the swap of shared state is locked.
			if( IsReady )    return ;
			
			DateTime time = DateTime.Now ;

			string userInputText = NormalizeLinefeed( source.Text ) ;
			int[] userInputLineOffsetList = MakeLineOffsetList( userInputText ) ;

			ReplaceRegex.TargetData inputResult = inputFilter.Operate( userInputText ) ;
			string[] resultText = SplitLines( inputResult.Text ) ;
			inputFilterResult = inputResult.Mapping.MappingData ;

			lock( this ){
				// With an empty input filter, no offset table is kept. The conversion methods then
				// return positions unchanged.
				if( inputFilter.IsEmpty ){
					originalLineOffsetList = null ;
				}else{
					originalLineOffsetList = userInputLineOffsetList ;
				}
				this.text = resultText ;
				CaretState newCaret ;
				if( caretState_Original.IsNull ){
					newCaret = caretState ;
				}else{
					// Maps a caret saved by Release() or by the OriginalCaretPos setter into the
					// newly filtered text.
					newCaret = FromOriginalCaretState( caretState_Original ) ;
				}
				// Clamping is done here because status is still NotReady, so the CaretState setter
				// below does not call FixCaretState.
				newCaret.Range.Begin = FixTextPos( newCaret.Range.Begin ) ;
				newCaret.Range.End = FixTextPos( newCaret.Range.End ) ;
				if( this.CaretState != newCaret )this.CaretState = newCaret ;
				layout = new LayoutManager( this ) ;
				processTime = DateTime.Now - time;
				layout.UpdatePaint += new NoParamMethod( SendEvent_UpdatePaint ) ;
				// Set only after text, layout and caret are in place, so IsReady never reports a
				// half-built state.
				status = Status.Ready ;
				if( readyTextEvent != null )    readyTextEvent( this, EventArgs.Empty ) ;
			}
			// Raised outside the lock, after the Ready event has fired inside it.
			SendEvent_UpdatePaint() ;
		}

		public void Release()
		{
			lock( this ){
				if( IsReady ){
					// The caret is saved in unfiltered coordinates before the tables it needs are
					// dropped. If not Ready, the saved caret is kept.
					caretState_Original = ToOriginalCaretState( caretState ) ;
				}
				layout = null ;
				text = null ;
				inputFilterResult = null ;
				compareFilterResult.Target = null ;
				originalLineOffsetList = null ;
				status = Status.NotReady ;
			}
		}

		//	return false: 元とかわらず
		public bool SetSourceEncoding( System.Text.Encoding[] tryEncodingList )
		{
			// Array.Equals is reference equality, so the first check matches only the same array
			// instance. The second matches a one-entry list that names the current encoding.
			if( source.TryEncodingList != null ){
				if( source.TryEncodingList.Equals( tryEncodingList ) ){
					//	配列の場合
					return false ;
				}
				if( tryEncodingList.Length == 1 && source.Encoding.Equals( tryEncodingList[ 0 ] ) ){
					//	単文字列の場合
					return false ;
				}
			}

			// Only the source is replaced. Text that is already loaded stays until Release() and
			// Ready() run again.
			TextSource another = source.GetAnotherEncodingSource( tryEncodingList ) ;
			//	ダメ、false
			if( another == null )    return false ;
			source = another ;
			//	うまくいったのでtrue
			return true ;
		}
		
		//	Readyのみ
		public int GetDistance( TextPos basePos, TextPos pos ) { return GetDistance( text, basePos, pos ) ; }
		/// <summary>
		/// Counts characters from basePos to pos, with each line break counted as one. For text
		/// ["ab","cde"], base (0,1) and pos (1,2) give -1 + 3 + 2 = 4. The loop only walks forward,
		/// so for pos on an earlier line the result is just the column difference.
		/// </summary>
		public static int GetDistance( string [] text, TextPos basePos, TextPos pos ) {
			int ret = -basePos.Column ;
			for( int i = basePos.Line ; i < pos.Line ; i++ ){
				ret += text[ i ].Length + 1 ;
			}
			ret += pos.Column ;
			return ret ;
		}

		//	Readyのみ
		public TextPos GetNextTextPos( TextPos basePos, int next ){ return GetNextTextPos( text, basePos, next ) ; }
		public static TextPos GetNextTextPos( string[] text, TextPos basePos, int next ) {
			next += basePos.Column ;
			for( int i = basePos.Line ; i < text.Length ; i++ ){
				if( next <= text[ i ].Length )    return new TextPos( i, next ) ;
				next -= text[ i ].Length + 1 ;
			}
			if( text.Length == 0 )    return new TextPos( 0, 0 ) ;
			return new TextPos( text.Length - 1, text[ text.Length - 1 ].Length ) ;
		}

		//	Readyのみ
		public TextPosEx FixTextPos( TextPosEx pos ) {
			return FixTextPos( pos, text ) ;
		}
		//	Readyのみ
		public TextRangeEx FixTextRange( TextRangeEx range ) {
			return new TextRangeEx(
				FixTextPos( range.Begin ),
				FixTextPos( range.End )
			) ;
		}
		/// <summary>
		/// Clamps a position into the text. A negative line becomes (0,0,0), and a line past the
		/// end becomes the last line at its end. A column past a line's end is clamped and Ext set
		/// to int.MaxValue, so ["ab"] with (3,1,0) becomes (0,2,MaxValue). The text must hold at
		/// least one line, which SplitLines guarantees.
		/// </summary>
		static TextPosEx FixTextPos( TextPosEx pos, string[] text ) {
			if( pos.Line < 0 )    return new TextPosEx( 0, 0, 0 ) ;
			if( pos.Line >= text.Length ){
				pos.Line = text.Length - 1 ;
				pos.Column = int.MaxValue ;
			}
			if( pos.Column > text[ pos.Line ].Length ){
				pos.Column = text[ pos.Line ].Length ;
				pos.Ext = int.MaxValue ;
			}
			return pos ;
		}
		//	Readyのみ
		public IntRange FixLineRange( IntRange range ) {
			// Clamps to the half-open line span [0, text.Length).
			range.Begin = Math.Max( 0, range.Begin ) ;
			range.End = Math.Min( text.Length, range.End ) ;
			return range ;
		}
		//	Readyのみ
		public void FixCaretState() {
			// Clamps the caret in place without raising CaretStateChanged.
			caretState.Range = FixTextRange( caretState.Range ) ;
		}

		//	Readyのみ
		//	「posの位置の文字数」＋「posの文字位置」
		public int ToSingleByteColumn( TextPos pos ) {
			// A line past the end gives 0 rather than throwing.
			if( text.Length <= pos.Line )    return 0 ;
			return TextUtility.GetColumnSize( text[ pos.Line ], 0, pos.Column ) ;
		}

		/// <summary>フィルター後をフィルター前に変換する</summary>
		//	Readyのみ
		public TextPos ToOriginalTextPos( TextPos pos ) {
			if( originalLineOffsetList == null ) {
				return pos ;	//	転送フィルタなし
			}
	
			// Flattens the filtered position into a character offset, counting one per line break
			// to match how SplitLines removed them.
			int position = 0 ;
			for( int i = 0 ; i < pos.Line ; i++ ) {
				position += text[i].Length + 1 ;
			}
			position += pos.Column ;
			position = IntRangeMappingList.DestToSrc( inputFilterResult, position ) ;
			
			// Same lookup as TextPosMaker, on the unfiltered line-start table. For the table
			// [0,4,9] and offset 6, the search gives ~2, so the line is 1 and the column is 6-4 =
			// 2.
			int basePos = Array.BinarySearch( originalLineOffsetList, position ) ;
			if( basePos < 0 ){
				basePos = ~basePos - 1 ;
			}
			return new TextPos( basePos, position - originalLineOffsetList[ basePos ] ) ;
		}
		//	Readyのみ
		public TextPosEx ToOriginalTextPosEx( TextPosEx pos ) {
			// Ext is carried over unchanged, since the filters map only characters.
			return new TextPosEx( ToOriginalTextPos( pos.Pos ), pos.Ext ) ;
		}
		//	Readyのみ
		public TextRangeEx ToOriginalTextRangeEx( TextRangeEx range ) {
			return new TextRangeEx( ToOriginalTextPosEx( range.Begin ), ToOriginalTextPosEx( range.End ) ) ;
		}
		//	Readyのみ
		public CaretState ToOriginalCaretState( CaretState caret ) {
			return new CaretState( caret.CaretIsBegin, ToOriginalTextRangeEx( caret.Range ) ) ;
		}

		/// <summary>フィルター前をフィルター後に変換する</summary>
		//	IsReady確定後に実行可能
		public TextPos FromOriginalTextPos( TextPos pos ) {
			// The reverse of ToOriginalTextPos. It needs text, originalLineOffsetList and
			// inputFilterResult set, which Ready() does before its call.
			if( originalLineOffsetList == null ) {
				//	フィルターが未処理　やだけど
				return pos ;
			}
			int position ;
			// Out-of-range lines clamp: a negative line maps to offset 0, and a line past the
			// table maps to the start of the last unfiltered line.
			if( pos.Line < 0 ){
				position = 0 ;
			}else if( pos.Line < originalLineOffsetList.Length ){
				position = originalLineOffsetList[ pos.Line ] + pos.Column ;
			}else if( originalLineOffsetList.Length != 0 ){
				position = originalLineOffsetList[ originalLineOffsetList.Length - 1 ] ;
			}else{
				position = 0 ;
			}
			position = IntRangeMappingList.SrcToDest( inputFilterResult, position ) ;
			for( int i = 0 ; i < text.Length - 1 ; i++ ) {
				int len = text[i].Length ;
				if( position <= len )    return new TextPos( i, position ) ;
				position -= len + 1 ;
			}
			return new TextPos( text.Length - 1, Math.Min( position, text[ text.Length - 1 ].Length ) ) ;
		}
		//	ReadyかNotReadyかの判定に係わらない
		public TextPosEx FromOriginalTextPosEx( TextPosEx pos ) {
			return new TextPosEx( FromOriginalTextPos( pos.Pos ), pos.Ext ) ;
		}
		//	ReadyかNotReadyかの判定に係わらない
		public TextRangeEx FromOriginalTextRangeEx( TextRangeEx range ) {
			return new TextRangeEx( FromOriginalTextPosEx( range.Begin ), FromOriginalTextPosEx( range.End ) ) ;
		}
		//	ReadyかNotReadyかの判定に係わらない
		public CaretState FromOriginalCaretState( CaretState caret ) {
			return new CaretState( caret.CaretIsBegin, FromOriginalTextRangeEx( caret.Range ) ) ;
		}

		//	リソース(id)を自分が製造したものか調べる
		public bool IsMatchId( string id ) {
			return source.Id == id ;
		}

		public string GetSelectedString()
		{
			// Reads the caret through the property, then uses its Range without Ext. Begin is
			// expected not to lie after End, or Substring throws.
			if( ! IsReady )    return "" ;
			
			CaretState caret = CaretState ;
			TextRangeEx rangeTemp = caret.Range ;
			TextRange range = rangeTemp.Range ;
			// A single-line selection is one substring. Otherwise the parts are joined with "\n",
			// because the stored lines hold no line breaks.
			if( range.Begin.Line == range.End.Line ) {
				return text[ range.Begin.Line ].Substring( range.Begin.Column, range.End.Column - range.Begin.Column ) ;
			}
			//	文字列検索が必要なら、See IndexOf, LastIndexOf
			StringBuilder sb = new StringBuilder() ;
			int i = range.Begin.Line ;
			sb.Append( text[ i ].Substring( range.Begin.Column ) ) ;
			sb.Append( "\n" ) ;
			for( i++ ; i < range.End.Line ; i++ ) {
				sb.Append( text[ i ] ) ;
				sb.Append( "\n" ) ;
			}
			sb.Append( text[i].Substring( 0, range.End.Column ) ) ;
			return sb.ToString() ;
		}
		
		public bool SelectAll()
		{
			// Selects from (0,0) to the end of the last line, with CaretIsBegin set to false. The
			// assignment goes through the CaretState setter, which raises CaretStateChanged.
			if( ! IsReady || text.Length == 0 )    return false ;
			
			int lastLine = text.Length - 1 ;
			CaretState = new CaretState( false, new TextRangeEx( new TextPosEx( 0, 0, 0 ), new TextPosEx( lastLine, text[ lastLine ].Length, 0 ) ) ) ;
			return true ;
		
		}

		public event EventHandler ReadyTextEvent {
			// Synchronized instance accessors lock on this, the same monitor as the lock(this)
			// blocks, so subscribing waits while Ready() or a caret change holds the lock.
			[MethodImpl( MethodImplOptions.Synchronized )]
			add { readyTextEvent += value ; }
			[MethodImpl( MethodImplOptions.Synchronized )]
			remove { readyTextEvent -= value ; }
		}
		public event CaretStateChanged_EventHandler CaretStateChanged {
			[MethodImpl( MethodImplOptions.Synchronized )]
			add { caretStateChanged += value ; }
			[MethodImpl( MethodImplOptions.Synchronized )]
			remove { caretStateChanged -= value ; }
		}
		public event NoParamMethod UpdatePaint {
			[MethodImpl( MethodImplOptions.Synchronized )]
			add { updatePaint += value ; }
			[MethodImpl( MethodImplOptions.Synchronized )]
			remove { updatePaint -= value ; }
		}

		/// <summary>
		/// Hooked to layout.UpdatePaint in Ready(), so repaint requests from the layout reach this
		/// item's subscribers.
		/// </summary>
		private void SendEvent_UpdatePaint(){
			if( updatePaint != null )    updatePaint() ;
		}

		static private string NormalizeLinefeed( string text )
		{
			// "\r\n" must be replaced first. Otherwise "a\r\nb" would become "a\n\nb", adding an
			// empty line.
			text = text.Replace( "\r\n", "\n" ) ;
			text = text.Replace( "\r", "\n" ) ;
			return text ;
		}

		//	改行を削除しつつ行に分けて、string配列でreturn
		static string[] SplitLines( string text )
		{
			// Always returns at least one element: "" gives [""], and "a\nb\n" gives ["a","b",""].
			// So a text that ends with a break has a final empty line.
			ArrayList al = new ArrayList() ;
			int j = 0 ;
			for( int i = 0 ; i < text.Length ; i++ ) {
				if( text[ i ] == '\n' ) {
					al.Add( text.Substring( j, i - j ) ) ;
					j = i + 1 ;
				}
			}
			al.Add( text.Substring( j, text.Length - j ) ) ;

			return (string[])al.ToArray( typeof( string ) ) ;
		}

		/// <summary>
		/// Line-start offsets without the trailing length entry that TextPosMaker adds. "ab\ncd"
		/// gives [0,3].
		/// </summary>
		static int[] MakeLineOffsetList( string text )
		{
			ArrayList al = new ArrayList() ;
			al.Add( 0 ) ;
			for( int i = 0 ; i < text.Length ; i++ ) {
				if( text[ i ] == '\n' )    al.Add( i + 1 ) ;
			}
			return (int[])al.ToArray( typeof( int ) ) ;
		}

	}

}
