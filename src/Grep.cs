using System;

namespace grep
{
	/// <summary>
	/// Searches the process-wide current directory, which every constructor and Go overload
	/// changes; all recursive calls add to one shared result list.
	/// </summary>
	public class Grep
	{
		/// <summary>
		/// Holds the current directory as it was before the constructor or Go switched folders, not
		/// the path argument; it shortens output paths.
		/// </summary>
		public string strPath;
		public string strGrepString;
		public string strSearchPattern = "";
		private bool bI=false;		//比較中に大文字と小文字を区別しない
		private bool bC=false;		//パターンを含む行の数だけを表示する
		private bool bN=false;		//各行の先頭に、ファイルにおけるその行の行番号を出力しない
		private bool bV=false;		//パターンを含む行を除いたすべての行を出力する
		private bool bP=false;		//結果出力時にファイルのパスを表示しない
		private bool bR=false;		//再帰処理を行うか？
		private bool bF=false;		//結果出力時にファイルのパスをフルパスで表示するか？
		/// <summary>
		/// Never reset, so repeated Go calls keep counting on from earlier totals.
		/// </summary>
		private int nCount = 0;		//パターンを含む行の数
		private int nDepth = 0;		//再帰の深さ（検索を始めたフォルダは0）
		/// <summary>
		/// Never cleared; a second Go on the same instance appends to the earlier results.
		/// </summary>
		private System.Collections.ArrayList arResult = new System.Collections.ArrayList();	//結果


		#region コンストラクタ
		public Grep()
		{
		}

		public Grep(string strGrepString)
		{
			this.strGrepString = strGrepString;
		}

		public Grep(string strPath,string strGrepString)
		{
			this.strPath = System.Environment.CurrentDirectory;
			this.strGrepString = strGrepString;
			System.Environment.CurrentDirectory = strPath;
		}

		public Grep(string strPath,string strGrepString,string strSearchPattern)
		{
			this.strSearchPattern = strSearchPattern;
			this.strPath = System.Environment.CurrentDirectory;
			this.strGrepString = strGrepString;
			System.Environment.CurrentDirectory = strPath;
		}

		public Grep(string strPath,string strGrepString,string strSearchPattern,string strOption)
		{
			this.strSearchPattern = strSearchPattern;
			this.strPath = System.Environment.CurrentDirectory;
			this.strGrepString = strGrepString;

			// Any occurrence of a letter sets its flag, so "-ri" and "-ir" are the same; flags are
			// only ever set, never cleared.
			if(strOption.IndexOf("i") >= 0){bI = true;}
			if(strOption.IndexOf("c") >= 0){bC = true;}
			if(strOption.IndexOf("n") >= 0){bN = true;}
			if(strOption.IndexOf("v") >= 0){bV = true;}
			if(strOption.IndexOf("p") >= 0){bP = true;}
			if(strOption.IndexOf("r") >= 0){bR = true;}
			if(strOption.IndexOf("f") >= 0){bF = true;}
			
			System.Environment.CurrentDirectory = strPath;
		}
		#endregion

		public System.Collections.ArrayList Go(string strPath,string strGrepString)
		{
			this.strPath = System.Environment.CurrentDirectory;
			System.Environment.CurrentDirectory = strPath;
			this.strGrepString = strGrepString;
			return Go();
		}

		public System.Collections.ArrayList Go(string strPath,string strGrepString,string strSearchPattern)
		{
			this.strSearchPattern = strSearchPattern;
			this.strPath = System.Environment.CurrentDirectory;
			System.Environment.CurrentDirectory = strPath;
			this.strGrepString = strGrepString;
			return Go();
		}


