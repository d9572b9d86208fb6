/*
 * Print control character options, each stored as its letter's character code.
 */
namespace LorvaVel.EntityModel
{
  public enum IbmSpoolFilePrintControlCharacter
  {
    None = 'N',

    FirstCharacter = 'F',

    SkipAndSpaceBefore = 'P'
  }
}
