/*
 * Describes a language by English name, language code, code page and index, all fixed at
 * construction and exposed through read-only properties.
 */
namespace LorvaVel.EntityModel {
 public class Lang {
 private readonly string englishName;
 private readonly string daltavoLanguageCode;
 private readonly int index;
 private readonly int codePage;
 public Lang(string englishName, string daltavoLanguageCode, int codePage, int index) {
  this.englishName = englishName;
  this.daltavoLanguageCode = daltavoLanguageCode;
  this.codePage = codePage;
  this.index = index;
 }
 public string EnglishName {
  get { return englishName; }
 }
 public string DaltavoLanguageCode {
  get { return daltavoLanguageCode; }
 }
 public int Index {
  get { return index; }
 }
 public int CodePage {
  get { return codePage; }
 }
}
}
