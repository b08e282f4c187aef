// Stands in for the host program's library Topos.TPDataTier: data tier exceptions, the text file
// reader FileTxt, the providers and the general purpose file check.
using System;
using System.IO;
using System.Text.RegularExpressions;
using Sherpa.DataTierInterface;

namespace Topos.TPDataTier
{
	public class DataTierException : Exception
	{
		public DataTierException(string message) : base(message) { }
		public DataTierException(string message, Exception inner) : base(message, inner) { }
		public DataTierException(string message, string cause, Exception inner) : base(message, inner) { Cause = cause; }
		public string Cause { get; private set; }
	}

	public class DataTierEndOfFile : DataTierException
	{
		public DataTierEndOfFile(string message) : base(message) { }
	}

	public class DataTierEndOfLine : DataTierException
	{
		public DataTierEndOfLine(string message) : base(message) { }
	}

	/// <summary>
	/// Reads a text file line by line and splits the current line into tokens.
	/// </summary>
	public class FileTxt
	{
		StreamReader mReader;
		string mLine;
		string[] mTokens;

		public FileTxt(string connection)
		{
			Connection = connection;
		}

		public string Connection { get; set; }
		public bool RestrictConnectionErrorMsg { get; set; }
		public bool IsEndOfFile { get; private set; }
		public bool IsEndOfLine { get; private set; }
		public int LineNum { get; private set; }
		/// <summary>1-based number of the last token read.</summary>
		public int CurrentToken { get; private set; }
		public string[] Tokens { get { return mTokens; } }
		public int TokenCnt { get { return mTokens == null ? 0 : mTokens.Length; } }

		protected string ConnectionText
		{
			get { return RestrictConnectionErrorMsg ? "" : " - " + Connection; }
		}

		public void Open()
		{
			Close();
			try
			{
				mReader = new StreamReader(Connection);
			}
			catch (Exception e)
			{
				throw new DataTierException("Can not open the file" + ConnectionText, e);
			}
			IsEndOfFile = false;
			LineNum = 0;
			mLine = null;
			mTokens = null;
			CurrentToken = 0;
			IsEndOfLine = false;
		}

		public void Close()
		{
			if (mReader != null)
				mReader.Close();
			mReader = null;
		}

		/// <summary>Returns the next line, or null (and IsEndOfFile) past the last line.</summary>
		public string GetLine()
		{
			mLine = mReader.ReadLine();
			IsEndOfFile = mLine == null;
			if (!IsEndOfFile)
				LineNum++;
			mTokens = null;
			CurrentToken = 0;
			IsEndOfLine = false;
			return mLine;
		}

		public void Tokenize(string pattern)
		{
			mTokens = Regex.Split(mLine ?? "", pattern);
			CurrentToken = 0;
			IsEndOfLine = false;
		}

		/// <summary>Returns the next token, or null (and IsEndOfLine) past the last token.</summary>
		public string GetToken()
		{
			if (CurrentToken >= TokenCnt)
			{
				IsEndOfLine = true;
				return null;
			}
			return mTokens[CurrentToken++];
		}

		/// <summary>Returns the token at the 0-based index, or null.</summary>
		public string GetToken(int index)
		{
			return (index >= 0 && index < TokenCnt) ? mTokens[index] : null;
		}

		public void SkipToken(int count)
		{
			CurrentToken = Math.Min(CurrentToken + count, TokenCnt);
		}
	}

	public class Provider
	{
		public string Connection { get; set; }
	}

	public class ProviderFileTxt : Provider
	{
		public bool IsCriticalEncryption { get; set; }
	}

	public class GenPurposeTxtFile : FileTxt, IGenPurpose
	{
		public GenPurposeTxtFile(string connection) : base(connection) { }

		public void TestConnection()
		{
			if (!File.Exists(Connection))
				throw new DataTierException("The file does not exist" + ConnectionText);
		}
	}
}
