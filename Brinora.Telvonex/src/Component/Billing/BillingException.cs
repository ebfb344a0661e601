namespace Brinora.Telvonex.Component.Billing
{
	using System;

	public class BillingException : Exception
	{
		public BillingException(string msg, Exception innerException) : base(msg, innerException) {}
	}
}
