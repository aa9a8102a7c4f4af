// Replacement of the MyNX helper library: the mark of the methods NX calls when it loads a library from Startup.
using System;

namespace NXOpen
{
    [AttributeUsage(AttributeTargets.Method)]
    public class StartupAttribute : Attribute
    {
    }
}
