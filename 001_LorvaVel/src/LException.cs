using System;
using System.Runtime.Serialization;
namespace LorvaVel
{

//
// Exceptions related to Database connection.
//

/// <summary>
/// An attempt to connect has failed because of incorrect attribute values
/// </summary>
[Serializable]
class ConnectionAttributeException : RecoverableException
{
  public ConnectionAttributeException()
  {
  }

  /// <summary>
  /// The table entry goes to String.Format with no arguments, so it must hold no placeholder such
  /// as {0}, or this constructor throws FormatException. Doubled braces in the entry come out
  /// single. A null strings throws NullReferenceException before the base constructor runs.
  /// </summary>
  public ConnectionAttributeException(MultilingualString strings) : base(String.Format(strings.MString((int) MultilingualString.ID.ConnectionAttribute)))
  {
  }

  public ConnectionAttributeException(string message, System.Exception innerException) : base(message, innerException)
  {
  }

  /// <summary>
  /// Deserialization constructor. The formatter calls it through reflection when it rebuilds the
  /// exception, so [Serializable] alone is not enough without it. Every class in this file keeps
  /// one for that reason, and it stays protected so only the formatter and subclasses use it.
  /// </summary>
  protected ConnectionAttributeException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
    : base(info, context)
  {
  }
}

/// <summary>
/// An attempt to connect has failed because a previous connection exists
/// </summary>
[Serializable]
class ConnectionExistsException : RecoverableException
{
  public ConnectionExistsException()
  {
  }

  /// <summary>
  /// This class has no message-table constructor, so callers pass finished text.
  /// </summary>
  public ConnectionExistsException(string message) : base (message)
  {
  }

  public ConnectionExistsException(string message, System.Exception innerException) : base(message, innerException)
  {
  }

  protected ConnectionExistsException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
    : base(info, context)
  {
  }
}

/// <summary>
/// An action requiring a connection has been attempted prior to opening a connection.
/// </summary>
[Serializable]
class NoConnectionException : RecoverableException
{
  public NoConnectionException()
  {
  }

  public NoConnectionException(string message) : base(message)
  {
  }
  /// <summary>
  /// Same rule as the ConnectionAttributeException table constructor: the NoConnection entry is
  /// formatted with no arguments, so it must hold no placeholders.
  /// </summary>
  public NoConnectionException(MultilingualString strings) : base(String.Format(strings.MString((int) MultilingualString.ID.NoConnection)))
  {
  }

  public NoConnectionException(string message, System.Exception innerException) : base(message, innerException)
  {
  }

  protected NoConnectionException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
    : base(info, context)
  {
  }
}

/// <summary>
/// The UserId was left blank during a connection attempt
/// </summary>
[Serializable]
class UserIdBlankException : RecoverableException
{
  public UserIdBlankException()
  {
  }

  /// <summary>
  /// This class has no message-table constructor, so callers pass finished text.
  /// </summary>
  public UserIdBlankException(string message) : base(message)
  {
  }

  public UserIdBlankException(string message, System.Exception innerException) : base(message, innerException)
  {
  }

  protected UserIdBlankException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
    : base(info, context)
  {
  }
}

//
// Exceptions related to Fields.
//

/// <summary>
/// A null pointer has passed to a class requiring a non-null pointer.
/// </summary>
[Serializable]
class NullPointerPassedException : RecoverableException
{
  public NullPointerPassedException()
  {
  }

  /// <summary>
  /// {0} in the NullPointerPassed entry receives functionName. A null name renders as empty text,
  /// and an entry without {0} leaves the name out.
  /// </summary>
  public NullPointerPassedException(MultilingualString strings, string functionName) : base(String.Format(strings.MString((int) MultilingualString.ID.NullPointerPassed), functionName))
  {
  }

  public NullPointerPassedException(string message) : base(message)
  {
  }

  public NullPointerPassedException(string message, System.Exception innerException) : base(message, innerException)
  {
  }

  protected NullPointerPassedException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
    : base(info, context)
  {
  }
}

/// <summary>
///  A Db/Field has discovered that its value is not kept in synch with the actual raw data.
/// </summary>
[Serializable]
class FieldNotSynchronizedException : RecoverableException
{
  public FieldNotSynchronizedException()
  {
  }

  /// <summary>
  /// {0} in the FieldNotSynchronized entry receives fieldName, with the same null and
  /// missing-placeholder behaviour as NullPointerPassedException.
  /// </summary>
  public FieldNotSynchronizedException(MultilingualString strings, string fieldName) : base(String.Format(strings.MString((int) MultilingualString.ID.FieldNotSynchronized), fieldName))
  {
  }

  public FieldNotSynchronizedException(string message) : base(message)
  {
  }

  public FieldNotSynchronizedException(string message, System.Exception innerException) : base(message, innerException)
  {
  }

  protected FieldNotSynchronizedException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
    : base(info, context)
  {
  }
}

/// <summary>
/// No DBCS Translation table was loaded for DBCS machines
/// </summary>
[Serializable]
class NoDBCSTranslationTableException : FatalException
{
  public NoDBCSTranslationTableException()
  {
  }

  /// <summary>
  /// This class has no message-table constructor, so callers pass finished text.
  /// </summary>
  public NoDBCSTranslationTableException(string message) : base(message)
  {
  }

  public NoDBCSTranslationTableException(string message, System.Exception innerException) : base(message, innerException)
  {
  }

