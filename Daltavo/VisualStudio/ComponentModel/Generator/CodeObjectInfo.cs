using System;
using System.CodeDom;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Reflection;
using Daltavo.Util;

namespace Daltavo.VisualStudio.ComponentModel.Generator
{
    internal abstract class CodeObjectInfo
    {
        /// <summary>
        /// Objects whose ActualName is overwritten with this object's chosen name when the
        /// uniqueness pass names it; filled by AddNameDependant, for example by a property that
        /// explicitly implements another one.
        /// </summary>
        private List<CodeObjectInfo> nameDependants = new List<CodeObjectInfo>();
        /// <summary>
        /// When true the uniqueness pass reserves this object's name instead of renaming it, and
        /// '$' is not replaced before sanitizing.
        /// </summary>
        private bool mustUseAssignedName;
        /// <summary>
        /// Set only through Include; objects left false are skipped by both naming passes and by
        /// the uniqueness check.
        /// </summary>
        private bool isIncluded;
        /// <summary>
        /// The requested name before sanitizing; after Preprocess the final name is read from
        /// ActualName.
        /// </summary>
        private string assignedName;

        /// <summary>
        /// Objects without a name of their own return false so the naming passes do not touch them,
        /// while recursion still visits their sub objects.
        /// </summary>
        public virtual bool HasName
        {
            get { return true; }
        }

        /// <summary>
        /// The base class stores no name: the getter yields an empty string and the setter discards
        /// the value, so subclasses map this onto their CodeDOM object's name.
        /// </summary>
        public virtual string ActualName
        {
            get { return ""; }
            set { }
        }

        /// <summary>
        /// Hook run once the object's name is final; overrides write ActualName into reference
        /// expressions or make child names unique.
        /// </summary>
        public virtual void CommitActualName()
        {
        }

        public bool MustUseAssignedName
        {
            get { return mustUseAssignedName; }
            set { mustUseAssignedName = value; }
        }

        public bool IsIncluded
        {
            get { return isIncluded; }
        }

        /// <summary>
        /// Overrides call this first and then add their CodeDOM object to the owning collection.
        /// </summary>
        public virtual void Include()
        {
            isIncluded = true;
        }

        public string AssignedName
        {
            get { return assignedName; }
            set { assignedName = value; }
        }

        public ICollection<CodeObjectInfo> NameDependants
        {
            get { return nameDependants; }
        }

        public CodeObjectInfo(string assignedName)
        {
            this.assignedName = assignedName;
        }

        public virtual IEnumerable<CodeObjectInfo> SubObjects
        {
            get { return new CodeObjectInfo[] { }; }
        }

        public void AddNameDependant(CodeObjectInfo obj)
        {
            nameDependants.Add(obj);
        }

        /// <summary>
        /// Keys compare names case-insensitively and ignoring surrounding spaces, so "Name" and "
        /// name " clash.
        /// </summary>
        protected string GetNameKey(string name)
        {
            return name.ToLowerInvariant().Trim();
        }

