/*
 * Lists 3GL call parameter types with the same values as IbmProgramParameterType. Alpha is 0. Each
 * other value is 1000 for signed or 2000 for packed, plus ten times the first figure in the name,
 * plus the second. So Signed_15_5 is 1000 + 150 + 5 = 1155.
 */
namespace LorvaVel
{
  public enum IBMi3GLCallTypes
  {
    Alpha = 0,
    Signed_1_0 = 1010,
    Signed_2_0 = 1020,
    Signed_3_0 = 1030,
    Signed_4_0 = 1040,
    Signed_5_0 = 1050,
    Signed_6_0 = 1060,
    Signed_7_0 = 1070,
    Signed_8_0 = 1080,
    Signed_9_0 = 1090,
    Signed_10_0 = 1100,
    Signed_11_0 = 1110,
    Signed_12_0 = 1120,
    Signed_13_0 = 1130,
    Signed_14_0 = 1140,
    Signed_15_0 = 1150,
    Signed_15_5 = 1155,
    Packed_1_0 = 2010,
    Packed_2_0 = 2020,
    Packed_3_0 = 2030,
    Packed_4_0 = 2040,
    Packed_5_0 = 2050,
    Packed_6_0 = 2060,
    Packed_7_0 = 2070,
    Packed_8_0 = 2080,
    Packed_9_0 = 2090,
    Packed_10_0 = 2100,
    Packed_11_0 = 2110,
    Packed_12_0 = 2120,
    Packed_13_0 = 2130,
    Packed_14_0 = 2140,
    Packed_15_0 = 2150,
    Packed_15_5 = 2155
  }
}
