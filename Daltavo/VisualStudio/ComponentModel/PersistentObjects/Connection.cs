/*
 * Holds the connection settings of a schema document. Only Server, Partition and Port are data
 * members and get stored. The user name, password and the two refresh flags live in memory only.
 * Initialize sets them to empty credentials and turns both flags on, and the Schema's initialize
 * handler calls it each time the schema is set up or loaded.
 */
using System.Runtime.Serialization;

namespace Daltavo.VisualStudio.ComponentModel.PersistentObjects
{
 [DataContract(Name = "Connection")]
 class Connection
 {
  [DataMember(Name = "Server")]
  string server = "";
  [DataMember(Name = "Partition")]
  string partition = "";
  [DataMember(Name = "Port")]
  int portNumber = 0;
  string userName;
  string password;
  bool shouldRefreshSchema;
  bool shouldRefreshMultilingualTexts;

  public string Server
  {
   get
   {
    return this.server;
   }
   set
   {
    this.server = value;
   }
  }

  public string Partition
  {
   get
   {
    return this.partition;
   }
   set
   {
    this.partition = value;
   }
  }

  public int PortNumber
  {
   get
   {
    return this.portNumber;
   }
   set
   {
    this.portNumber = value;
   }
  }

  public string UserName
  {
   get
   {
    return this.userName;
   }
   set
   {
    this.userName = value;
   }
  }

  public string Password
  {
   get
   {
    return this.password;
   }
   set
   {
    this.password = value;
   }
  }

  public bool ShouldRefreshSchema
  {
   get
   {
    return this.shouldRefreshSchema;
   }
   set
   {
    this.shouldRefreshSchema = value;
   }
  }

  public bool ShouldRefreshMultilingualTexts
  {
   get
   {
    return this.shouldRefreshMultilingualTexts;
   }
   set
   {
    this.shouldRefreshMultilingualTexts = value;
   }
  }    

  /// <summary>
  /// Resets only the members that are not stored; Server, Partition and PortNumber keep their
  /// values.
  /// </summary>
  public void Initialize()
  {
   this.UserName = "";
   this.Password = "";
   this.ShouldRefreshSchema = true;
   this.ShouldRefreshMultilingualTexts = true;
  }
 }
}