        /// <summary>
        /// Renames included, named sub objects so that no two share a key and none uses a key in
        /// prohibitedNames; a null set means nothing is prohibited. Objects that must keep their
        /// assigned name are reserved first, then every other object tries its name, then name1,
        /// name2 and so on. Example: a forced "Value" and a free "value" give the free one
        /// "value1"; a second free "value" tries "value" and "value1" and gets "value2".
        /// </summary>
        protected void EnsureSubObjectsNameUniqueness(Dictionary<string, bool> prohibitedNames)
        {
            // Ensure the names are unique
            var knownName = new Dictionary<string, CodeObjectInfo>();

            if (prohibitedNames == null)
                prohibitedNames = new Dictionary<string, bool>();

            // Collected once so both passes below work on the same set.
            List<CodeObjectInfo> subObjectsWithName = new List<CodeObjectInfo>();
            foreach (CodeObjectInfo obj in this.SubObjects)
            {
                // Do not handle sub objects that is not included
                if (obj.IsIncluded && obj.HasName)
                {
                    subObjectsWithName.Add(obj);
                }
            }

            bool handleKnownName;
            string nameKey;
            foreach (CodeObjectInfo obj in subObjectsWithName)
            {
                // Forced names are claimed before any renaming, so free objects are the ones that
                // move out of their way.
                if (obj.MustUseAssignedName)
                {
                    handleKnownName = true;

                    // Special case: members should separate the CodeMethodReferenceExpression
                    // and CodeMethodInfo in the logic of accepting known names.
                    if (obj is ICodeMemberInfo)
                        handleKnownName = !((ICodeMemberInfo)obj).ImplementInterface;

                    // Explicit interface implementations skip this, so their name neither blocks
                    // other members nor is blocked; being forced, they are not renamed below
                    // either.
                    if (handleKnownName)
                    {
                        nameKey = GetNameKey(obj.ActualName);
                        // A later forced object with the same key replaces the earlier entry.
                        knownName[nameKey] = obj;
                    }
                }
            }

            string name, trialName;
            bool found;
            int n;
            CodeObjectInfo knownObj;
            foreach (CodeObjectInfo obj in subObjectsWithName)
            {
                if (!obj.MustUseAssignedName)
                {
                    name = obj.ActualName;

                    // trialName starts null so the first try is the bare name; later tries append
                    // 1, 2 and so on through the post-increment of n.
                    trialName = null;
                    n = 1;
                    do
                    {
                        if (trialName == null)
                            trialName = name;
                        else
                            trialName = name + (n++);

                        found = prohibitedNames.ContainsKey(GetNameKey(trialName));
                        // A key held by the object itself is not a clash, so the loop only
                        // continues while another object holds it.
                        if (!found && knownName.TryGetValue(GetNameKey(trialName), out knownObj))
                        {
                            found = obj != knownObj;
                        }
                    } while (found);

                    // Recording the chosen name makes later objects in this pass avoid it.
                    knownName[GetNameKey(trialName)] = obj;
                    obj.ActualName = trialName;
                    // Dependants get the same name, which keeps an explicit implementation aligned
                    // with the property it implements.
                    foreach (CodeObjectInfo dependant in obj.NameDependants)
                        dependant.ActualName = trialName;
                }
            }
        }
    }

    internal abstract class CodeObjectInfo<T> : CodeObjectInfo where T : CodeObject, new()
    {
        /// <summary>
        /// Created together with the info object; Include attaches this same instance to its
        /// parent.
        /// </summary>
        private readonly T codeObject = new T();

        public T CodeObject
        {
            get { return codeObject; }
        }

        public CodeObjectInfo(string assignedName)
            : base(assignedName)
        {
        }
    }

    internal class CodeCompileUnitInfo : CodeObjectInfo<CodeCompileUnit>
    {
        private readonly List<CodeNamespaceInfo> namespaces = new List<CodeNamespaceInfo>();

        /// <summary>
        /// The compile unit has no name, so the naming passes only recurse through it into the
        /// namespaces.
        /// </summary>
        public override bool HasName
        {
            get { return false; }
        }

        public CodeNamespaceInfo CreateNamespace(string name)
        {
            var ns = new CodeNamespaceInfo(this, name);
            namespaces.Add(ns);
            return ns;
        }

        public CodeCompileUnitInfo()
            : base(null)
        {
        }

        /// <summary>
        /// Both passes cover the whole tree in turn: every name is sanitized before any uniqueness
        /// check, so comparisons and numbered suffixes work on identifier forms.
        /// </summary>
        public void Preprocess()
        {
            AssignActualNamesRecursively(this);
            CommitActualNamesRecursively(this);
        }

