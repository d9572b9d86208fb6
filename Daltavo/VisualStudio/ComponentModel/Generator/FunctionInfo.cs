/*
 * Gathers the generated code elements for one function. Configure runs once from Initialize. It
 * creates the function class and its input, output and working-list container classes in the
 * secondary namespace, and the invoke-info class in the primary namespace. It also adds a property
 * on the context type that exposes the function class. Each working list of the function gets a
 * nested WorkingList wrapper holding its own list and item classes.
 */
using System.CodeDom;
using LorvaVel.EntityModel;
using System.Collections.Generic;
using Daltavo.VisualStudio.ComponentModel.PersistentObjects;

namespace Daltavo.VisualStudio.ComponentModel.Generator
{
    /// <summary>
    /// Contains additional details about a Function or Package defined in the Schema. 
    /// These details are used when generating CLR code for routines.
    /// </summary>
    internal class FunctionInfo : PersistentObjectInfo
    {
        /// <summary>
        /// Pairs one working list of a function with the list class and item class generated for
        /// it.
        /// </summary>
        public class WorkingList
        {
            private readonly CodeTypeInfo workingListType;
            private readonly CodeTypeInfo workingListItemType;
            private readonly Daltavo.VisualStudio.ComponentModel.PersistentObjects.WorkingList persistentObject;

            public CodeTypeInfo WorkingListType
            {
                get { return workingListType; }
            }

            public CodeTypeInfo WorkingListItemType
            {
                get { return workingListItemType; }
            }

            public Daltavo.VisualStudio.ComponentModel.PersistentObjects.WorkingList PersistentObject
            {
                get { return persistentObject; }
            }

            public WorkingList(FunctionInfo parent, Daltavo.VisualStudio.ComponentModel.PersistentObjects.WorkingList workingList)
            {
                // Reads the parent's Context, so the parent must already be initialized; Configure
                // satisfies this by creating the wrappers last.
                Context context = parent.Context;

                persistentObject = workingList;
                // The names combine the function and list names; for example, function CALC with
                // list LINES gives CALC_LINESList here and CALC_LINESItem below.
                workingListType = context.SecondaryNamespace.CreateType(parent.PersistentObject.LocalName + "_" + persistentObject.LocalName + "List");
                // Unlike the list type, the item type goes into the primary namespace.
                workingListItemType = context.PrimaryNamespace.CreateType(parent.PersistentObject.LocalName + "_" + persistentObject.LocalName + "Item");
            }
        }
    
        CodeTypeInfo functionType;
        CodePropertyInfo contextMember;
        CodeTypeInfo inParamType;
        CodeTypeInfo outParamType;
        CodeTypeInfo invokeInfoType;
        CodeTypeInfo workingListContainerType;
        WorkingList[] workingLists;

        public Function PersistentObject
        {
            get { return base.PersistentObject as Function; }
        }

        /// <summary>
        /// The main CLR class that will be generated to represent this function.
        /// </summary>
        public CodeTypeInfo FunctionType
        {
            get { return functionType; }
        }       


        public CodePropertyInfo ContextMember
        {
            get { return contextMember; }
        }

        public CodeTypeInfo InParamType
        {
            get { return inParamType; }
        }

        public CodeTypeInfo OutParamType
        {
            get { return outParamType; }
        }

        public CodeTypeInfo InvokeInfoType
        {
            get { return invokeInfoType; }
        }

        public CodeTypeInfo WorkingListContainerType
        {
            get { return workingListContainerType; }
        }

        public WorkingList[] WorkingLists
        {
            get { return workingLists; }
        }

        protected override void Configure()
        {
            Context context = this.Context;
            Function function = this.PersistentObject;

            functionType = context.SecondaryNamespace.CreateType(function.LocalName + "Function");
            // The context property takes the bare local name without a suffix, and its type is the
            // function class created just above.
            contextMember = context.ContextType.CreateProperty(function.LocalName, functionType);            
            inParamType = context.SecondaryNamespace.CreateType(function.LocalName + "FunctionInput");
            outParamType = context.SecondaryNamespace.CreateType(function.LocalName + "FunctionOutput");
            workingListContainerType = context.SecondaryNamespace.CreateType(function.LocalName + "FunctionLists");
            invokeInfoType = context.PrimaryNamespace.CreateType(function.LocalName + "InvokeInfo");

            // The array is sized to the function's working-list count. Element i wraps
            // function.WorkingLists[i], so both collections keep the same order, and an empty
            // array results when the function has no lists.
            workingLists = new WorkingList[function.WorkingLists.Count];
            for (int i = 0; i < workingLists.Length; i++)
                workingLists[i] = new WorkingList(this, function.WorkingLists[i]);            
        }
    }   
}
