using System;

namespace LorneZo.DynamicData {
  /// <summary>
  /// Carries only a message and an optional inner exception, with no state of its own.
  /// </summary>
  public class ddException : Exception {
    public ddException()
      : base() {
    }

    public ddException(string message, Exception innerException)
      : base(message, innerException) {
    }

    public ddException( string message )
      : base(message) {
    }
  }
}