        /// <summary>
        /// Sanitizes the assigned name of each included, named object; recursion goes on into the
        /// sub objects even of objects that are excluded or unnamed.
        /// </summary>
        void AssignActualNamesRecursively(CodeObjectInfo obj)
        {
            if (obj.IsIncluded && obj.HasName)
            {
                // For a namespace "My App.2D" each dotted part is sanitized alone, giving
                // "My_App._2D".
                string name = obj.AssignedName;
                if (!obj.MustUseAssignedName)
                    name = name.Replace("$", "_");
                // A namespace keeps its dots: each of its parts is made an identifier.
                obj.ActualName = obj is CodeNamespaceInfo ? string.Join(".", Array.ConvertAll(name.Split('.'), GetSafeName)) : GetSafeName(name);
            }

            foreach (CodeObjectInfo sub in obj.SubObjects)
                AssignActualNamesRecursively(sub);
        }

        /// <summary>
        /// Parents commit before their children, so a namespace or method has made its children's
        /// names unique before each child writes its ActualName into its references.
        /// </summary>
        void CommitActualNamesRecursively(CodeObjectInfo obj)
        {
            if (obj.IsIncluded && obj.HasName)
                obj.CommitActualName();

            foreach (CodeObjectInfo sub in obj.SubObjects)
                CommitActualNamesRecursively(sub);
        }

        /// <summary>
        /// Trims, replaces every character that is not a letter, digit or underscore with '_', and
        /// puts '_' before a leading digit; an empty or blank name becomes "_". Example: " 3-D view
        /// " trims to "3-D view", becomes "3_D_view", then "_3_D_view".
        /// </summary>
        private string GetSafeName(string name)
        {
            name = name.Trim();
            if (name.Length > 0)
            {
                // The builder is created only at the first invalid character, so a name that is
                // already valid needs none.
                StringBuilder sb = null;
                for (int i = 0; i < name.Length; i++)
                {
                    char c = name[i];
                    bool isValid = c == '_' || char.IsLetter(c) || char.IsDigit(c);

                    if (!isValid)
                    {
                        if (sb == null)
                            sb = new StringBuilder(name);

                        sb[i] = '_';
                    }
                }

                if (sb != null)
                    name = sb.ToString();

                // If the first char is digit, precede an under score to it
                if (char.IsDigit(name[0]))
                    name = "_" + name;
            }
            else
            {
                name = "_";
            }

            return name;
        }

        public override IEnumerable<CodeObjectInfo> SubObjects
        {
            get { return new Util.Enumerable<CodeObjectInfo>(namespaces); }
        }

        public static implicit operator CodeCompileUnit(CodeCompileUnitInfo info)
        {
            return info.CodeObject;
        }
    }

    internal abstract class CodeMemberInfo<T> : CodeObjectInfo<T>, ICodeMemberInfo
        where T : CodeTypeMember, new()
    {
        /// <summary>
        /// Owning type, whose CodeDOM Members collection the subclasses' Include adds to.
        /// </summary>
        private readonly CodeTypeInfo type;

        public CodeTypeInfo Type
        {
            get { return type; }
        }

        public CodeMemberInfo(CodeTypeInfo type, string name)
            : base(name)
        {
            this.type = type;
            // Clears the attributes a new CodeDOM member starts with, so only flags set through
            // AddAttribute, Attributes or the Override helpers apply.
            CodeObject.Attributes = 0;
        }

        /// <summary>
        /// Each flag is OR-ed in, so flags already set are kept.
        /// </summary>
        public void AddAttribute(params MemberAttributes[] attrs)
        {
            foreach (var attr in attrs)
                CodeObject.Attributes |= attr;
        }

        public MemberAttributes Attributes
        {
            get { return CodeObject.Attributes; }
            set { CodeObject.Attributes = value; }
        }

        public override string ActualName
        {
            get { return CodeObject.Name; }
            set { CodeObject.Name = value; }
        }


        #region ICodeMemberInfo Members

        /// <summary>
        /// Plain members report false; method and property types report true when they carry a
        /// PrivateImplementationType, and the uniqueness pass then leaves their name unreserved.
        /// </summary>
        public virtual bool ImplementInterface
        {
            get { return false; }
        }

        #endregion
    }

