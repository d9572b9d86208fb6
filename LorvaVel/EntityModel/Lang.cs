/*
 * Immutable description of a language: its English name, DaltavoLanguageCode, code page and index,
 * all set once by the constructor.
 */
using System;

namespace LorvaVel.EntityModel
{
    public class Lang
    {
        readonly string englishName;
        readonly string daltavoLanguageCode;
        readonly int index;
        readonly int codePage;

        public string EnglishName
        {
            get { return englishName; }
        }
        public string DaltavoLanguageCode
        {
            get { return daltavoLanguageCode; }
        }
        public int Index
        {
            get { return index; }
        }
        public int CodePage
        {
            get { return codePage; }
        }

        /// <summary>
        /// The constructor takes codePage before index, the reverse of the field and property
        /// order, so positional calls must follow the parameter list.
        /// </summary>
        public Lang(string englishName, string daltavoLanguageCode, int codePage, int index)
        {
            this.englishName = englishName;
            this.daltavoLanguageCode = daltavoLanguageCode;
            this.codePage = codePage;
            this.index = index;
        }
    }
}
