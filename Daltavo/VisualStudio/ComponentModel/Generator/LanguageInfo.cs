using System;
using System.CodeDom;
using Daltavo.VisualStudio.ComponentModel.PersistentObjects;

namespace Daltavo.VisualStudio.ComponentModel.Generator
{
    /// <summary>
    /// Contains additional details about a multilingual environment defined in the schema.
    /// These details are used when generating CLR code for multilingual documents/resources.
    /// </summary>
    internal class LanguageInfo: PersistentObjectInfo
    {   
        CodeFieldInfo enumMember;
        int index;

        /// <summary>
        /// An enum member that can be used to specify the index of this language.
        /// </summary>
        public CodeFieldInfo EnumMember
        {
            get { return enumMember; }
        }

        public int Index 
        {
            get { return index; }
        }

        public Language Language
        {
            get { return this.PersistentObject as Language; }
        }

        /// <summary>
        /// Only real languages consume a language number. A missing Language still gets an enum
        /// member, with the placeholder name and index -1, so the enum always has an entry for it.
        /// </summary>
        protected override void Configure()
        {
            string name;

            if (this.Language != null)
            {
                index = this.Context.GetNextLanguageNumber();
                name = this.Language.LocalName;
            }
            else
            {
                index = -1;
                name = "ERROR_NO_LANGUAGE_DEFINED";
            }

            this.enumMember = this.Context.LanguageEnum.CreateEnumField(name, index);
        }
    }
}
