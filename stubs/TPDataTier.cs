// Stand-in for the host application's framework (Topos.TPDataTier): the providers and the
// line-and-token text file reader that the add-in's data tiers build on.
using System;
using System.IO;
using System.Text.RegularExpressions;
using Sherpa.DataTierInterface;
using Topos.ToposExceptions;

namespace Topos.TPDataTier
{
	public abstract class Provider
	{
		/// <summary>The connection of the session: a file path.</summary>
		public string Connection { get; set; }
	}

	public class ProviderFileTxt : Provider
	{
		/// <summary>When set, the data tiers keep the file name out of their error messages.</summary>
		public bool IsCriticalEncryption { get; set; }
	}

	/// <summary>
	/// Reads the file named by Connection line by line and splits each line into tokens.
	/// </summary>
	public class FileTxt
	{
		private StreamReader mReader = null;
		private string mLine = null;
		private string[] mTokens = new string[0];

		public FileTxt(string connection)
		{
			Connection = connection;
		}

		public string Connection { get; set; }
		public bool RestrictConnectionErrorMsg { get; set; }
		public bool IsEndOfFile { get; private set; }
		public bool IsEndOfLine { get; private set; }

		/// <summary>1-based position of the last token returned or skipped.</summary>
		public int CurrentToken { get; private set; }

		public void Open()
		{
			Close();
			IsEndOfFile = false;
			IsEndOfLine = true;
			try
			{
				mReader = new StreamReader(Connection);
			}
			catch (Exception e)
			{
				throw new DataTierException(RestrictConnectionErrorMsg ? "Failed opening file"
					: string.Format("Failed opening file - {0}: {1}", Connection, e.Message));
			}
		}

		public void Close()
		{
			if (mReader != null)
			{
				mReader.Close();
				mReader = null;
			}
		}

		public string GetLine()
		{
			mLine = mReader.ReadLine();
			IsEndOfFile = (mLine == null);
			IsEndOfLine = true;
			mTokens = new string[0];
			CurrentToken = 0;
			return mLine;
		}

		public void Tokenize(string pattern)
		{
			mTokens = Regex.Split(mLine ?? "", pattern);
			CurrentToken = 0;
			IsEndOfLine = false;
		}

		public string GetToken()
		{
			if (CurrentToken >= mTokens.Length)
			{
				IsEndOfLine = true;
				return null;
			}
			return mTokens[CurrentToken++];
		}

		public void SkipToken(int count)
		{
			CurrentToken = Math.Min(CurrentToken + count, mTokens.Length);
		}
	}

	public class GenPurposeTxtFile : FileTxt, IGenPurpose
	{
		public GenPurposeTxtFile(string connection) : base(connection) {}

		/// <summary>Opens and closes the file; throws DataTierException when it cannot be read.</summary>
		public void TestConnection()
		{
			Open();
			Close();
		}
	}
}
