/*
 * Callback shapes for long-running work that reports through IProgress, plus a document contract
 * for title, dirty state and saving.
 */
namespace Daltavo.VisualStudio
{
    using System;
    using Daltavo.VisualStudio.SchemaModel;
    using Daltavo.VisualStudio.ComponentModel;
    using Daltavo.VisualStudio.ComponentModel.PersistentObjects;
    using Daltavo.VisualStudio.ComponentModel.PersistentObjectFeatures;

    internal delegate void OperationDelegate<T>(T param, IProgress progress);
    internal delegate void WorkUnitDelegate(IProgress progress);
    
    internal interface IDocument
    {
        string Title { get; }

        bool IsDirty { get; set; }

        bool CanSave { get; }

        bool Save(string path);
    }

    /// <summary>
    /// Holds text plus a numeric range and current value; End finishes the report, and nothing here
    /// keeps Current within Min and Max.
    /// </summary>
    internal interface IProgress
    {
        string Title { get; set; }

        string Message { get; set; }

        int MinValue { get; set; }

        int MaxValue { get; set; }

        int CurrentValue { get; set; }

        void End();
    }
}
