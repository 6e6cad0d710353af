// Stand-in for the host application's framework (Sherpa.DataTierInterface): the data tier
// interfaces that the add-in's file readers implement.
using System.Data;
using Sherpa.SherpaBSTier;

namespace Sherpa.DataTierInterface
{
	public interface IGetData
	{
		bool RestrictConnectionErrorMsg { get; set; }
		void GetBrowserData(DataSet dataSet, ISetupParams setupParam);
		void GetSessionData(DataSet dataSet, ISetupParams setupParam);
	}

	public interface IGenPurpose
	{
		bool RestrictConnectionErrorMsg { get; set; }
		void TestConnection();
	}
}
