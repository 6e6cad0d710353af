/*
 * A fixed-size circular buffer that returns the mean of the last avgCnt values fed to it. It also
 * keeps a used flag that RunningAverageElem clears and checks between sample groups.
 */
namespace ValraRia.Data
{
	/// <summary>
	/// Description of RunningAverage.
	/// </summary>
	public class RunningAverage
	{
		/// <summary>
		/// Counts every value ever added. Once it reaches avgCnt, every call returns a mean.
		/// </summary>
		private int mTotalCnt = 0;						// All of the hits
		private int mRunningAvgCnt = 0;
		private int mCurrentIdx = 0;
		private double [] mAverageValues;

		private bool mIsUsed = false;


		public RunningAverage(int avgCnt)
		{
			mRunningAvgCnt = avgCnt;
			// avgCnt must be at least 1, because with 0 the first write in CalcRunningAvg runs
			// past the empty array.
			mAverageValues = new double[avgCnt];
		}


		// Properties
		public bool IsUsed { get {return mIsUsed;}}


		// Methods

		/// <summary>
		/// First in, first out averaging.  IsUsed is used to determine
		/// if the running average thing is used/active
		/// </summary>
		public void ClearIsUsed()
		{
			mIsUsed = false;
		}


		public double CalcRunningAvg(double newValue)
		{
			double total = 0;

			++mTotalCnt;
			mIsUsed = true;

			// Writes into the oldest slot and wraps the index, so the buffer always holds the most
			// recent values.
			mAverageValues[mCurrentIdx++] = newValue;
			if (mCurrentIdx == mRunningAvgCnt)
				mCurrentIdx = 0;

			// Until the buffer has been filled once, the mean would include unused zero slots, so
			// NaN is returned instead. Example with avgCnt 3: inputs 1, 2 and 3 give NaN, NaN and
			// 2; a fourth input of 6 overwrites the 1 and gives (6+2+3)/3 = 3.67.
			if (mTotalCnt >= mRunningAvgCnt)
			{
				foreach (double val in mAverageValues)
				{
					total += val;
				}
				return total/mRunningAvgCnt;
			}

			return double.NaN;
		}


	}
}
