/*
 * Exception with a fixed message for a server lacking a valid license.
 */
using System;

namespace LorvaVel.EntityModel
{
    public class InvalidLicenseException : Exception
    {
        public InvalidLicenseException() : base(Res.Text("The server does not have a valid license.")) { }
    }
}