    internal class CodeMethodBaseInfo<T> : CodeMemberInfo<T>
        where T : CodeMemberMethod, new()
    {
        /// <summary>
        /// Parameters and local variables together form the sub objects whose names this method
        /// makes unique on commit.
        /// </summary>
        private readonly List<CodeMethodParamInfo> parameters = new List<CodeMethodParamInfo>();
        private readonly List<CodeLocalVarInfo> localVars = new List<CodeLocalVarInfo>();

        public CodeMethodBaseInfo(CodeTypeInfo type, string name)
            : base(type, name)
        {
        }

        public CodeMethodParamInfo CreateParam(string name, CodeTypeReference type)
        {
            // The parameter is bound to this method's CodeDOM object but is added to its
            // Parameters only when Include is called on it.
            CodeMethodParamInfo param = new CodeMethodParamInfo(CodeObject, name);
            parameters.Add(param);
            param.CodeObject.Type = type;
            return param;
        }

        public CodeLocalVarInfo CreateLocalVar(string name, CodeTypeReference type, CodeExpression initExpr)
        {
            // An included variable appends its declaration to the method's Statements when Include
            // runs, so the order of Include and AddStatement calls decides where the declaration
            // appears.
            CodeLocalVarInfo localVar = new CodeLocalVarInfo(CodeObject, name);
            localVars.Add(localVar);
            localVar.CodeObject.Type = type;
            localVar.CodeObject.InitExpression = initExpr;
            return localVar;
        }

        public CodeLocalVarInfo CreateLocalVar(string name, Type type, CodeExpression initExpr)
        {
            return CreateLocalVar(name, new CodeTypeReference(type), initExpr);
        }

        public CodeMethodParamInfo CreateParam(string name, Type type)
        {
            return CreateParam(name, new CodeTypeReference(type));
        }

        public void AddStatement(CodeStatement statement)
        {
            CodeObject.Statements.Add(statement);
        }

        /// <summary>
        /// Adds the method to its owning type's Members; this is the same object AddStatement
        /// fills, so statements may be added before or after.
        /// </summary>
        public override void Include()
        {
            base.Include();
            Type.CodeObject.Members.Add(CodeObject);
        }

        public override void CommitActualName()
        {
            base.CommitActualName();
            // Parameters and locals are checked together, so a clash between a parameter and a
            // local is resolved with a numbered suffix unless both are forced.
            EnsureSubObjectsNameUniqueness(null);
        }

        public override IEnumerable<CodeObjectInfo> SubObjects
        {
            get { return new Util.Enumerable<CodeObjectInfo>(parameters, localVars); }
        }

        public override bool ImplementInterface
        {
            // True for explicit interface implementations, which the uniqueness pass does not
            // reserve.
            get { return CodeObject.PrivateImplementationType != null; }
        }
    }

    internal class CodeConstructorInfo : CodeMethodBaseInfo<CodeConstructor>
    {
        public override bool HasName
        {
            // Constructors have no name to assign, so the naming passes skip this object and do
            // not call its CommitActualName.
            get { return false; }
        }

        public CodeExpressionCollection BaseConstructorArgs
        {
            get { return CodeObject.BaseConstructorArgs; }
        }

        public CodeConstructorInfo(CodeTypeInfo type)
            : base(type, null)
        {
        }
    }

    internal class CodeFieldInfo : CodeMemberInfo<CodeMemberField>
    {
        /// <summary>
        /// Every reference expression handed out; CommitActualName writes the final field name into
        /// each one.
        /// </summary>
        private readonly List<CodeFieldReferenceExpression> references = new List<CodeFieldReferenceExpression>();

        /// <summary>
        /// Created on first use and cached, so every caller shares one expression.
        /// </summary>
        private CodeFieldReferenceExpression staticReference;

        public CodeFieldInfo(CodeTypeInfo type, string name)
            : base(type, name)
        {
        }

        public CodeFieldReferenceExpression StaticReference
        {
            get
            {
                if (staticReference == null)
                {
                    // Made with the name as it is at this moment; CommitActualName later
                    // overwrites it with the final one.
                    staticReference = new CodeFieldReferenceExpression(Type, CodeObject.Name);
                    references.Add(staticReference);
                }

                return staticReference;
            }
        }

