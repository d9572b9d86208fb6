/*
 * Builds one CodeDOM type declaration and owns the fields, properties, methods and constructors
 * made through its factory methods, which it exposes as its sub-objects. Each base type is
 * recorded twice: once in the declaration's BaseTypes and once in a private list that
 * CommitActualName reads. CommitActualName sets the shared type reference to the
 * namespace-qualified name and gathers the names of visible members of reflected base types, plus
 * the type's own name. It passes those names to EnsureSubObjectsNameUniqueness, then tags classes
 * and structs with DebuggerStepThrough. Include puts the declaration into its namespace, and
 * implicit conversions let the wrapper stand in wherever CodeDOM wants a declaration or a type
 * reference.
 */
namespace Daltavo.VisualStudio.ComponentModel.Generator
{
	using System;
	using System.Collections.Generic;
	using System.CodeDom;
	using System.Reflection;
	using System.Diagnostics;
	using Daltavo.Util;

	class CodeTypeInfo: CodeObjectInfo<CodeTypeDeclaration>
	{
		#region fields

		private readonly List<CodeFieldInfo> fields = new List<CodeFieldInfo>();
		private readonly List<CodePropertyInfo> properties = new List<CodePropertyInfo>();
		private readonly List<CodeMethodInfo> methods = new List<CodeMethodInfo>();
		private readonly List<CodeConstructorInfo> constructors = new List<CodeConstructorInfo>();
		/// <summary>
		/// Holds either Type or CodeTypeInfo entries; only Type entries are scanned for taken
		/// member names.
		/// </summary>
		private readonly List<object> baseTypes = new List<object>();
		/// <summary>
		/// Set by Enumeration and used as the field type by CreateEnumField, so Enumeration must
		/// come first.
		/// </summary>
		private Type enumItemType;
		private readonly CodeNamespaceInfo ns;
		/// <summary>
		/// Created lazily by Reference and shared by every conversion, so references handed out
		/// early receive the final name when CommitActualName runs.
		/// </summary>
		private CodeTypeReference reference;

		#endregion

		#region construction

		public CodeTypeInfo(CodeNamespaceInfo ns, string name): base(name)
		{
			this.ns = ns;
			// New types start out public.
			CodeObject.TypeAttributes = TypeAttributes.Public;
		}

		#endregion

		#region override properties

		public override IEnumerable<CodeObjectInfo> SubObjects
		{
			get { return new Enumerable<CodeObjectInfo>(fields, properties, methods, constructors); }
		}

		public override string ActualName
		{
			get { return CodeObject.Name; }
			set { CodeObject.Name = value; }
		}

		public bool IsPartial
		{
			get{ return CodeObject.IsPartial; }
			set { CodeObject.IsPartial = value; }
		}

		/// <summary>
		/// One shared instance: the collection's Contains compares by reference, so repeated
		/// commits do not add it twice.
		/// </summary>
		static CodeAttributeDeclaration debuggerStepThroughAttribute
			= new CodeAttributeDeclaration(new CodeTypeReference(typeof(DebuggerStepThroughAttribute)));

		/// <summary>
		/// Access values sit in the low three bits. Family is 4, so the first test alone is true
		/// for 4 (protected), 5 (protected internal) and 6 (public). It is false for 3 (internal),
		/// 2 (private protected) and 1 (private).
		/// </summary>
		private bool IsMemberVisible(int attr) // MethodAttributes and FieldAttributes share the same access values
		{
			// Protected, protected internal and public members are visible to a derived class
			return (attr & (int)MethodAttributes.Family) == (int)MethodAttributes.Family ||
				(attr & (int)MethodAttributes.FamORAssem) == (int)MethodAttributes.FamORAssem ||
				(attr & (int)MethodAttributes.Public) == (int)MethodAttributes.Public;
		}

