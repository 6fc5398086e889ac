/*
 * Runs the svn command-line client as a child process and turns its output into revision lists,
 * file text and info records. GetProcess builds the argument string, quoting the path and revision
 * through QuoteArgument, and redirects only standard output. EnumRevision first calls GetInfo to
 * resolve the path to a repository URL or copy source. It then runs log --xml -v and parses the
 * output with SvnLog. GetFile runs cat for one SvnItem. The static defaults are read in the
 * constructor, so changing them affects only wrappers created afterwards.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using _System = System;

namespace SeldaDor.Svn
{
	/// <summary>
	/// Subversion のラッパーです。
	/// </summary>
	public class SvnWrapper
	{
		/// <summary>既定の svn.exe のパス名</summary>
		public static string DefaultSvnPath = "svn";

		/// <summary>既定の svn log のエンコーディング名</summary>
		public static string DefaultSvnLogEncoding = "";

		/// <summary>svn.exe のパス名。</summary>
		public string SvnPath;

		/// <summary>svn log のエンコーディング。不明な場合は null。</summary>
		public Encoding SvnLogEncoding = null;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public SvnWrapper()
		{
			// An empty DefaultSvnLogEncoding leaves SvnLogEncoding null, which lets SvnLog's XML
			// reader detect the encoding. A name that Encoding.GetEncoding does not know throws
			// here.
			SvnPath = DefaultSvnPath;

			if(DefaultSvnLogEncoding.Length > 0){
				SvnLogEncoding = Encoding.GetEncoding(DefaultSvnLogEncoding);
			}
		}

		/// <summary>
		/// 指定されたリビジョン以前に存在した指定パスのリビジョンを、リビジョンの新しい順に配列で返す。
		/// ローカルパスの場合、SVNサーバにアクセスするので、非常に遅い。
		/// </summary>
		public SvnItem[] EnumRevision(string path, string revision)
		{
			SvnInfo svninfo;
			Uri uri;

			svninfo = GetInfo(path);

			// A null URL means svn info printed no URL line, so path itself is parsed as a URI.
			// This throws if path is not an absolute URI.
			if(svninfo.URL == null){
				//管理されていません
				uri = new Uri(path);
			}
			else{
				//管理されています
				if(svninfo.Revision == 0)	//コミットされていない状態
					return new SvnItem[0];

				// For a copied file the log is requested for the copy source URL, and each
				// returned SvnItem points at that URL.
				if(svninfo.CopiedFromURL == null){
					uri = svninfo.URL;
				}
				else{
					uri  = svninfo.CopiedFromURL;
					path = svninfo.CopiedFromURL.ToString();
				}
			}

			Process process;
			// revision becomes the -r argument exactly as given.
			process = GetProcess("log --xml -v", path, revision);

			SvnLog log;
			// Any parse failure, including empty output, yields an empty array. The finally block
			// closes the process on both paths.
			try{
				log = new SvnLog(process.StandardOutput.BaseStream, SvnLogEncoding);
			}
			catch{
				return new SvnItem[0];	//log で 外のリビジョンをエラーにしてるかも
			}
			finally{
				process.Close();
			}
			// Sorting here gives the returned array its newest-first order.
			log.SortByNew();

			SvnItem[] items;
			items = new SvnItem[log.LogEntryList.Length];
			// Every item gets the same uri. Only the revision and the UTC commit time differ per
			// entry.
			for(int i=0; i<items.Length; i++){
				items[i].Uri        = uri;
				items[i].Revision   = log.LogEntryList[i].Revision;
				items[i].CommitTime = log.LogEntryList[i].Date;
			}

			return items;
		}
		/// <summary>指定したファイルの内容を取得する。</summary>
		public string GetFile(SvnItem item)
		{
			Process process;
			// The whole of standard output is read before Close, so the full file text at that
			// revision is returned.
			process = GetProcess("cat", item.Uri.AbsoluteUri, item.Revision.ToString());

			StreamReader reader;
			reader = process.StandardOutput;
			string text;
			text = reader.ReadToEnd();

			process.Close();
			return text;
		}
		/// <summary>指定したファイルの情報を取得する。</summary>
		public SvnInfo GetInfo(string path)
		{
			Process process;
			process = GetProcess("info", path, null);

			string[] pathNl, urlNl, revNl, copypathNl, copyrevNl;

			// Each label is listed in English and Japanese forms, so output in either client
			// language is recognised.
			pathNl     = new string[]{ "Path: ", "パス: " };
			urlNl      = new string[]{ "URL: " };
			revNl      = new string[]{ "Revision: ", "リビジョン: " };
			copypathNl = new string[]{ "Copied From URL: ", "コピー元の URL: " };
			copyrevNl  = new string[]{ "Copied From Rev: ", "コピー元のリビジョン: " };



			SvnInfo result;
			result = new SvnInfo();
			// -1 marks a revision line that never appeared. URL and CopiedFromURL stay null when
			// their lines are absent.
			result.CopiedFromRevision = -1;
			result.Revision = -1;

			while(true){
				string text;
				text = process.StandardOutput.ReadLine();
				// A null line while the process is still running triggers a 50 ms sleep and a
				// retry. After the process exits, one more ReadLine decides whether output has
				// really ended.
				if(text == null){
					if(process.HasExited){
						text = process.StandardOutput.ReadLine();
						if(text == null){
							break;
						}
					}
					else{
						//わざとウェイト
						System.Threading.Thread.Sleep(50);
						continue;
					}
				}

				// Every line is tested against every label, and a later matching line overwrites
				// an earlier value.
				for(int i=0; i<pathNl.Length; i++){
					if(text.StartsWith(pathNl[i]))
						result.Path = text.Substring(pathNl[i].Length);
				}
				for(int i=0; i<urlNl.Length; i++){
					if(text.StartsWith(urlNl[i]))
						result.URL  = new Uri(text.Substring(urlNl[i].Length));
				}
				for(int i=0; i<copypathNl.Length; i++){
					if(text.StartsWith(copypathNl[i]))
						result.CopiedFromURL  = new Uri(text.Substring(copypathNl[i].Length));
				}
				for(int i=0; i<revNl.Length; i++){
					// Revision text that is not numeric is ignored, which keeps the -1 default.
					try{
						if(text.StartsWith(revNl[i]))
							result.Revision = Convert.ToInt32(text.Substring(revNl[i].Length));
					}
					catch{
					}
				}
				for(int i=0; i<copyrevNl.Length; i++){
					try{
						if(text.StartsWith(copyrevNl[i]))
							result.CopiedFromRevision = Convert.ToInt32(text.Substring(copyrevNl[i].Length));
					}
					catch{
					}
				}
			}

			process.Close();
			return result;
		}

		private Process GetProcess(string cmd, string path, string revision)
		{
			Process process;
			process = new Process();

			// UseShellExecute must be false for output redirection. Standard error is not
			// redirected, so svn's error text never reaches the caller.
			process.StartInfo.FileName               = SvnPath;
			process.StartInfo.CreateNoWindow         = true;
			process.StartInfo.ErrorDialog            = false;
			process.StartInfo.RedirectStandardError  = false;
			process.StartInfo.RedirectStandardOutput = true;
			process.StartInfo.RedirectStandardInput  = false;
			process.StartInfo.UseShellExecute        = false;
			process.StartInfo.Verb                   = "";
			process.StartInfo.WindowStyle            = ProcessWindowStyle.Hidden;

			{
				// Example: cmd cat, path C:\a b and revision 5 give cat "C:\a b" -r "5".
				string arguments = "";
				arguments += cmd;
				arguments += " " + QuoteArgument(path);
				if(revision != null){
					arguments += " -r " + QuoteArgument(revision);
				}

				process.StartInfo.Arguments = arguments;
			}

			try{
				// A Win32Exception, such as when SvnPath cannot be launched, is rewrapped with a
				// Japanese message and kept as the inner exception.
				process.Start();
			}
			catch(_System.ComponentModel.Win32Exception x){
				throw new _System.Exception("svn.exeの実行に失敗しました。\n\n詳細情報:\n" + x.Message, x);
			}

			// The caller owns the started process and must Close it.
			return process;
		}

		/// <summary>コマンド引数として安全に渡せるように引用符で囲む</summary>
		private static string QuoteArgument(string value)
		{
			// A null value becomes an empty quoted argument.
			if(value == null)
				value = "";

			StringBuilder builder = new StringBuilder("\"");
			int backslashes = 0;
			// Backslashes are held back until the next character is known. Before a quote they are
			// doubled plus one more, which escapes the quote. Before any other character they are
			// emitted unchanged.
			foreach(char c in value){
				if(c == '\\'){
					backslashes++;
					continue;
				}
				if(c == '"')
					builder.Append('\\', backslashes * 2 + 1);
				else
					builder.Append('\\', backslashes);
				builder.Append(c);
				backslashes = 0;
			}
			// Trailing backslashes are doubled so they cannot escape the closing quote. For
			// example, a\ becomes "a\\".
			builder.Append('\\', backslashes * 2);
			builder.Append('"');
			return builder.ToString();
		}

		/// <summary>
		/// svn info の返す情報
		/// </summary>
		public struct SvnInfo
		{
			/// <summary>ファイルのパス</summary>
			public string	Path;
			/// <summary>ファイルに管理されている URL</summary>
			public Uri		URL;
			/// <summary>ファイルの最終リビジョン。
			/// SVNサーバーにアクセスしていない場合は -1。</summary>
			public int		Revision;
			/// <summary>ファイルのコピー元の URL。
			/// コピーが行われていなければ、null</summary>
			public Uri		CopiedFromURL;
			/// <summary>ファイルのコピー元のリビジョン。
			/// コピーが行われていなければ、-1</summary>
			public int		CopiedFromRevision;
		}
		/// <summary>
		/// EnumRevision メソッドが返すファイルの情報
		/// </summary>
		public struct SvnItem
		{
			/// <summary>URI</summary>
			public Uri		Uri;
			/// <summary>リビジョン</summary>
			public int		Revision;
			/// <summary>日付</summary>
			public DateTime	CommitTime;
		}
	}
}
