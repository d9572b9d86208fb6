/*
 * Exception for a WHERE clause syntax error; the caller's detail text is appended after the
 * Res.Text header.
 */
using System;

namespace LorvaVel.EntityModel
{
    public class WhereClauseSyntaxErrorException : Exception
    {
        public WhereClauseSyntaxErrorException(string errorMessage) : base(Res.Text("WHERE clause syntax error:\n") + errorMessage) { }
    }
}
