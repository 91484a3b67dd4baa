using System;


namespace LorneZo.SimpleGarvaren
{
	public class SimpleGarvarenException : Exception
	{
        public SimpleGarvarenException() : base() { }
        public SimpleGarvarenException(string message, Exception innerException) : base(message, innerException) { }
        public SimpleGarvarenException (string message) : base(message) {   }
    }

    /// <summary>
    /// Derives from SimpleGarvarenException, so a handler for that type also catches this; put catches
    /// for this type first.
    /// </summary>
    public class InvalidAckException : SimpleGarvarenException
    {
        public InvalidAckException() : base() { }
        public InvalidAckException(string message, Exception innerException) : base(message, innerException) { }
        public InvalidAckException(string message) : base(message) { }
    }
}
