// Stand-in for the host application's grid control library (Infragistics.Win,
// Infragistics.Win.UltraWinGrid): UltraGrid is a DataGridView carrying the layout settings that
// the dialogs' designer code assigns.
using System.Windows.Forms;

namespace Infragistics.Win
{
	public enum UIElementBorderStyle { Solid }
	public enum DefaultableBoolean { True }
}

namespace Infragistics.Win.UltraWinGrid
{
	public enum CellClickAction { RowSelect }
	public enum RowFilterAction { AppearancesOnly }

	public class UltraGridOverride
	{
		public Infragistics.Win.DefaultableBoolean AllowRowFiltering { get; set; }
		public CellClickAction CellClickAction { get; set; }
		public RowFilterAction RowFilterAction { get; set; }
	}

	public class UltraGridLayout
	{
		private UltraGridOverride mOverride = new UltraGridOverride();

		public Infragistics.Win.UIElementBorderStyle BorderStyle { get; set; }

		public UltraGridOverride Override
		{
			get { return mOverride; }
		}
	}

	public class UltraGrid : DataGridView
	{
		private UltraGridLayout mLayout = new UltraGridLayout();

		public UltraGridLayout DisplayLayout
		{
			get { return mLayout; }
		}
	}
}
