/*
 * Parses the XML printed by svn log --xml -v into an array of revision entries. The constructor
 * skips to the root element and ReadLog builds one LogEntry per child element. Each LogEntry reads
 * its own attributes and children, and builds PathItem values for the paths element. Each reader
 * advances the shared XmlReader past what it consumed, so the enclosing loop can continue. A wrong
 * element name, a missing required attribute or input that ends early throws a bare Exception.
 * SortByNew can then reorder the entries in place, and LogEntryList exposes the array.
 */
using System;
using System.Collections;
using _System = System;
using System.Text;
using System.Xml;
using System.IO;


namespace SeldaDor.Svn
{
	/// <summary>
	/// SvnLog は、Subversion のログを保持するクラスです。
	/// </summary>
	public class SvnLog
	{
		/// <summary>リビジョン情報のリスト</summary>
		private LogEntry[] entryList;


		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="stream">Subversion が出力した XML を流すストリーム</param>
		/// <param name="encoding">ストリームの文字コード</param>
		public SvnLog(Stream stream, Encoding encoding)
		{
			// With a null encoding the XmlTextReader detects the encoding from the stream itself.
			// Otherwise a StreamReader forces the given encoding.
			XmlTextReader reader;

			//XmlReader を作る
			if(encoding == null)
				reader = new XmlTextReader(stream);
			else
				reader = new XmlTextReader(new StreamReader(stream, encoding));

			//各要素を取得する
			while(reader.Read()){
				// Only the first element, the root, goes to ReadLog, and the XML declaration and
				// whitespace before it are skipped. A stream with no element at all leaves
				// entryList null.
				if(reader.NodeType == XmlNodeType.Element){
					entryList = ReadLog(reader);
					break;
				}
			}
		}
		/// <summary>log 要素を読み込む</summary>
		private static LogEntry[] ReadLog(XmlReader reader)
		{
			// Any root name other than log is rejected. EnumRevision catches such exceptions and
			// returns an empty result.
			if(reader.Name != "log")
				throw new Exception();

			ArrayList entryList;
			entryList = new ArrayList();

			// Each child element becomes a LogEntry, whose constructor consumes the element
			// through its end tag.
			while(reader.Read()){
				switch(reader.NodeType){
					case XmlNodeType.Element:
						entryList.Add(new LogEntry(reader));
						break;
					case XmlNodeType.EndElement:
						// An empty log element yields a zero-length LogEntry array rather than
						// null.
						return (LogEntry[])entryList.ToArray(typeof(LogEntry));
				}
			}

			// Input ended before the log end tag, which means the output was truncated.
			throw new Exception();
		}


		/// <summary>リビジョンの種類</summary>
		public enum Action
		{
			/// <summary>追加された</summary>
			Add,
			/// <summary>変更された</summary>
			Modify,
			/// <summary>削除された</summary>
			Delete,
			/// <summary>置き換えられた</summary>
			Replace
		}

		/// <summary>path 要素</summary>
		public struct PathItem
		{
			/// <summary>Action プロパティの値</summary>
			public Action Action;
			/// <summary>path 要素のテキスト</summary>
			public string Path;
			/// <summary>copyfrom-path プロパティの値</summary>
			public string CopyFrom_Path;
			/// <summary>copyfrom-rev プロパティの値</summary>
			public int    CopyFrom_Revision;

			/// <summary>
			/// コンストラクタ
			/// </summary>
			/// <param name="reader">読み取り元の XmlReader</param>
			public PathItem(XmlReader reader)
			{
				// The reader must be on a path element. The copy attributes are optional and
				// default to null and -1, but action is mandatory.
				if(reader.Name != "path")
					throw new Exception();

				if(reader.MoveToAttribute("copyfrom-path")){
					CopyFrom_Path = reader.Value;
				}
				else{
					CopyFrom_Path = null;
				}

				if(reader.MoveToAttribute("copyfrom-rev")){
					CopyFrom_Revision = _System.Xml.XmlConvert.ToInt32(reader.Value);
				}
				else{
					CopyFrom_Revision = -1;
				}

				if(reader.MoveToAttribute("action")){
					// The letters A, M, D and R map onto the Action enum. Any other letter, or a
					// missing action attribute, throws.
					switch(string.Intern(reader.Value)){
						case "A":
							Action = Action.Add;
							break;
						case "M":
							Action = Action.Modify;
							break;
						case "D":
							Action = Action.Delete;
							break;
						case "R":
							Action = Action.Replace;
							break;
						default:
							throw new Exception();
					}
				}
				else{
					throw new Exception();
				}

				//テキストを取得する
				reader.MoveToElement();
				// MoveToElement returns from the last attribute to the element so that
				// ReadInnerXml reads its text. ReadInnerXml then leaves the reader after the path
				// end tag.
				Path = reader.ReadInnerXml();
			}
		}

		/// <summary>logentry 要素</summary>
		public struct LogEntry
		{
			/// <summary>revision プロパティの値</summary>
			public int			Revision;

