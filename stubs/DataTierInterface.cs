// Stand-in for the host framework's data tier interfaces (Sherpa.DataTierInterface).
using System.Data;
using Sherpa.BSTierInterface;
using Topos.TPDataTier;

namespace Sherpa.DataTierInterface
{
	public interface IGetData
	{
		void GetSessionData(DataSet dataSet, ISetupParams brParam);
		void GetBrowserData(DataSet dataSet, ISetupParams brParam);
		bool RestrictConnectionErrorMsg { get; set; }
	}

	public interface ITopos
	{
		IGenPurpose GetGenPurpose();
	}

	public interface ICFR21
	{
	}

	public interface IJournal
	{
	}

	public interface IUser
	{
	}
}
