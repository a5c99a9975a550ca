/*
 * Exception for invalid input or missing divider maps during dividing.
 */
using System;

namespace BlockGenerator.Geometry
{
    public class DivideAllException : AggregateException
    {
        public DivideAllException(string message) : base(message) { }        
    }
}
