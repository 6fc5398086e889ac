using System;
using System.Diagnostics;
using System.IO;
using NUnit.Framework;
using SeldaDor.Svn;
using SeldaDor.Text;

namespace Belrovik.Tests
{
	// A repository made with svnadmin in a folder whose name holds a space: f.txt is committed as
	// r1-r3, copied to g.txt in r4, and r5 changes only other.txt.
	public class SvnTests
	{
		string dir, wc, url;
		DateTime before, after;

		static void Run(string exe, string args, string cwd)
		{
			ProcessStartInfo info = new ProcessStartInfo(exe, args);
			info.UseShellExecute = false;
			info.WorkingDirectory = cwd;
			using (Process p = Process.Start(info)) {
				p.WaitForExit();
				Assert.AreEqual(0, p.ExitCode, exe + " " + args);
			}
		}

		[OneTimeSetUp]
		public void MakeRepository()
		{
			dir = Path.Combine(Path.GetTempPath(), "svn test " + Guid.NewGuid().ToString("N"));
			wc = Path.Combine(dir, "w c");
			Directory.CreateDirectory(dir);
			Run("svnadmin", "create repo", dir);
			url = new Uri(Path.Combine(dir, "repo")).AbsoluteUri;
			before = DateTime.UtcNow.AddSeconds(-1);
			Run("svn", "checkout -q " + url + " \"w c\"", dir);
			File.WriteAllText(Path.Combine(wc, "f.txt"), "a\n");
			Run("svn", "add -q f.txt", wc);
			Run("svn", "commit -q -m r1", wc);
			File.WriteAllText(Path.Combine(wc, "f.txt"), "a\nb\n");
			Run("svn", "commit -q -m r2", wc);
			File.WriteAllText(Path.Combine(wc, "f.txt"), "a\nb\nc\n");
			Run("svn", "commit -q -m r3", wc);
			Run("svn", "copy -q f.txt g.txt", wc);
			Run("svn", "commit -q -m r4", wc);
			File.WriteAllText(Path.Combine(wc, "other.txt"), "x\n");
			Run("svn", "add -q other.txt", wc);
			Run("svn", "commit -q -m r5", wc);
			Run("svn", "update -q", wc);
			after = DateTime.UtcNow.AddSeconds(1);
		}

		[OneTimeTearDown]
		public void RemoveRepository()
		{
			Directory.Delete(dir, true);
		}

		static string Revisions(SvnWrapper.SvnItem[] items)
		{
			string s = "";
			foreach (SvnWrapper.SvnItem item in items) s += item.Revision + " ";
			return s.Trim();
		}

		[Test]
		public void EnumRevisionGivesRevisionsNewestFirstWithTimes()
		{
			SvnWrapper.SvnItem[] byPath = new SvnWrapper().EnumRevision(Path.Combine(wc, "f.txt"), "HEAD:1");
			SvnWrapper.SvnItem[] byUrl = new SvnWrapper().EnumRevision(url + "/f.txt", "HEAD:1");
			Assert.AreEqual("3 2 1", Revisions(byPath));
			Assert.AreEqual("3 2 1", Revisions(byUrl));
			Assert.AreEqual(url + "/f.txt", byPath[0].Uri.AbsoluteUri);
			for (int i = 0; i < byPath.Length; i++) {
				Assert.AreEqual(byUrl[i].CommitTime, byPath[i].CommitTime);
				Assert.That(byPath[i].CommitTime, Is.InRange(before, after));
				if (i > 0) Assert.That(byPath[i].CommitTime, Is.LessThanOrEqualTo(byPath[i - 1].CommitTime));
			}
		}

		[Test]
		public void CopiedFileFollowsItsSource()
		{
			SvnWrapper.SvnItem[] items = new SvnWrapper().EnumRevision(Path.Combine(wc, "g.txt"), "HEAD:1");
			Assert.AreEqual("4 3 2 1", Revisions(items));
			TextSource_Svn source = new TextSource_Svn(items[2]);
			Assert.AreEqual("a\nb\n", source.Text);
			Assert.AreEqual("r2 g.txt", source.ShortTitle);
			// A copy not yet committed is read from its copy source.
			Run("svn", "copy -q f.txt h.txt", wc);
			items = new SvnWrapper().EnumRevision(Path.Combine(wc, "h.txt"), "HEAD:1");
			Assert.AreEqual("3 2 1", Revisions(items));
			Assert.AreEqual(url + "/f.txt", items[0].Uri.AbsoluteUri);
		}

		[Test]
		public void RangeWithoutChangeAndUnversionedPathGiveNoItems()
		{
			Assert.AreEqual(0, new SvnWrapper().EnumRevision(Path.Combine(wc, "f.txt"), "5:4").Length);
			string unversioned = Path.Combine(dir, "plain.txt");
			File.WriteAllText(unversioned, "p\n");
			Assert.AreEqual(0, new SvnWrapper().EnumRevision(unversioned, "HEAD").Length);
		}
	}
}