			/// <summary>author 要素のテキスト</summary>
			public string		Author;
			/// <summary>date 要素のテキスト</summary>
			public DateTime		Date;
			/// <summary>paths 要素を読み込んだ結果</summary>
			public PathItem[]	Paths;
			/// <summary>msg 要素のテキスト</summary>
			public string		Message;

			/// <summary>
			/// コンストラクタ
			/// </summary>
			/// <param name="reader">読み取り元の XmlReader</param>
			public LogEntry(XmlReader reader)
			{
				// revision is the only required attribute. The other fields get defaults first, so
				// an entry without author, date, paths or msg still constructs.
				if(reader.Name != "logentry")
					throw new Exception();

				if(reader.MoveToAttribute("revision")){
					Revision = _System.Xml.XmlConvert.ToInt32(reader.Value);
				}
				else{
					throw new Exception();
				}

				Author  = "";
				Date    = DateTime.MinValue;
				Paths   = null;
				Message = "";

				// Child elements are dispatched by name, and elements with any other name are
				// passed over by the next Read.
				while(reader.Read()){
					switch(reader.NodeType){
						case XmlNodeType.Element:
							switch(string.Intern(reader.Name)){
								case "author":
									Author = reader.ReadInnerXml();
									break;
								case "date":{
									DateTime date;
									// The text is parsed as an XML dateTime and converted to UTC,
									// so Date holds UTC whatever offset the text carried.
									date = _System.Xml.XmlConvert.ToDateTime(reader.ReadInnerXml());
									Date = date.ToUniversalTime();
									break;
								}
								case "paths":
									Paths = ReadPaths(reader);
									break;
								case "msg":
									Message = reader.ReadInnerXml();
									break;
							}
							break;
						// author, date and msg are consumed by ReadInnerXml and paths by
						// ReadPaths, so the first EndElement seen here is the logentry end tag.
						// The extra Read steps past it.
						case XmlNodeType.EndElement:
							reader.Read();
							return;
					}
				}

				throw new Exception();
			}

			/// <summary>
			/// Builds a PathItem from each child element of paths. The first EndElement met is the
			/// paths end tag, which is stepped over before returning.
			/// </summary>
			private static PathItem[] ReadPaths(XmlReader reader)
			{
				ArrayList list;
				list = new ArrayList();

				while(reader.Read()){
					switch(reader.NodeType){
						case XmlNodeType.Element:
							list.Add(new PathItem(reader));
							break;
						case XmlNodeType.EndElement:
							reader.Read();
							return (PathItem[])(list.ToArray(typeof(PathItem)));
					}
				}

				throw new Exception();
			}
			/// <summary>指定された path を取得する。
			/// このリビジョンが影響を与えていない場合は空文字。
			/// コピーが行われていた場合はリネーム前の path を返す。</summary>
			public string GetFromPath(string path)
			{
				// Finds the changed path that occurs earliest inside path and ends at a segment
				// boundary, then swaps in its copy source if there is one. Paths must be non-null
				// here. Example: path /trunk/b/x.cs against entry /trunk/b copied from /trunk/a
				// gives j = 0 and k = 8, where path[8] is '/'. The result is /trunk/a/x.cs.
				int index = -1;
				int top   = int.MaxValue;
				for(int i=0; i<Paths.Length; i++){
					int j = path.IndexOf(Paths[i].Path);
					if(j != -1 && j < top){
						// An entry without a copy source is considered only if it reaches the end
						// of path. A copied entry may also match a directory prefix.
						if(j + Paths[i].Path.Length >= path.Length || Paths[i].CopyFrom_Path != null){
							int k = j + Paths[i].Path.Length;
							// k is the index just past the match. Requiring the end of path or a
							// '/' there stops /trunk/b from matching /trunk/bar.
							if(k == path.Length || path[k] == '/'){
								index = i;
								top = j;
							}
						}
					}
				}

				// If no entry matched, or the match has no copy source, path is returned
				// unchanged.
				if(index != -1 && Paths[index].CopyFrom_Path != null){
					return path.Substring(0, top)
						+ Paths[index].CopyFrom_Path
						+ path.Substring(top + Paths[index].Path.Length);
				}
				else{
					return path;
				}
			}
		}


		/// <summary>
		/// リビジョンの新しい順にソートします。
		/// </summary>
		public void SortByNew()
		{
			// Sorts the array in place, so LogEntryList shows the new order afterwards.
			Array.Sort(entryList, new CompByNew());
		}
		class CompByNew : IComparer
		{
			public int Compare(object x, object y)
			{
				LogEntry i = (LogEntry) x;
				LogEntry j = (LogEntry) y;

				// The operands are swapped, so the order is descending. For revisions 3 and 7,
				// 7.CompareTo(3) is positive and 3 sorts after 7.
				return j.Revision.CompareTo(i.Revision);
			}
		}

		/// <summary>
		/// logentry のリストを取得します。
		/// </summary>
		public LogEntry[] LogEntryList
		{
			get{ return entryList; }
		}
	}
}
