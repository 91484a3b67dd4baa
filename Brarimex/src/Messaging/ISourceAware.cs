/*
 * Gives an object a Guid that callers can both read and set.
 */
using System;

namespace Brarimex.Messaging
{
	public interface ISourceAware
	{
		Guid Guid { get; set; }
	}

}
