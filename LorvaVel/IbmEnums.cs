using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Permissions;

namespace LorvaVel
{
  #region Enumerations
  /// <summary>
  /// Each member's value is the character code of a letter, e.g. None is 78 ('N').
  /// </summary>
  public enum FileAuthority : int
  {
    /// <summary>
    /// Do not grant any specific authority to the stream at open time.
    /// </summary>
    None = 'N',
    /// <summary>
    /// Grant read, write and execute authorities to the stream at open time.
    /// </summary>
    FullControl = 'A',
    /// <summary>
    /// Grant read and execute authority to the stream at open time.
    /// </summary>
    ReadExecuteOnly = 'R'
  }

  /// <summary>
  /// Specifies what determines the end of a line.
  /// </summary>
  public enum FileLineTerminator
  {
    /// <summary>
    /// Use all well known delimiters.
    /// </summary>
    All = 0,
    /// <summary>
    /// '\r'
    /// </summary>
    CarriageReturn = 1,
    /// <summary>
    /// '\r\n'
    /// </summary>
    CarriageReturnLineFeed = 2,
    /// <summary>
    /// '\n'
    /// </summary>
    LineFeed = 3,
    /// <summary>
    /// Environment.NewLine
    /// </summary>
    NewLine = 4,
    /// <summary>
    /// '\n\r'
    /// </summary>
    LineFeedCarriageReturn = 5,
    /// <summary>
    /// None is the only member that does not name a delimiter.
    /// </summary>
    None = 6
  }

  /// <summary>
  /// Values are the character codes 'T' and 'B'.
  /// </summary>
  public enum FileMode : int
  {
    Text = 'T',
    Binary = 'B'
  }
  #endregion //Enumerations

  #region Enumerations
  /// <summary>
  /// Numbering matches IbmMailImportance in the entity model, so a cast keeps the meaning.
  /// </summary>
  public enum IBMiEmailImportance
  {
    /// <summary>
    /// Mail has normal importance sensitivity.
    /// </summary>
    Normal = 0,
    /// <summary>
    /// Mail has low importance sensitivity.
    /// </summary>
    Low = 1,
    /// <summary>
    /// Mail has high importance sensitivity.
    /// </summary>
    High = 2,
  }

  /// <summary>
  /// Numbering matches IbmMailPriority in the entity model.
  /// </summary>
  public enum IBMiEmailPriority
  {
    /// <summary>
    /// Mail has normal priority.
    /// </summary>
    Normal = 0,
    /// <summary>
    /// Mail has low priority.
    /// </summary>
    Low = 1,
    /// <summary>
    /// Mail has urgent priority.
    /// </summary>
    Urgent = 2,
  }

  /// <summary>
  /// Numbering matches IbmMailSensitivity in the entity model.
  /// </summary>
  public enum IBMiEmailSensitivity
  {
    /// <summary>
    /// Mail has no sensitivity.
    /// </summary>
    None = 0,
    /// <summary>
    /// Mail is personal.
    /// </summary>
    Personal = 1,
    /// <summary>
    /// Mail is private.
    /// </summary>
    Private = 2,
    /// <summary>
    /// Mail is confidential.
    /// </summary>
    Confidential = 3
  }
  #endregion //Enumerations

  /// <summary>
  /// Provides basic information about an object in IBM i.
  /// </summary>
  public struct IBMiObjectDetails
  {
    public string name;
    public string library;
    public string type;
    public string description;
  }

  /// <summary>
  /// Values are the character codes 'I', 'O' and 'B'; the public IbmProgramParameterDirection uses
  /// 0 to 2 instead, so the two cannot be cast into each other.
  /// </summary>
  public enum IBMiParameterDirection
  {
    ///<summary>
    ///Represents the input-only mode.
    ///</summary>
    InputOnly = 'I',
    ///<summary>
    ///Represents the Output-only mode.
    ///</summary>
    OutputOnly = 'O',

    /// <summary>
    /// Represents the input/output mode.
    /// </summary>
    InputAndOutput = 'B'
  }

  /// <summary>
  /// Plain value holder; every field is public and none is checked.
  /// </summary>
  public struct IBMiSpoolFile
  {
    public string name;
    public string jobName;
    public string user;
    public int jobNumber;
    public int number;
    public int totalPages;
    public int currentPage;
    public int copiesLeftToPrint;
    public string queue;
    public string library;
    public string userData;
    public string status;
    public string formType;
    public string priority;
  }

  /// <summary>
  /// Same letter codes as IbmSpoolFilePrintControlCharacter in the entity model.
  /// </summary>
  public enum IBMiSpoolFilePrintControlCharacter
  {
    None = 'N',
    FirstCharacter = 'F',
    SkipAndSpaceBefore = 'P'
  }
}