		public System.Collections.ArrayList Go()
		{
			System.IO.DirectoryInfo DirInfo = new System.IO.DirectoryInfo(System.Environment.CurrentDirectory);

			//サブフォルダを再帰的に検索？
			if(bR){
				//サブフォルダ処理
				System.IO.DirectoryInfo[] dis;
				// Subfolders are searched before this folder's files, so their lines come first in
				// the results.
				dis = DirInfo.GetDirectories();
				foreach (System.IO.DirectoryInfo di in dis)
				{
					// The recursive call ends by climbing back with "\\..", returning here to this
					// folder; a folder that cannot be read is skipped, like a file that cannot be opened.
					nDepth++;
					try
					{
						System.Environment.CurrentDirectory = di.FullName;
						Go();
					}
					catch(System.UnauthorizedAccessException)
					{
						System.Environment.CurrentDirectory = DirInfo.FullName;
					}
					nDepth--;
				}
			}

			//正規表現判定用
			System.Text.RegularExpressions.Regex r;
			try
			{
				//大文字、小文字区別
				if(bI){
					//区別しない
					r = new System.Text.RegularExpressions.Regex(strGrepString,System.Text.RegularExpressions.RegexOptions.IgnoreCase);
				}else{
					//区別する
					r = new System.Text.RegularExpressions.Regex(strGrepString);
				}
			}
			catch(System.Exception e)
			{
				// The message goes into the result list and is printed like a match.
				arResult.Add(e.Message);
				return arResult;
			}


			System.IO.FileInfo[] fis;

			//指定検索対象指定ファイルの取得
			if(strSearchPattern == ""){
				// An empty pattern lists every file; otherwise GetFiles applies the wildcard, e.g.
				// "*.txt".
				fis = DirInfo.GetFiles();
			}else{
				fis = DirInfo.GetFiles(strSearchPattern);
			}

			//ファイル分のループ
			for(int i = 0;i < fis.Length;i++)
			{
				System.IO.FileStream fst;
				System.IO.StreamReader sr;
				try
				{
					// Files that cannot be opened are skipped without any message.
					fst = fis[i].OpenRead();
					// Every file is decoded as Shift-JIS.
					sr = new System.IO.StreamReader(fst, System.Text.Encoding.GetEncoding("Shift-jis"));
				}
				catch(System.Exception)
				{
					continue;
				}
				//読込行分のループ
				int nLineNumber = 1;
				while(true)
				{
					string strLine = sr.ReadLine();
					if(strLine==null){
						break;
					}					
					//正規表現判定
					if(r.IsMatch(strLine)){
						//行が一致
						if(!bV){
							OutResult(ref nCount,arResult,i,strLine,fis,nLineNumber);
						}
					}
					else
					{
						//行が不一致
						if(bV){
							OutResult(ref nCount,arResult,i,strLine,fis,nLineNumber);
						}
					}
					nLineNumber++;
				}
				sr.Close();
			}

			//カウント処理ならば行文字列いれかえ
			if(bC && nDepth == 0){
				// With -r only the starting folder adds the count, which by then covers all folders.
				arResult.Add(nCount.ToString());
			}

			// Undoes the folder change made by the caller's loop; the starting folder stays put, so
			// it does not climb above it.
			if(nDepth > 0){
				System.Environment.CurrentDirectory+="\\..";
			}

			return arResult;
		}

		/// <summary>
		/// These options add to flags already set, e.g. by the constructor.
		/// </summary>
		public System.Collections.ArrayList Go(string strOption)
		{
			if(strOption.IndexOf("i") >= 0){bI = true;}
			if(strOption.IndexOf("c") >= 0){bC = true;}
			if(strOption.IndexOf("n") >= 0){bN = true;}
			if(strOption.IndexOf("v") >= 0){bV = true;}
			if(strOption.IndexOf("p") >= 0){bP = true;}
			if(strOption.IndexOf("r") >= 0){bR = true;}
			if(strOption.IndexOf("f") >= 0){bF = true;}

			return Go();
		}

		/// <summary>
		/// Builds the path, then "(line)" unless -n, then ": " and the text, e.g. "sub\a.txt(12):
		/// abc".
		/// </summary>
		private void OutResult(ref int nCount,System.Collections.ArrayList arResult,int i,string strLine,System.IO.FileInfo[] fi,int nLineNumber)
		{
			//カウント処理ならば
			if(bC){
				nCount++;
				return;
			}
			//結果出力
			System.Text.StringBuilder sbLine = new System.Text.StringBuilder();

			//パス表示（ファイル名のみ）
			if(bP){
				sbLine.Append(fi[i].Name);
			}else{
				string sPath = fi[i].FullName;
				//絶対パスならカレントフォルダ部分削除
				if(!bF){
					// With strPath "C:\work", "C:\work\sub\a.txt" becomes "sub\a.txt".
					sPath = sPath.Replace(strPath+System.IO.Path.DirectorySeparatorChar,"");
				}

				sbLine.Append(sPath);
			}

			//行番号
			if(!bN){
				sbLine.Append("(" + nLineNumber.ToString() + ")");
			}

			sbLine.Append(": " + strLine);
			arResult.Add(sbLine.ToString());
			return;
		}
	}
}
