// A one-table model in the shape the designer's generator writes (context, data set, row, table,
// template, columns, fields, texts), plus one server function with a working list.
using System;
using System.Collections.Generic;
using LorvaVel.EntityModel;

namespace Tests.EntityModel
{
    /// <summary>
    /// A single language, value 0; GetLanguage ignores its argument and returns the same Lang for
    /// any code.
    /// </summary>
    public enum Language { English = 0 }

    public class Texts : CultureSpecific
    {
        /// <summary>
        /// One text row of three strings, all null since new string[3] leaves its elements null.
        /// </summary>
        protected override string[][] GetTexts() { return new[] { new string[3] }; }
    }

    public class Fields : FieldContainerBase
    {
        /// <summary>
        /// The fields are static, so the template, row, parameters and working list below all share
        /// these same Field instances.
        /// </summary>
        public static readonly Field CustomerNo = new Field(false, "CUSNO", FieldType.Packed, DataType.Int64, 0, 7, 0, "", 0L, ' ', 0);
        public static readonly Field Name = new Field(false, "NAME", FieldType.Alpha, DataType.String, 1, 30, 0, "", "", ' ', 0);
        public static readonly Field Referrer = new Field(false, "REFNO", FieldType.Packed, DataType.Int64, 2, 7, 0, "", 0L, ' ', 0);
    }

    public class CustomerTemplate : ViewTemplate
    {
        /// <summary>
        /// Every row field is listed, but only CUSNO is a key; each get builds a new array.
        /// </summary>
        protected internal override Field[] AllFields { get { return new[] { Fields.CustomerNo, Fields.Name, Fields.Referrer }; } }
        protected internal override Field[] KeyFields { get { return new[] { Fields.CustomerNo }; } }
        protected internal override ColumnContainer CreateColumnContainer(Context context) { return null; }
        protected override bool HasIdentityColumn { get { return false; } }
        /// <summary>
        /// One shared template serves as both Template and BaseTemplate of the view and as the
        /// row's BaseViewTemplate.
        /// </summary>
        public static readonly CustomerTemplate Instance = new CustomerTemplate();
    }

    public class Customers : View<Customer>
    {
        protected internal override EntityName Name { get { return new EntityName("Customers", "CUSTMST"); } }
        protected internal override ViewTemplate Template { get { return CustomerTemplate.Instance; } }
        protected internal override ViewTemplate BaseTemplate { get { return CustomerTemplate.Instance; } }
    }

    public class Customer : DataObject<Customers>
    {
        /// <summary>
        /// Values are kept by Val under the shared Field; the getter casts, so the stored value
        /// must be a long.
        /// </summary>
        public long CustomerNo { get { return (long)Val(Fields.CustomerNo); } set { Val(Fields.CustomerNo, value); } }
        public string Name { get { return (string)Val(Fields.Name); } set { Val(Fields.Name, value); } }
        public ReferredBy ReferredBy { get { return GetSubList<ReferredBy>(); } }
        /// <summary>
        /// The sub list is fetched by GetSubList and also listed here, so AllSubLists names the
        /// same relationship the property returns.
        /// </summary>
        protected internal override SubListBase[] AllSubLists { get { return new SubListBase[] { ReferredBy }; } }
        protected internal override ViewTemplate BaseViewTemplate { get { return CustomerTemplate.Instance; } }
    }

    /// <summary>One relationship: REFNO of a customer is the key of the customer who referred it.</summary>
    public class ReferredBy : SubObject<Customer, Customers>
    {
        protected internal override RelationshipForeignKeysLocation ForeignKeysLocation { get { return RelationshipForeignKeysLocation.Parent; } }
        protected internal override RelationshipAutoTransferForeignKeyValues ForeignKeysAutoTransfer { get { return RelationshipAutoTransferForeignKeyValues.BeforeDatabaseUpdate; } }
        protected internal override RelationshipAutoTransferForeignKeyValuesFor ForeignKeysAutoTransferFor { get { return RelationshipAutoTransferForeignKeyValuesFor.NewRelation; } }
        protected internal override LinkExpression[] Links { get { return new LinkExpression[] { new ColumnLinkExpression(Fields.CustomerNo, Fields.Referrer) }; } }
    }

    public class Data : DataSet
    {
        /// <summary>
        /// The data set hands out its customer list through GetList.
        /// </summary>
        public DataSetObjectList<Customer> Customers { get { return GetList<Customer>(); } }
    }

    public class Params : FunctionParameters
    {
        public string Name { get { return (string)GetValue(Fields.Name); } set { SetValue(Fields.Name, value); } }
        /// <summary>
        /// Only NAME is declared, the one field that the Name property reads and writes.
        /// </summary>
        protected internal override Field[] GetFields() { return new[] { Fields.Name }; }
    }

    public class CustomerItem : WorkingListItem
    {
        public long CustomerNo { get { return (long)GetValue(Fields.CustomerNo); } set { SetValue(Fields.CustomerNo, value); } }
    }

    public class CustomerList : WorkingList<CustomerItem>
    {
        protected internal override string Name { get { return "CUSLIST"; } }
        protected override int MaxItemCount { get { return 100; } }
        protected internal override Field[] GetFields() { return new[] { Fields.CustomerNo }; }
    }

    public class Lists : WorkingListContainer
    {
        /// <summary>
        /// One list instance per container, returned by both the property and GetWorkingLists, so
        /// both see the same items.
        /// </summary>
        readonly CustomerList customers = new CustomerList();
        public CustomerList Customers { get { return customers; } }
        protected internal override WorkingList[] GetWorkingLists() { return new WorkingList[] { customers }; }
    }

    public class FindInfo : FunctionInvokeInfo<Params, Params, Lists> { }

    public class DataContext : Context<Texts, Data, Language>
    {
        /// <summary>
        /// Public and static: a change here changes the version GetModelVersion reports for every
        /// DataContext.
        /// </summary>
        public static string ModelVersion = "1";

        public DataContext() : base(true) { }

        /// <summary>
        /// Only CUSNO and NAME are found by name; REFNO and any other name give null.
        /// </summary>
        protected override Field GetField(string name) { return name == "CUSNO" ? Fields.CustomerNo : name == "NAME" ? Fields.Name : null; }
        protected override ContextConnectionSettings CreateConnectionSettings() { return new ContextConnectionSettings<Language>(this); }
        protected internal override View[] GetAllViews() { return new View[] { GetEntity<Customers>() }; }
        protected internal override Lang GetLanguage(int language) { return new Lang("English", "ENG", 37, 0); }
        protected override ContextEvents GetContextEvents() { return new ContextEvents(); }
        protected internal override string GetModelVersion() { return ModelVersion; }
        /// <summary>
        /// Codes are 1-based positions in types: Customer is 1, Data 2 and ReferredBy 3. A type not
        /// in the array gives IndexOf -1, so its code is 0, and code 0 or above 3 makes the lookups
        /// below throw IndexOutOfRangeException.
        /// </summary>
        protected internal override long GetCodeFromType(Type type) { return Array.IndexOf(types, type) + 1; }
        protected internal override Type GetTypeFromCode(long code) { return types[code - 1]; }
        protected internal override object CreateObjectFromCode(long code) { return Activator.CreateInstance(types[code - 1]); }
        /// <summary>
        /// The order of this array fixes the codes above, so reordering it changes the code stored
        /// for each type.
        /// </summary>
        static readonly Type[] types = { typeof(Customer), typeof(Data), typeof(ReferredBy) };
    }
}