        public override string ActualName
        {
            get
            { 
                return CodeObject.Name;
            }
            set
            { 
                CodeObject.Name = value;
            }
        }

        public override void CommitActualName()
        {
            base.CommitActualName();

            foreach (CodeFieldReferenceExpression reference in references)
            {
                reference.FieldName = ActualName;
            }
        }

        /// <summary>
        /// Adds the field to its owning type's Members.
        /// </summary>
        public override void Include()
        {
            base.Include();
            Type.CodeObject.Members.Add(CodeObject);
        }

        public CodeFieldReferenceExpression GetFieldReferenceExpression(CodeExpression obj)
        {
            // The field name is left unset here and filled in by CommitActualName, so the
            // expression is only complete after Preprocess.
            CodeFieldReferenceExpression ce = new CodeFieldReferenceExpression();
            ce.TargetObject = obj;
            references.Add(ce);
            return ce;
        }
    }

    internal class CodeLocalVarInfo : CodeObjectInfo<CodeVariableDeclarationStatement>
    {
        /// <summary>
        /// CodeDOM method whose Statements receive the declaration on Include.
        /// </summary>
        private readonly CodeMemberMethod method;

        /// <summary>
        /// Made lazily by Reference; CommitActualName fills its VariableName, which stays unset
        /// until then.
        /// </summary>
        private CodeVariableReferenceExpression reference;

        public CodeMemberMethod Method
        {
            get { return method; }
        }

        public CodeExpression InitExpression
        {
            get { return CodeObject.InitExpression; }
            set { CodeObject.InitExpression = value; }
        }

        public override string ActualName
        {
            get { return CodeObject.Name; }
            set { CodeObject.Name = value; }
        }

        public override void CommitActualName()
        {
            base.CommitActualName();
            if (reference != null)
                reference.VariableName = ActualName;
        }

        public CodeLocalVarInfo(CodeMemberMethod method, string name)
            : base(name)
        {
            this.method = method;
        }

        public override void Include()
        {
            base.Include();
            // Appends the declaration at the current end of the method body, after any statements
            // already added.
            method.Statements.Add(CodeObject);
        }

        public CodeVariableReferenceExpression Reference
        {
            get
            {
                if (reference == null)
                    reference = new CodeVariableReferenceExpression();

                return reference;
            }
        }
    }

    internal class CodeMethodInfo : CodeMethodBaseInfo<CodeMemberMethod>
    {
        /// <summary>
        /// Created lazily; its target and method name are set only in CommitActualName.
        /// </summary>
        private CodeMethodReferenceExpression staticReference;

        public CodeMethodInfo(CodeTypeInfo type, string name)
            : base(type, name)
        {
        }

        public CodeMethodReferenceExpression StaticReference
        {
            get
            {
                if (staticReference == null)
                {
                    staticReference = new CodeMethodReferenceExpression();
                }

                return staticReference;
            }
        }

        /// <summary>
        /// A StaticReference placed in statements stays without a target and a name until
        /// Preprocess commits the names.
        /// </summary>
        public override void CommitActualName()
        {
            base.CommitActualName();
            if (staticReference != null)
            {
                staticReference.TargetObject = new CodeTypeReferenceExpression(Type.Reference);
                staticReference.MethodName = ActualName;
            }
        }

