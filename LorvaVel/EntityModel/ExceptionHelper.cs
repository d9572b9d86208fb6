/*
 * Turns a failed status on a result object into a thrown exception that carries that object's
 * Messages. Each ThrowOnFail overload reads ReturnCode and applies its own failure rule. The
 * two-argument forms let the caller choose the exception type, and ThrowException builds it,
 * defaulting to OperationException.
 */
using System;
using System.Collections.Generic;

namespace LorvaVel.EntityModel
{
    internal static class ExceptionHelper
    {
        /// <summary>
        /// The exception is created by reflection with messages as its only constructor argument.
        /// So exceptionType must derive from Exception and have a public constructor that accepts
        /// that collection; otherwise Activator.CreateInstance throws instead.
        /// </summary>
        private static void ThrowException(ICollection<StatusMessage> messages, Type exceptionType)
        {
            Exception exception;

            if (exceptionType != null)
                exception = (Exception)Activator.CreateInstance(exceptionType, messages);
            else
                exception = new OperationException(messages);

            throw exception;
        }

        public static void ThrowOnFail(Session obj)
        {
            ThrowOnFail(obj, null);
        }

        public static void ThrowOnFail(Session obj, Type exceptionType)
        {
            if (obj.ReturnCode == "ER")
                ThrowException(obj.Messages, exceptionType);
        }

        public static void ThrowOnFail(IBMi obj)
        {
            ThrowOnFail(obj, null);
        }

        public static void ThrowOnFail(IBMi obj, Type exceptionType)
        {
            if (obj.ReturnCode == "ER")
                ThrowException(obj.Messages, exceptionType);
        }

        public static void ThrowOnFail(File file)
        {
            ThrowOnFail(file, null);
        }

        public static void ThrowOnFail(File file, Type exceptionType)
        {
            // Files also count "VE" as a failure. Session and IBMi fail only on "ER", so any other
            // code passes silently.
            if (file.ReturnCode == "ER" || file.ReturnCode == "VE")
                ThrowException(file.Messages, exceptionType);
        }

        public static void ThrowOnFail(IBMiSubmit submit)
        {
            ThrowOnFail(submit, null);
        }

        public static void ThrowOnFail(IBMiSubmit file, Type exceptionType)
        {
            // Here any code other than "OK" fails, the same rule the three remaining overloads
            // use.
            if (file.ReturnCode != "OK")
                ThrowException(file.Messages, exceptionType);
        }

        public static void ThrowOnFail(LorvaVel.Function function)
        {
            // No exception type can be chosen here, so this always throws OperationException.
            if (function.ReturnCode != "OK")
                throw new OperationException(function.Messages);
        }

        public static void ThrowOnFail(IBMiDataArea obj)
        {
            if (obj.ReturnCode != "OK")
                throw new OperationException(obj.Messages);
        }

        public static void ThrowOnFail(IBMiEmail obj)
        {
            if (obj.ReturnCode != "OK")
                throw new OperationException(obj.Messages);
        }
    }
}
