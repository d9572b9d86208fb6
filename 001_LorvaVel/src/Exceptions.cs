using System;

using System.Runtime.Serialization;

namespace LorvaVel {
  /// <summary>
  /// Base for fatal failures: every subclass reports the fixed level Critical to BaseException. A
  /// [Serializable] subclass needs its own deserialization constructor chaining to the protected
  /// one here.
  /// </summary>
  [Serializable]
  internal abstract class FatalException : BaseException {

    #region Public Methods

    //
    // Constructors
    //
    protected FatalException()
      : base(p_logLevel) {
    }

    protected FatalException(string message)
      : base(p_logLevel, message) {
    }

    protected FatalException(string message, Exception innerException)
      : base(p_logLevel, message, innerException) {
    }

    //
    // Deserialization support.
    // Note: can be called even for ISerialization derived exceptions if any base class lacks
    //       the default constructor (because it doesn't play nice with serialization).

    protected FatalException(SerializationInfo info, StreamingContext context)
      : base(info, context) {
    }

    #endregion

    #region Internal Fields

    // -----------------------------

    const LogLevel p_logLevel = LogLevel.Critical;

    #endregion

  }

  /// <summary>
  /// Base for recoverable failures: every subclass reports the fixed level Error to BaseException,
  /// and deserializes through the protected constructor below.
  /// </summary>
  [Serializable]
  internal abstract class RecoverableException : BaseException {

    #region Public Methods

    //
    // Constructors
    //
    protected RecoverableException()
      : base(p_logLevel) {
    }

    protected RecoverableException(string message)
      : base(p_logLevel, message) {
    }

    protected RecoverableException(string message, Exception innerException)
      : base(p_logLevel, message, innerException) {
    }

    //
    // Deserialization support.
    // Note: can be called even for ISerialization derived exceptions if any base class lacks
    //       the default constructor (because it doesn't play nice with serialization).

    protected RecoverableException(SerializationInfo info, StreamingContext context)
      : base(info, context) {
    }

    #endregion

    #region Internal Constants


    // ---------------------------

    const LogLevel p_logLevel = LogLevel.Error;

    #endregion

  }
}
