using Sherpa.SherpaBSTier;

namespace ValraRia.Data
{
	/// <summary>
	/// Monitor filter list parameters.
	/// </summary>
	public interface IMonitorParam
	{
		/// <summary>
		/// Callers check this for null before reading Count.
		/// </summary>
		ColFilterList FilterList
		{
			get;
		}
		void DeleteFilterList();
		ColFilterList GetNewFilterList();
	}
}
