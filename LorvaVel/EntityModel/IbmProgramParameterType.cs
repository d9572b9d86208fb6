namespace LorvaVel.EntityModel
{
  /// <summary>
  /// Provides constants to specify IBM i parameter types for data communication between the client and the IBM i call program.
  /// </summary>
  public enum IbmProgramParameterType
  {
    /// <summary>
    /// Common EBCDIC alpha format (2 bytes per character).
    /// </summary>
    Alpha = 0,

    /// <summary>
    /// Common binary signed format (1,0).
    /// </summary>
    Signed_1_0 = 1010,

    /// <summary>
    /// Common binary signed format (2,0).
    /// </summary>
    Signed_2_0 = 1020,

    /// <summary>
    /// Common binary signed format (3,0).
    /// </summary>
    Signed_3_0 = 1030,

    /// <summary>
    /// Common binary signed format (4,0).
    /// </summary>
    Signed_4_0 = 1040,

    /// <summary>
    /// Common binary signed format (5,0).
    /// </summary>
    Signed_5_0 = 1050,

    /// <summary>
    /// Common binary signed format (6,0).
    /// </summary>
    Signed_6_0 = 1060,

    /// <summary>
    /// Common binary signed format (7,0).
    /// </summary>
    Signed_7_0 = 1070,

    /// <summary>
    /// Common binary signed format (8,0).
    /// </summary>
    Signed_8_0 = 1080,

    /// <summary>
    /// Common binary signed format (9,0).
    /// </summary>
    Signed_9_0 = 1090,

    /// <summary>
    /// Common binary signed format (10,0).
    /// </summary>
    Signed_10_0 = 1100,

    /// <summary>
    /// Common binary signed format (11,0).
    /// </summary>
    Signed_11_0 = 1110,

    /// <summary>
    /// Common binary signed format (12,0).
    /// </summary>
    Signed_12_0 = 1120,

    /// <summary>
    /// Common binary signed format (13,0).
    /// </summary>
    Signed_13_0 = 1130,

    /// <summary>
    /// Common binary signed format (14,0).
    /// </summary>
    Signed_14_0 = 1140,

    /// <summary>
    /// Common binary signed format (15,0).
    /// </summary>
    Signed_15_0 = 1150,

    /// <summary>
    /// Common binary signed format (15,5).
    /// </summary>
    Signed_15_5 = 1155,

    /// <summary>
    /// Common packed decimal format (1,0).
    /// </summary>
    Packed_1_0 = 2010,

    /// <summary>
    /// Common packed decimal format (2,0).
    /// </summary>
    Packed_2_0 = 2020,

    /// <summary>
    /// Common packed decimal format (3,0).
    /// </summary>
    Packed_3_0 = 2030,

    /// <summary>
    /// Common packed decimal format (4,0).
    /// </summary>
    Packed_4_0 = 2040,

    /// <summary>
    /// Common packed decimal format (5,0).
    /// </summary>
    Packed_5_0 = 2050,

    /// <summary>
    /// Common packed decimal format (6,0).
    /// </summary>
    Packed_6_0 = 2060,

    /// <summary>
    /// Common packed decimal format (7,0).
    /// </summary>
    Packed_7_0 = 2070,

    /// <summary>
    /// Common packed decimal format (8,0).
    /// </summary>
    Packed_8_0 = 2080,

    /// <summary>
    /// Common packed decimal format (9,0).
    /// </summary>
    Packed_9_0 = 2090,

    /// <summary>
    /// Common packed decimal format (10,0).
    /// </summary>
    Packed_10_0 = 2100,

    /// <summary>
    /// Common packed decimal format (11,0).
    /// </summary>
    Packed_11_0 = 2110,

    /// <summary>
    /// Common packed decimal format (12,0).
    /// </summary>
    Packed_12_0 = 2120,

    /// <summary>
    /// Common packed decimal format (13,0).
    /// </summary>
    Packed_13_0 = 2130,

    /// <summary>
    /// Common packed decimal format (14,0).
    /// </summary>
    Packed_14_0 = 2140,

    /// <summary>
    /// Common packed decimal format (15,0).
    /// </summary>
    Packed_15_0 = 2150,

    /// <summary>
    /// Common packed decimal format (15,5).
    /// </summary>
    Packed_15_5 = 2155
  }
}