		public override void CommitActualName()
		{
			base.CommitActualName();

			// When Reference was never requested there is nothing to update.
			if (reference != null)
				reference.BaseType = Namespace.ActualName + "." + ActualName;

			var useNames = new Dictionary<string, bool>();
			// validate memebers we do not override base member name
			foreach (var baseType in baseTypes)
			{
				Type baseInfo = baseType as Type;
				if (baseInfo != null)
				{
					foreach (var member in baseInfo.GetMembers(
						BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
					{
						bool accessible = false;
						// Property can be fragmented to Set and Get method which we cannot access
						if (member is PropertyInfo)
						{
							PropertyInfo pi = (PropertyInfo)member;
							// A property counts as taken when any accessor returned here passes
							// the visibility test.
							MethodInfo[] accessors = pi.GetAccessors();
							foreach (MethodInfo m in accessors)
							{
								accessible = IsMemberVisible((int)m.Attributes);
								if (accessible)
									break;
							}
						}
						else if (member is MethodInfo)
						{
							accessible = IsMemberVisible((int)((MethodInfo)member).Attributes);
						}
						else if (member is FieldInfo)
						{
							// Events, nested types and constructors match none of these branches
							// and stay unrecorded.
							accessible = IsMemberVisible((int)((System.Reflection.FieldInfo)member).Attributes);
						}
						// if we can access it, then add
						if (accessible)
						{
							string key = GetNameKey(member.Name);
							useNames[key] = true;
						}
					}
				}
			}

			// Add this type (make sure it won't be renamed for sure)
			useNames[GetNameKey(ActualName)] = true;

			// Runs only after every taken name, the type's own included, is in the dictionary.
			EnsureSubObjectsNameUniqueness(useNames);

			// add <DebuggerStepThrough> if it should
			if (!CodeObject.IsEnum && !CodeObject.IsInterface &&
				!CodeObject.CustomAttributes.Contains(debuggerStepThroughAttribute))
				CodeObject.CustomAttributes.Add(debuggerStepThroughAttribute);
		}

		#endregion

		public CodeNamespaceInfo Namespace
		{
			get { return ns; }
		}

		public void Enumeration(Type itemType)
		{
			this.enumItemType = itemType;
			CodeObject.IsEnum = true;
		}

		#region base types

		public void AddBase(Type type)
		{
			baseTypes.Add(type);
			CodeObject.BaseTypes.Add(type);
		}

		public void AddBase(Type type, params Type[] typeParameters)
		{
			baseTypes.Add(type);
			// The private list keeps the open generic while the declaration gets the constructed
			// type; for example, List<> with int becomes List<int>.
			type = type.MakeGenericType(typeParameters);
			CodeObject.BaseTypes.Add(type);
		}

		// Combination of types (commonly this type nested in another type's base type list)
		public void AddBase(Type type, params CodeTypeInfo[] typeParameters)
		{
			// Each CodeTypeInfo converts through its shared Reference, so these arguments pick up
			// the final names when those types commit.
			List<CodeTypeReference> refs = new List<CodeTypeReference>();
			foreach (var par in typeParameters)
				refs.Add(par);

			baseTypes.Add(type);

			// Generic type does not have real type name nor typeParameters, to produce actual type name that we want,
			// we need to generate new CodeTypeReference object instead of Type... (reflection dislikes this!) ;-(
			string typeName = Utility.NonGenericName(type);

			// Argument references keep the order of typeParameters.
			CodeObject.BaseTypes.Add(new CodeTypeReference(typeName, refs.ToArray()));
		}

		public void AddBase(CodeTypeInfo type)
		{
			// A CodeTypeInfo is not a Type, so CommitActualName skips it when gathering names; the
			// declaration gets its shared Reference through the implicit conversion.
			baseTypes.Add(type);
			CodeObject.BaseTypes.Add(type);
		}

		#endregion

		public MemberAttributes Attributes
		{
			get { return CodeObject.Attributes; }
			set { CodeObject.Attributes = value; }
		}

		public override void Include()
		{
			base.Include();
			// Each call adds the declaration to the namespace again.
			Namespace.CodeObject.Types.Add(CodeObject);
		}

		public CodeConstructorInfo CreateConstructor()
		{
			var result = new CodeConstructorInfo(this);
			constructors.Add(result);
			return result;
		}

		public CodeFieldInfo CreateEnumField(string name, int value)
		{
			return CreateField(name, enumItemType, Expr.Prim(value));
		}

		public CodeFieldInfo CreateField(string name)
		{
			var result = new CodeFieldInfo(this, name);
			fields.Add(result);
			return result;
		}

		public CodeFieldInfo CreateField(string name, Type type, CodeExpression initExpression)
		{
			return CreateField(name, new CodeTypeReference(type), initExpression);
		}

		public CodeFieldInfo CreateField(string name, CodeTypeReference type, CodeExpression initExpression)
		{
			var field = CreateField(name);
			var codeObj = field.CodeObject;
			codeObj.InitExpression = initExpression;
			codeObj.Type = type;
			return field;
		}

		public CodeFieldInfo CreateField(string name, Type type, int rank, CodeExpression initializer)
		{
			var field = CreateField(name);
			var codeObj = field.CodeObject;
			codeObj.InitExpression = initializer;
			// The rank builds an array type; for example, int with rank 2 yields int[,].
			codeObj.Type = new CodeTypeReference(new CodeTypeReference(type), rank);
			return field;
		}

		public CodeFieldInfo CreateField(string name, Type type)
		{
			var field = CreateField(name);
			field.CodeObject.Type = new CodeTypeReference(type);
			return field;
		}

		public CodePropertyInfo CreateProperty(string name, string type)
		{
			return CreateProperty(name, new CodeTypeReference(type));
		}

		public CodePropertyInfo CreateProperty(string name, Type type, int rank)
		{
			return CreateProperty(name, new CodeTypeReference(new CodeTypeReference(type), rank));
		}

		public CodePropertyInfo CreateProperty(string name, Type type)
		{
			return CreateProperty(name, new CodeTypeReference(type));
		}

		public CodePropertyInfo CreateProperty(string name, CodeTypeReference type)
		{
			var result = new CodePropertyInfo(this, name);
			properties.Add(result);
			var codeObj = result.CodeObject;
			codeObj.Type = type;
			return result;
		}

		public CodeMethodInfo CreateMethod(string name)
		{
			var result = new CodeMethodInfo(this, name);
			methods.Add(result);
			return result;
		}

		public CodeTypeReference Reference
		{
			get
			{
				// Starts empty; its BaseType is filled only by CommitActualName.
				if (reference == null) 
					reference = new CodeTypeReference();

				return reference;
			}
		}

		public static implicit operator CodeTypeDeclaration(CodeTypeInfo info)
		{
			return info.CodeObject;
		}

		public static implicit operator CodeTypeReference(CodeTypeInfo info)
		{
			return info.Reference;
		}

		public static implicit operator CodeTypeReferenceExpression(CodeTypeInfo info)
		{
			// Each call creates a new expression, but all of them share the same reference.
			return new CodeTypeReferenceExpression(info.Reference);
		}
	}
}
