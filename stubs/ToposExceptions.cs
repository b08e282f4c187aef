// Stands in for the host program's library Topos.ToposExceptions.
using System;

namespace Topos.ToposExceptions
{
	public class ToposException : Exception
	{
		public ToposException(string message) : base(message) { }
		public ToposException(string message, Exception inner) : base(message, inner) { }
	}

	public class BSTierException : ToposException
	{
		public BSTierException(string message) : base(message) { }
		public BSTierException(string message, Exception inner) : base(message, inner) { }
	}
}
