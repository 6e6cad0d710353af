using System;
using System.Collections;
using System.IO;

namespace ValraRia.Data
{
	/// <summary>
	/// Used to sort files based on file oldest to most recent.  Comparison done
	/// using the File last write date time.
	/// </summary>
	public class FileDateSorter : IComparer 
	{
		/// <summary>
		/// Equal write times compare as equal, so the order of such files is unspecified. A missing
		/// file yields the same default time as any other missing file.
		/// </summary>
		int IComparer.Compare( Object x, Object y )  
		{
			string file1 = (string)x;
			string file2 = (string)y;

			DateTime dt = File.GetLastWriteTime(file1);
			DateTime dt2 = File.GetLastWriteTime(file2);

			return dt.CompareTo(dt2);
		}

	}
}
