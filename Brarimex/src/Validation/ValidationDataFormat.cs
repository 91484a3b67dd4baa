/*
 * Kinds of data a value can be validated as, from String to IpAddress; None is zero.
 */
using System;

namespace Brarimex.Validation
{
	public enum ValidationDataFormat
	{
		None = 0,

		String = 1,
		Integer = 2,
		Double = 3,
		Date = 4,
		Email = 5,
		PhoneNumber = 6,
		ZipCode = 7,
		CreditCardNumber = 8,
		Currency = 9,
		IpAddress = 10
	}
}
