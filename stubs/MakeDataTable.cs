// Stand-in for the host application's framework (Topos.Utilities): fills one DataTable from
// values given in the order of its registered columns.
using System;
using System.Collections;
using System.Data;
using System.Globalization;

namespace Topos.Utilities
{
	public class MakeDataTable
	{
		private DataTable mTable;
		private ArrayList mColumns = new ArrayList();	// column names by value position
		private DataRow mRow = null;
		private int mNextCol = 0;

		public MakeDataTable(DataTable table)
		{
			mTable = table;
		}

		/// <summary>The row being built.</summary>
		public DataRow GetRow
		{
			get { return mRow; }
		}

		/// <summary>
		/// Maps the next value position to the column, adding it to the table when missing. A name
		/// that is already mapped begins a new mapping.
		/// </summary>
		public void AddCol(string name, string typeName, bool allowNull)
		{
			if (mColumns.Contains(name))
				mColumns.Clear();
			mColumns.Add(name);
			if (!mTable.Columns.Contains(name))
				mTable.Columns.Add(name, Type.GetType(typeName, true)).AllowDBNull = allowNull;
		}

		public void NewRecord()
		{
			mRow = mTable.NewRow();
			mNextCol = 0;
		}

		/// <summary>
		/// Puts the value into the next mapped column; a string is converted to the column's type
		/// with the invariant culture, an empty string gives DBNull.
		/// </summary>
		public void AddData(object value)
		{
			DataColumn col = mTable.Columns[(string)mColumns[mNextCol++]];
			if ((value as string) == "")
				mRow[col] = DBNull.Value;
			else
				mRow[col] = Convert.ChangeType(value, col.DataType, CultureInfo.InvariantCulture);
		}

		public void NewRecordEnd()
		{
			mTable.Rows.Add(mRow);
		}
	}
}
