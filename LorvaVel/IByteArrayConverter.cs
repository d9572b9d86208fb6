namespace LorvaVel
{

  /// <summary>
  /// Transforms the current instance variables of an object instance to/from a byte array.
  /// </summary>
  internal interface IByteArrayConverter
  {
    /// <summary>
    /// Retrieve a byte array of all instance variables.
    /// </summary>
    /// <returns>
    /// Returns a byte array that represents the instance variables 
    /// of the current object instance.
    /// </returns>
    byte[] ToByteArray();

    /// <summary>
    /// Get the expected byte array size.
    /// </summary>
    int GetSize();

    /// <summary>
    /// Initialize current instance variables from a byte array.
    /// </summary>
    /// <param name="bytes">The byte array.</param>
    /// <param name="startIndex">The starting index in the byte array to use.</param>
    /// <returns>Returns the number of bytes used from byte array.</returns>
    int FromByteArray(byte[] bytes, int startIndex);
  }
}