        /// <summary>
        /// Same as the overload below, for callers that do not need the created parameters.
        /// </summary>
        public void Override(Type baseType, string methodName)
        {
            baseType.GetMethod(methodName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            CodeMethodParamInfo[] prms;
            Override(baseType, methodName, out prms);
        }

        /// <summary>
        /// The base type must have exactly one public or non-public instance method with this name;
        /// otherwise GetMethod throws or returns null and the return type cannot be read.
        /// </summary>
        public void Override(Type baseType, string methodName, out CodeMethodParamInfo[] parameters)
        {
            var baseMethod = baseType.GetMethod(methodName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);

            // An override must keep the base method's name, so the name is forced and kept out of
            // renaming.
            this.MustUseAssignedName = true;
            AssignedName = methodName;
            CodeObject.Attributes |= MemberAttributes.Override;
            CodeObject.Attributes |= MemberAttributes.Family;
            CodeObject.ReturnType = new CodeTypeReference(baseMethod.ReturnType);
            
            var prms = new List<CodeMethodParamInfo>();
            CodeMethodParamInfo param;
            // Each base parameter is copied with its name and type and included at once, in
            // declaration order.
            foreach (ParameterInfo parameter in baseMethod.GetParameters())
            {
                param = CreateParam(parameter.Name, new CodeTypeReference(parameter.ParameterType));
                param.Include();
                prms.Add(param);
            }

            parameters = prms.ToArray();
        }

        public void ReturnType(CodeTypeReference type)
        {
            CodeObject.ReturnType = type;
        }

        public void ReturnType(Type type)
        {
            CodeObject.ReturnType = new CodeTypeReference(type);
        }
    }

    internal class CodeMethodParamInfo : CodeObjectInfo<CodeParameterDeclarationExpression>
    {
        /// <summary>
        /// CodeDOM method whose Parameters receive this parameter on Include.
        /// </summary>
        private readonly CodeMemberMethod method;

        /// <summary>
        /// Made lazily by Reference; its VariableName is filled only when the name is committed.
        /// </summary>
        private CodeVariableReferenceExpression reference;

        public CodeMemberMethod Method
        {
            get { return method; }
        }

        public FieldDirection Direction
        {
            get { return CodeObject.Direction; }
            set { CodeObject.Direction = value; }
        }

        public override string ActualName
        {
            get { return CodeObject.Name; }
            set { CodeObject.Name = value; }
        }

        public override void CommitActualName()
        {
            base.CommitActualName();
            if (reference != null)
                reference.VariableName = ActualName;
        }

        public CodeVariableReferenceExpression Reference
        {
            get
            {
                if (reference == null)
                    reference = new CodeVariableReferenceExpression();

                return reference;
            }
        }

        public CodeMethodParamInfo(CodeMemberMethod method, string name)
            : base(name)
        {
            this.method = method;
        }

        public override void Include()
        {
            base.Include();
            // Parameters appear in the signature in the order in which Include is called on them.
            method.Parameters.Add(CodeObject);
        }
    }

    internal class CodeNamespaceInfo : CodeObjectInfo<CodeNamespace>
    {
        /// <summary>
        /// Compile unit whose Namespaces receive this namespace on Include.
        /// </summary>
        private readonly CodeCompileUnit compileUnit;
        private List<CodeTypeInfo> types = new List<CodeTypeInfo>();

        public override IEnumerable<CodeObjectInfo> SubObjects
        {
            get { return new Util.Enumerable<CodeObjectInfo>(types); }
        }

        public override string ActualName
        {
            get { return CodeObject.Name; }
            set { CodeObject.Name = value; }
        }

        public CodeNamespaceInfo(CodeCompileUnit compileUnit, string name)
            : base(name)
        {
            this.compileUnit = compileUnit;
        }

        public override void Include()
        {
            base.Include();
            compileUnit.Namespaces.Add(CodeObject);
        }

        /// <summary>
        /// New types start public and are registered as sub objects, so their names take part in
        /// this namespace's uniqueness pass.
        /// </summary>
        public CodeTypeInfo CreateType(string name)
        {
            CodeTypeInfo typeInfo = new CodeTypeInfo(this, name);
            types.Add(typeInfo);
            typeInfo.CodeObject.Attributes = MemberAttributes.Public;
            return typeInfo;
        }

        public CodeTypeInfo CreateAbstract(string name)
        {
            CodeTypeInfo typeInfo = CreateType(name);
            types.Add(typeInfo);
            typeInfo.CodeObject.TypeAttributes |= TypeAttributes.Abstract;
            return typeInfo;
        }

