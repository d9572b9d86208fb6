/*
 * Static factory helpers that shorten the building of System.CodeDom expression trees for
 * generated code. Each method wraps exactly one CodeDom constructor. The overloads let callers
 * pass a type as a CodeTypeReference, a name string or a System.Type. The helpers nest, for
 * example Invoke(Cast(t, Prim(x)), "M"), so generator code can write generated calls as nested
 * function calls.
 */
using System;
using System.CodeDom;

namespace Daltavo.VisualStudio.ComponentModel.Generator
{
    /// <summary>
    /// Contains methods for building a System.CodeDom.CodeExpression hierarchy
    /// for nested routine invokation and evaluation.
    /// </summary>
    internal class Expr
    {        
        /// <summary>
        /// These four expression objects are single shared instances, so the same node can appear
        /// in many generated trees; callers should not change them.
        /// </summary>
        public static readonly CodeExpression This = new CodeThisReferenceExpression();
        public static readonly CodeExpression Base = new CodeBaseReferenceExpression();
        public static readonly CodeExpression Null = new CodePrimitiveExpression(null);
        public static readonly CodeExpression PropertySetVar = new CodePropertySetValueReferenceExpression();

        public static CodeExpression Prim(object value)
        {
            return new CodePrimitiveExpression(value);
        }

        public static CodeExpression EnumMember(System.Enum value)
        {
            // Builds a reference to a field of the enum's type, named by value.ToString(). For a
            // member Alpha of enum E it yields E.Alpha in the generated code.
            return new CodeFieldReferenceExpression(new CodeTypeReferenceExpression(value.GetType()), value.ToString());
        }

        public static CodeExpression TypeOf(string type)
        {
            return new CodeTypeOfExpression(type);
        }

        public static CodeExpression TypeOf(CodeTypeReference type)
        {
            return new CodeTypeOfExpression(type);
        }

        public static CodeExpression Invoke(CodeExpression obj, string methodName, params CodeExpression[] parameters)
        {
            return new CodeMethodInvokeExpression(obj, methodName, parameters);
        }

        public static CodeExpression Invoke(string methodName, params CodeExpression[] parameters)
        {
            // Uses the shared This expression as the target, so the call is emitted as a call on
            // the current instance, this.methodName(...).
            return new CodeMethodInvokeExpression(This, methodName, parameters);
        }

        public static CodeExpression InvokeGeneric(CodeExpression obj, string methodName, CodeTypeReference genericParam1, params CodeExpression[] parameters)
        {
            // Builds a method reference with exactly one generic type argument, giving
            // obj.methodName<T>(parameters) in the generated code.
            CodeMethodReferenceExpression methodRef = new CodeMethodReferenceExpression(obj, methodName,
                new CodeTypeReference[] { genericParam1 });

            return new CodeMethodInvokeExpression(methodRef, parameters);
        }

        public static CodeExpression InvokeGeneric(string methodName, CodeTypeReference genericParam1, params CodeExpression[] parameters)
        {
            return InvokeGeneric(This, methodName, genericParam1, parameters);
        }

        public static CodeExpression Cast(CodeTypeReference type, CodeExpression expr)
        {
            return new CodeCastExpression(type, expr);
        }

        public static CodeExpression Cast(string type, CodeExpression expr)
        {
            return new CodeCastExpression(type, expr);
        }

        public static CodeExpression Cast(Type type, CodeExpression expr)
        {
            return new CodeCastExpression(type, expr);
        }

        public static CodeExpression CreateObj(CodeTypeReference type, params CodeExpression[] parameters)
        {
            return new CodeObjectCreateExpression(type, parameters);
        }

        public static CodeExpression CreateObj(Type type, params CodeExpression[] parameters)
        {
            // Wraps the System.Type in a CodeTypeReference so it can reach the same
            // CodeObjectCreateExpression constructor as the overload above.
            return new CodeObjectCreateExpression(new CodeTypeReference(type), parameters);
        }

        public static CodeExpression TypeRef(CodeTypeReference type)
        {
            return new CodeTypeReferenceExpression(type);
        }

        public static CodeExpression CreateArray(Type type, params CodeExpression[] values)
        {
            // The values become the array's initializer elements, so the array length in the
            // generated code equals values.Length.
            return new CodeArrayCreateExpression(new CodeTypeReference(type), values);
        }
    }
}
