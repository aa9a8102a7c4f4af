using System;

namespace OBRELIN.BOM
{
    /// <summary>
    /// Marks a property that a config file holds. Every use passes (true, false); nothing reads the
    /// two flags back, so they are not kept.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class OBRELINConfigAttribute : System.Attribute
    {
        public OBRELINConfigAttribute(bool first, bool second)
        {
        }
    }
}
