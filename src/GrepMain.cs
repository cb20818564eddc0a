/*
 * Reads an optional option string, a pattern and a file spec from the command line, runs a Grep
 * search, and writes its lines to the console or, after a ">" token, to a Shift-JIS file. Any
 * folder part of the file spec becomes the current directory before Grep is built. Too few
 * arguments print the usage text.
 */
using System;

namespace grep
{
	class GrepMain
	{
		[STAThread]
		static void Main(string[] args)
		{
			GrepMain gm = new GrepMain();
			gm.Run();
		}

		private void Run()
		{
			string sFilter = "";

			// GetCommandLineArgs keeps the program name at index 0, so the first user argument is
			// at index 1.
			string[] commands = Environment.GetCommandLineArgs();

			// Fewer than two arguments after the program name, or fewer than three after an option,
			// fall through to the usage text.
			if(commands.Length > 3 || (commands.Length > 2 && !commands[1].StartsWith("-")))
			{
				Grep grep;
				//オプション有り
				if(commands[1].StartsWith("-"))
				{
					sFilter = commands[3];
					//ファイル指定部分にフルパス指定
					if(commands[3].IndexOf(@"\") >= 0)
					{
						// For "C:\src\*.cs" the folder "C:\src" becomes the current directory and
						// "*.cs" the filter, and Grep then strips that folder from output paths.
						Environment.CurrentDirectory = commands[3].Substring(0,commands[3].LastIndexOf(@"\"));
						sFilter = commands[3].Substring(commands[3].LastIndexOf(@"\")+1);
					}
					//処理クラスオブジェクト作成
					grep = new Grep(System.IO.Directory.GetCurrentDirectory(),commands[2],sFilter,commands[1]);

					//コマンドの指定を1つ枠を詰めて再セット
					string[] newCommands = new string[commands.Length-1];
					// Dropping the option moves a redirect token to index 3 in both forms, so "-i
					// abc *.txt >out.txt" becomes "abc *.txt >out.txt".
					newCommands[0] = commands[0];
					for(int i=2;i < commands.Length;i++){
						newCommands[i-1] = commands[i];
					}
					commands = newCommands;
				}else
				{
					sFilter = commands[2];
					//ファイル指定部分にフルパス指定
					if(commands[2].IndexOf(@"\") >= 0)
					{
						Environment.CurrentDirectory = commands[2].Substring(0,commands[2].LastIndexOf(@"\"));
						sFilter = commands[2].Substring(commands[2].LastIndexOf(@"\")+1);
					}
					//処理クラスオブジェクト作成
					grep = new Grep(System.IO.Directory.GetCurrentDirectory(),commands[1],sFilter);
				}

				//Grep処理実行
				System.Collections.ArrayList arReturn = grep.Go();

				//パラメータに>指定されていれば
				if(commands.Length > 3)
				{
					string sFile = "";
					//>の後にファイル指定されていなければ
					if(commands[3].IndexOf(">") < 0){
						// The search has already run, so this error line is printed after its
						// results.
						arReturn.Add("パラメータが多すぎます");
						OutConsole(arReturn);
						return;
					}
					//>を削除
					if(commands[3].Length > 1){
						// ">out.txt" yields "out.txt"; a lone ">" takes the file name from the
						// next argument.
						sFile = commands[3].Remove(0,1);
					}else{
						sFile = commands[4];
					}

					//ファイル出力
					System.IO.StreamWriter sw = new System.IO.StreamWriter(sFile,false,System.Text.Encoding.GetEncoding("Shift-jis"));
					// The writer above overwrites any existing file and encodes in Shift-JIS, the
					// encoding Grep reads files with.
					for(int i = 0;i < arReturn.Count;i++)
					{
						sw.WriteLine(arReturn[i].ToString());
					}
					sw.Close();
					return;
				}
				//コンソール出力
				OutConsole(arReturn);
				return;
			}

			//コマンドラインから何も指定がなければ使用方法を表示
			Console.WriteLine("Parameter error");
			Console.WriteLine(" Usage : ");
			Console.WriteLine("grep [option] string file");
			Console.WriteLine("");
			Console.WriteLine("[option]");
			Console.WriteLine("  -i : 比較中に大文字と小文字を区別しない");
			Console.WriteLine("  -c : パターンを含む行の数だけを表示する");
			Console.WriteLine("  -n : 各行の先頭に、ファイルにおけるその行の行番号を出力しない");
			Console.WriteLine("  -v : パターンを含む行を除いたすべての行を出力する");
			Console.WriteLine("  -p : 結果出力時にファイルのパスを表示しない");
			Console.WriteLine("  -f : 結果出力時にファイルのパスをフルパス表示する（デフォルトは相対パス表示）");
			Console.WriteLine("  -r : サブディレクトリも再起的に検索する");
			Console.WriteLine("");
			Console.WriteLine("string : Grep対象文字列");
			Console.WriteLine("         正規表現可");
			Console.WriteLine("         ex)");
			Console.WriteLine("            grep .+[abc]+ file");
			Console.WriteLine("");
			Console.WriteLine("file   : ファイル名");
			Console.WriteLine("         ワイルドカード可");
			Console.WriteLine("         ex)");
			Console.WriteLine("            grep abc *.txt");
			return;
		}

		private void OutConsole(System.Collections.ArrayList ar)
		{
			//パラメータなし
			for(int i = 0;i < ar.Count;i++){
				Console.WriteLine(ar[i].ToString());
			}
			return;
		}
	}
}
