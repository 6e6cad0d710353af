/*
 * File query parameters extended with a column filter list for monitor sessions. Custom
 * ISerializable storage makes the list travel with the base FileParams data. GetObjectData and the
 * protected constructor must use the same keys, MonitorBrowserVersion and FilterList. An empty
 * list is stored as null and comes back as null, and the FilterList property then creates a new
 * empty list on demand.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Topos.BaseTypes;
using Topos.DatabaseTypes;
using Topos.ToposExceptions;
using Sherpa.BSTierInterface;
using Sherpa.SherpaBSTier;


namespace ValraRia.Data
{
	[Serializable()]
	public class MonitorBrowserParam : FileParams, IMonitorParam, ISerializable
	{
		/// <summary>
		/// Written under MonitorBrowserVersion on every save; the deserialization constructor reads
		/// it into a local.
		/// </summary>
		private int mVersion = 1;	// Original

		// Data to monitor
		private ColFilterList mFilterList = null;

		// The monitor object will assume ownership of this, therefore
		// you must either create it, or the monitor object will do it

		public MonitorBrowserParam()
		{}

		/// <summary>
		/// The formatter calls this on load. The base data is restored first through the base
		/// constructor, and a FilterList stored as null leaves the field null.
		/// </summary>
		protected MonitorBrowserParam(SerializationInfo info, StreamingContext ctxt) : base(info, ctxt)
		{
			// Get the values from info and assign them to the
			// appropriate properties.  Make sure to cast the value
			// to the proper type.
			int ver = info.GetInt32("MonitorBrowserVersion");

			// Get the ColumnInfo
			mFilterList = (ColFilterList) info.GetValue("FilterList", typeof(ColFilterList));
		}

		
		// Base properties
		public override void GetObjectData(SerializationInfo info, StreamingContext ctxt)
		{
			// The base fields are written first into the same SerializationInfo, so the key names
			// here must differ from those FileParams uses; AddValue throws on a duplicate name.
			base.GetObjectData (info, ctxt);
			info.AddValue("MonitorBrowserVersion", mVersion);

			// Column info
			if ((mFilterList != null) && (mFilterList.Count > 0))
				info.AddValue("FilterList", mFilterList);
			else
			{
				// An empty list is dropped both from the stream and from this object, so after a
				// save FilterList returns a new empty instance.
				mFilterList = null;
				info.AddValue("FilterList", null);
			}
		}


		// My Properties
		public ColFilterList FilterList
		{
			get
			{
				// Because the list is created lazily, this getter never returns null.
				if (mFilterList == null)
					mFilterList = new ColFilterList();
				return mFilterList;
			}
		}

		/// <summary>
		/// Not everyone is an instant diagnosaur and lazy aren't we....
		/// Also, if you wish not to use monitor, then a lose reference here
		/// will result in a tmp. instance being created.
		/// </summary>
		public void DeleteFilterList()
		{
			// After this call, the next FilterList read creates a new empty list.
			mFilterList = null;
		}


		public ColFilterList GetNewFilterList()
		{
			// Replaces any existing list with a new empty one and returns it.
			return mFilterList = new ColFilterList();
		}

		public override void Save(Stream stream)
		{
			try
			{
				BinaryFormatter fmtr = new BinaryFormatter();
				// Serializes the whole object, which calls GetObjectData above. Failures are
				// wrapped as BSTierException.
				fmtr.Serialize(stream, this);
			}
			catch (SerializationException se)
			{
				throw new BSTierException("Failed Saving Session Query params", se);
			}
			catch (TargetInvocationException tie)
			{
				throw new BSTierException("Failed Saving Session Query params", tie);
			}
			catch (SystemException pd)
			{
				throw new BSTierException("Failed Saving Session Query Params", pd);
			}
		}
		
	}
}
