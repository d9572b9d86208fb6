/*
 * Exception for a value whose data type does not suit the operation; it carries no data.
 */
using System;

namespace LorvaVel.EntityModel
{
    public class InvalidDataTypeException : Exception
    {
        public InvalidDataTypeException() : base(Res.Text("The data type of the value specified is not valid for this operation.")) { }
    }
}
