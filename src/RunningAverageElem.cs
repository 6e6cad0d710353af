/*
 * Keeps one RunningAverage per element symbol so that each element is averaged on its own across
 * sample groups. The caller feeds every element of a group through CalcRunningAvg and then calls
 * EndGroupClean once. That call drops elements not seen in the group and resets the used flag on
 * the rest.
 */
using System.Collections;


namespace ValraRia.Data
{
	/// <summary>
	/// Summary description for RunningAverageElem.
	/// </summary>
	public class RunningAverageElem
	{
		private int mRunningAvgCnt = 0;

		private Hashtable mElemList = new Hashtable();

		public RunningAverageElem(int avgCnt)
		{
			mRunningAvgCnt = avgCnt;
		}

		public double CalcRunningAvg(string elem, double newValue)
		{
			// Ensure that the element is in the list
			RunningAverage ravg;
			// The Hashtable lookup by symbol is case-sensitive, so Fe and FE get separate windows.
			// A missing key gives null.
			object obj = mElemList[elem];
			if (obj != null)
				ravg = obj as RunningAverage;
			else
			{
				ravg = new RunningAverage(mRunningAvgCnt);
				// A new element starts with an empty window sized by the count given to the
				// constructor.
				mElemList.Add(elem, ravg);
			}

			if (ravg != null)
				return ravg.CalcRunningAvg(newValue);

			return double.NaN;
		}


		public void EndGroupClean()
		{
			RunningAverage ravg;
			ArrayList clearList = new ArrayList();

			// Removal happens after the loop because a Hashtable cannot be changed while it is
			// being enumerated.
			if (mElemList.Count > 0)
			{
				foreach (DictionaryEntry de in mElemList)
				{
					ravg = de.Value as RunningAverage;
					if (ravg != null)
					{
						// Example: Fe seen in samples 1 and 2 but not in 3 is removed after sample
						// 3. If it appears in sample 4, it starts over and returns NaN until its
						// window fills again.
						if (ravg.IsUsed)
							ravg.ClearIsUsed();
						else
							clearList.Add(de.Key);
					}
				}

				// Remove unused entries
				foreach (string elem in clearList)
				{
					mElemList.Remove(elem);
				}
			}
		}



	}
}
