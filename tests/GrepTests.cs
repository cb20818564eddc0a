/*
 * Checks the grep program end to end by running the built assembly under Mono in a fresh temporary
 * folder and comparing the lines it prints, plus two direct calls to the Grep class. Each test
 * instance builds its own set of files in the constructor, and Dispose deletes them. The
 * process-wide current folder is shared state: the in-process test sets it, and Dispose moves it
 * out before deleting.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace grep.Tests
{
	/// <summary>
	/// One test a job of jobs.md. Grep changes the process-wide current folder, so these tests stay in
	/// one class and do not run in parallel.
	/// </summary>
	public class GrepTests : IDisposable
	{
		/// <summary>
		/// A new GUID per instance gives every test its own folder, so files one test writes never
		/// reach another.
		/// </summary>
		private readonly string dir = Path.Combine(Path.GetTempPath(), "grep-test-" + Guid.NewGuid().ToString("N"));
		/// <summary>
		/// Used to write the Japanese fixtures and to read redirected output, since grep reads
		/// files and writes redirected results in Shift-JIS.
		/// </summary>
		private static readonly Encoding ShiftJis = Encoding.GetEncoding("Shift-jis");

		public GrepTests()
		{
			// Creating sub/deep also creates sub; case and depth vary across the files so that -i
			// and -r change the results.
			Directory.CreateDirectory(Path.Combine(dir, "sub", "deep"));
			File.WriteAllText(Path.Combine(dir, "a.txt"), "abc one\nxyz two\nABC three\n");
			File.WriteAllText(Path.Combine(dir, "b.log"), "no match\nabcdef\n");
			File.WriteAllText(Path.Combine(dir, "sub", "c.txt"), "sub abc\n");
			File.WriteAllText(Path.Combine(dir, "sub", "deep", "d.txt"), "deep ABC\n");
		}

		public void Dispose()
		{
			// Moved out first so the current folder is not the one being deleted.
			Environment.CurrentDirectory = Path.GetTempPath();
			Directory.Delete(dir, true);
		}

		/// <summary>Runs the built grep.exe under Mono in the test folder and returns what it prints.</summary>
		private string[] Run(params string[] args)
		{
			// Each argument is wrapped in quotes so an empty pattern still arrives as an argument.
			ProcessStartInfo psi = new ProcessStartInfo("mono",
				"\"" + typeof(Grep).Assembly.Location + "\" " + string.Join(" ", args.Select(a => "\"" + a + "\"")));
			psi.WorkingDirectory = dir;
			psi.UseShellExecute = false;
			psi.RedirectStandardOutput = true;
			psi.StandardOutputEncoding = Encoding.UTF8;
			using (Process p = Process.Start(psi))
			{
				string output = p.StandardOutput.ReadToEnd();
				// Reading stdout to the end before waiting keeps a full pipe from blocking the
				// child.
				p.WaitForExit();
				// Dropping empty entries removes the piece after the last newline, so no output
				// gives an empty array.
				return output.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
			}
		}

		[Fact]
		public void TooFewArgumentsPrintTheUsage()
		{
			// Only the first two usage lines are checked; each call has fewer than two non-option
			// arguments.
			Assert.Equal(new[] { "Parameter error", " Usage : " }, Run().Take(2));
			Assert.Equal(new[] { "Parameter error", " Usage : " }, Run("abc").Take(2));
			Assert.Equal(new[] { "Parameter error", " Usage : " }, Run("-i", "abc").Take(2));
		}

		[Fact]
		public void SearchesTheFilesThatMatchTheWildcard()
		{
			Assert.Equal(new[] { "a.txt(1): abc one" }, Run("abc", "*.txt"));
			Assert.Equal(new[] { "a.txt(1): abc one", "a.txt(2): xyz two", "a.txt(3): ABC three" }, Run("", "a.txt"));
		}

		[Fact]
		public void OptionIIgnoresCase()
		{
			Assert.Equal(new[] { "a.txt(1): abc one", "a.txt(3): ABC three" }, Run("-i", "abc", "*.txt"));
		}

		[Fact]
		public void OptionCPrintsTheCount()
		{
			Assert.Equal(new[] { "2" }, Run("-c", "abc", "*"));
		}

		[Fact]
		public void OptionNLeavesOutLineNumbers()
		{
			Assert.Equal(new[] { "a.txt: abc one" }, Run("-n", "abc", "a.txt"));
		}

		[Fact]
		public void OptionVPrintsTheLinesWithoutThePattern()
		{
			Assert.Equal(new[] { "a.txt(2): xyz two", "a.txt(3): ABC three" }, Run("-v", "abc", "a.txt"));
		}

		[Fact]
		public void OptionPPrintsTheFileNameOnly()
		{
			Assert.Equal(new[] { "c.txt(1): sub abc", "a.txt(1): abc one" }, Run("-rp", "abc", "*.txt"));
		}

		[Fact]
		public void OptionFPrintsTheFullPath()
		{
			Assert.Equal(new[] { Path.Combine(dir, "a.txt") + "(1): abc one" }, Run("-f", "abc", "a.txt"));
		}

		[Fact]
		public void OptionRSearchesSubfoldersFirst()
		{
			// Deepest folder first, then sub, then the starting folder.
			Assert.Equal(new[] { "sub/deep/d.txt(1): deep ABC", "sub/c.txt(1): sub abc", "a.txt(1): abc one", "a.txt(3): ABC three" },
				Run("-ri", "abc", "*.txt"));
		}

		[Fact]
		public void AFolderInTheFileArgumentIsSearched()
		{
			// A backslash works as the folder separator, and only the file name is printed.
			Assert.Equal(new[] { "c.txt(1): sub abc" }, Run("abc", @"sub\*.txt"));
			Assert.Equal(new[] { "c.txt(1): sub abc" }, Run("-i", "ABC", @"sub\c.txt"));
		}

		[Fact]
		public void RedirectWritesTheResultsToAFileInShiftJis()
		{
			File.WriteAllText(Path.Combine(dir, "out.txt"), "old\nold\n");
			// The two "old" lines are replaced, not appended to, and nothing reaches stdout.
			Assert.Empty(Run("abc", "a.txt", ">out.txt"));
			Assert.Equal(new[] { "a.txt(1): abc one" }, File.ReadAllLines(Path.Combine(dir, "out.txt"), ShiftJis));

			File.WriteAllText(Path.Combine(dir, "j.txt"), "日本語\n", ShiftJis);
			Assert.Empty(Run("-n", "日本", "j.txt", ">", "out2.txt"));
			Assert.Equal(new[] { "j.txt: 日本語" }, File.ReadAllLines(Path.Combine(dir, "out2.txt"), ShiftJis));
		}

		[Fact]
		public void FilesAreReadAsShiftJis()
		{
			File.WriteAllText(Path.Combine(dir, "j.txt"), "日本語の行\n", ShiftJis);
			Assert.Equal(new[] { "j.txt(1): 日本語の行" }, Run("日本", "j.txt"));
		}

		[Fact]
		public void AThirdArgumentThatIsNoRedirectIsAnError()
		{
			Assert.Equal(new[] { "a.txt(1): abc one", "パラメータが多すぎます" }, Run("abc", "a.txt", "extra"));
		}

		[Fact]
		public void AnInvalidPatternPrintsItsMessage()
		{
			// The message comes from the same runtime's Regex, so the test does not depend on its
			// wording.
			ArgumentException e = Assert.ThrowsAny<ArgumentException>(() => new System.Text.RegularExpressions.Regex("["));
			Assert.Equal(new[] { e.Message }, Run("[", "a.txt"));
		}

		[Fact]
		public void TheClassGrepReturnsTheResultLines()
		{
			Environment.CurrentDirectory = dir;
			Assert.Equal(new object[] { "a.txt(1): abc one" }, new Grep().Go(dir, "abc", "*.txt").ToArray());
			// With -rc one total over all folders.
			Assert.Equal(new object[] { "2" }, new Grep(dir, "abc", "*.txt").Go("rc").ToArray());
		}
	}
}
