// Stand-in for the host application's framework (Topos.ToposExceptions): the exception types
// that the add-in's tiers throw and catch.
using System;

namespace Topos.ToposExceptions
{
	public class BSTierException : Exception
	{
		public BSTierException(string message) : base(message) {}
		public BSTierException(string message, Exception inner) : base(message, inner) {}
	}

	public class DataTierException : Exception
	{
		public DataTierException(string message) : base(message) {}
		public DataTierException(string message, string cause, Exception inner) : base(message + " - " + cause, inner) {}
	}

	public class DataTierEndOfFile : DataTierException
	{
		public DataTierEndOfFile(string message) : base(message) {}
	}

	public class DataTierEndOfLine : DataTierException
	{
		public DataTierEndOfLine(string message) : base(message) {}
	}
}