        public CodeTypeInfo CreateInterface(string name)
        {
            CodeTypeInfo typeInfo = CreateType(name);
            types.Add(typeInfo);
            typeInfo.CodeObject.IsInterface = true;
            return typeInfo;
        }

        /// <summary>
        /// Once the namespace's own name is final, the names of its types are made unique within
        /// it.
        /// </summary>
        public override void CommitActualName()
        {
            base.CommitActualName();
            EnsureSubObjectsNameUniqueness(null);
        }
    }

    internal class CodePropertyInfo : CodeMemberInfo<CodeMemberProperty>
    {
        /// <summary>
        /// Every reference expression handed out; CommitActualName writes the final property name
        /// into each one.
        /// </summary>
        private readonly List<CodePropertyReferenceExpression> references = new List<CodePropertyReferenceExpression>();

        public CodePropertyInfo(CodeTypeInfo type, string name)
            : base(type, name)
        {
            CodeObject.Attributes = 0;
        }

        public override void Include()
        {
            base.Include();
            Type.CodeObject.Members.Add(CodeObject);
        }

        /// <summary>
        /// Explicitly implements the named property of the given interface: the name is forced to
        /// match, and setting PrivateImplementationType keeps it out of the reserved names.
        /// </summary>
        public void Implements(Type type, string name)
        {
            this.MustUseAssignedName = true;
            AssignedName = name;
            CodeObject.PrivateImplementationType = new CodeTypeReference(type);
        }

        /// <summary>
        /// Explicitly implements another generated property by copying its assigned name and type;
        /// as that property's name dependant it takes on any name the uniqueness pass gives that
        /// property.
        /// </summary>
        public void Implements(CodePropertyInfo property)
        {
            this.MustUseAssignedName = true;
            CodeObject.PrivateImplementationType = property.Type;
            AssignedName = property.AssignedName;
            CodeObject.Type = property.CodeObject.Type;
            property.AddNameDependant(this);
        }

        public override bool ImplementInterface
        {
            get { return CodeObject.PrivateImplementationType != null; }
        }

        /// <summary>
        /// Makes the property a protected override whose name is forced to the base property's
        /// name.
        /// </summary>
        public void Override(Type baseType, string propertyName)
        {
            this.MustUseAssignedName = true;
            var baseProp = baseType.GetProperty(propertyName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            AssignedName = propertyName;
            CodeObject.Attributes |= MemberAttributes.Override;
            CodeObject.Attributes |= MemberAttributes.Family;
        }

        public void AddSet(CodeStatement statement)
        {
            CodeObject.HasSet = true;
            CodeObject.SetStatements.Add(statement);
        }

        /// <summary>
        /// CodeStatementCollection.Add wraps the expression in an expression statement.
        /// </summary>
        public void AddSet(CodeExpression expr)
        {
            CodeObject.HasSet = true;
            CodeObject.SetStatements.Add(expr);
        }

        public void AddGet(CodeStatement statement)
        {
            CodeObject.HasGet = true;
            CodeObject.GetStatements.Add(statement);
        }

        /// <summary>
        /// Unlike AddSet, the expression becomes the getter's return value.
        /// </summary>
        public void AddGet(CodeExpression expr)
        {
            CodeObject.HasGet = true;
            CodeObject.GetStatements.Add(new CodeMethodReturnStatement(expr));
        }

        /// <summary>
        /// Declares the accessor without adding statements.
        /// </summary>
        public void AddGet()
        {
            CodeObject.HasGet = true;
        }

        public void AddSet()
        {
            CodeObject.HasSet = true;
        }

        public CodePropertyReferenceExpression GetPropertyReferenceExpression(CodeExpression obj)
        {
            // The property name is left unset here and filled in by CommitActualName.
            CodePropertyReferenceExpression ce = new CodePropertyReferenceExpression();
            ce.TargetObject = obj;
            references.Add(ce);
            return ce;
        }

        public override void CommitActualName()
        {
            base.CommitActualName();

            foreach (CodePropertyReferenceExpression reference in references)
            {
                reference.PropertyName = ActualName;
            }
        }
    }
}
