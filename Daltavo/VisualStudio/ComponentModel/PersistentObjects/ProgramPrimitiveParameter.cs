/*
 * Abstract base for parameters that carry a single primitive value, where each subclass reports
 * the CLR type that value maps to.
 */
using System;
using System.Runtime.Serialization;


using Daltavo.VisualStudio.ComponentModel.PersistentObjectFeatures;
using Daltavo.VisualStudio.Localizable;

namespace Daltavo.VisualStudio.ComponentModel.PersistentObjects
{
    [DataContract()]
    abstract class ProgramPrimitiveParameter : ProgramParameterBase
    {
        public abstract Type CLRType { get; }
    }
}
