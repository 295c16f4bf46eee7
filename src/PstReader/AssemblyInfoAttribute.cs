/*
 * Attribute whose constructor takes a string and discards it, storing nothing.
 */
using System;

namespace PstReader
{
    class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(string str)
        {
        }
    }
}