  protected NoDBCSTranslationTableException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
    : base(info, context)
  {
  }
}

/// <summary>
/// DBCS Translation table is corrupted/invalid
/// </summary>
[Serializable]
class DBCSTranslationException : FatalException
{
  public DBCSTranslationException()
  {
  }

  public DBCSTranslationException(string message) : base(message)
  {
  }

  public DBCSTranslationException(string message, System.Exception innerException) : base(message, innerException)
  {
  }

  protected DBCSTranslationException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
    : base(info, context)
  {
  }
}

/// <summary>
/// Client does not have a Working List large enough 
/// for the number of Fields the Server has given.
/// </summary>
[Serializable]
class WorkingListLengthException : FatalException
{
  public WorkingListLengthException()
  {
  }

  public WorkingListLengthException(string message) : base(message)
  {
  }

  public WorkingListLengthException(string message, System.Exception innerException) : base(message, innerException)
  {
  }

  protected WorkingListLengthException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
    : base(info, context)
  {
  }
}

/// <summary>
/// A WorkingList Item has a different name from what is expected.
/// </summary>
[Serializable]
class WorkingListUnexpectedFieldException : FatalException
{
  public WorkingListUnexpectedFieldException()
  {
  }

  /// <summary>
  /// {0} in the WorkingListUnexpectedField entry receives the unexpected fieldName.
  /// </summary>
  public WorkingListUnexpectedFieldException(MultilingualString strings, string fieldName) : base(String.Format(strings.MString((int) MultilingualString.ID.WorkingListUnexpectedField), fieldName))
  {
  }

  public WorkingListUnexpectedFieldException(string message, System.Exception innerException) : base(message, innerException)
  {
  }

  protected WorkingListUnexpectedFieldException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
    : base(info, context)
  {
  }
}

/// <summary>
/// A Wherestatement is syntactically incorrect.
/// </summary>
[Serializable]
class WhereClauseException : FatalException
{
  public WhereClauseException()
  {
  }

  /// <summary>
  /// The entry takes two items: {0} is the offending character and {1} its position. An entry that
  /// uses {2} or higher throws FormatException here.
  /// </summary>
  public WhereClauseException(MultilingualString strings, char character, int position) : base(String.Format(strings.MString((int) MultilingualString.ID.WhereClauseIllegalCharacter), character, position))
  {
  }

  public WhereClauseException(string message, System.Exception innerException) : base(message, innerException)
  {
  }

  protected WhereClauseException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
    : base(info, context)
  {
  }
}
//
// Exceptions related to a misc. conditions
//

/// <summary>
/// Licence has expired or client does not have licence to connect to ther server
/// </summary>
[Serializable]
class LicenceInvalid : FatalException
{
  public LicenceInvalid()
  {
  }

  /// <summary>
  /// This class has no message-table constructor, so callers pass finished text.
  /// </summary>
  public LicenceInvalid(string message) : base(message)
  {
  }

  public LicenceInvalid(string message, System.Exception innerException) : base(message, innerException)
  {
  }

  protected LicenceInvalid(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
    : base(info, context)
  {
  }
}


/// <summary>
/// Field must be 3GL in order to perform 3GL Call
/// </summary>
[Serializable]
class InvalidFieldTypeFor3GLCallException : FatalException
{
  public InvalidFieldTypeFor3GLCallException()
  {
  }

  /// <summary>
  /// Unlike the other table constructors, this entry is not passed through String.Format. Braces in
  /// it stay literal and no placeholder is filled.
  /// </summary>
  public InvalidFieldTypeFor3GLCallException(MultilingualString strings) : base(strings.MString((int) MultilingualString.ID.InvalidFieldTypeFor3GLCallException))
  {
  }

  public InvalidFieldTypeFor3GLCallException(string message, System.Exception innerException) : base(message, innerException)
  {
  }

  protected InvalidFieldTypeFor3GLCallException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
    : base(info, context)
  {
  }
}

/// <summary>
/// Client got data from the server that is invalid for a particular field.
/// </summary>
[Serializable]
class InvalidDataLengthForServerFieldException : RecoverableException
{
  public InvalidDataLengthForServerFieldException()
  {
  }

  /// <summary>
  /// {0} in the InvalidDataLengthForServerField entry receives fieldName. The data length itself is
  /// not part of the message.
  /// </summary>
  public InvalidDataLengthForServerFieldException(MultilingualString strings, string fieldName) : base(String.Format(strings.MString((int) MultilingualString.ID.InvalidDataLengthForServerField), fieldName))
  {
  }

  public InvalidDataLengthForServerFieldException(string message, System.Exception innerException) : base(message, innerException)
  {
  }

  protected InvalidDataLengthForServerFieldException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
    : base(info, context)
  {
  }
}

//
// Internal Exceptions
//

/// <summary>
/// Client or Server could not resolve the name of a field between tables or the server and client.
/// </summary>
[Serializable]
class NameResolutionException : FatalException
{
  public NameResolutionException()
  {
  }

  /// <summary>
  /// {0} in the NameResolution entry receives the name that could not be resolved.
  /// </summary>
  public NameResolutionException(MultilingualString strings, string name) : base(String.Format(strings.MString((int) MultilingualString.ID.NameResolution), name))
  {
  }

  public NameResolutionException(string message) : base(message)
  {
  }

  public NameResolutionException(string message, System.Exception innerException) : base(message, innerException)
  {
  }

  protected NameResolutionException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
    : base(info, context)
  {
  }
}

}
