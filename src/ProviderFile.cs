/*
 * File provider whose Connection string is a file path. It hands that path out and builds new
 * access objects on it. Each factory call creates a fresh object, copies IsCriticalEncryption into
 * RestrictConnectionErrorMsg, and returns null when Connection is null.
 */
using Topos.TPDataTier;
using Sherpa.DataTierInterface;

namespace ValraRia.Data
{
	/// <summary>
	/// The data tier interface for file read service
	/// </summary>
	public class ProviderFile : ProviderFileTxt 
	{
		// Private attributes
		private IGetData iGetData = null;

		public ProviderFile() : base()
		{
			
		}
		

		#region Public Methods

		public string GetFilename
		{
			// The connection string also serves as the file name.
			get {return Connection;}
		}

		/// <summary>
		/// Get an interface reference to a file IO object.
		/// It's up to the implementor to assign these object to
		/// a private variable for management over the connection.
		/// </summary>
		/// <returns>The object or null</returns>
		public IGetData GetSampleFile()
		{
			if (Connection != null)
			{
				// The last reader created is also kept in iGetData, overwriting any earlier one.
				iGetData = new SampleFile(Connection);
				iGetData.RestrictConnectionErrorMsg = IsCriticalEncryption;
				return iGetData;
			}
			else
				return null;	// failed
		}


		/// <summary>
		/// Get an interface reference to a text file generic access object.
		/// It's up to the implementor to assign these object to
		/// a private variable for management over the connection.
		/// </summary>
		/// <returns>The object or null</returns>
		public IGenPurpose GetGenPurpose()
		{
			if (Connection != null)
			{
				IGenPurpose iGen = new GenPurposeTxtFile(Connection);
				iGen.RestrictConnectionErrorMsg = IsCriticalEncryption;
				return iGen;
			}
			else
				return null;	// failed
		}
		#endregion
	}
}
