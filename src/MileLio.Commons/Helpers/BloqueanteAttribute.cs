/*
 * Marker attribute with no members that may be applied only to methods.
 */
using System;

namespace MileLio.Commons.Helpers
{
    [AttributeUsage(AttributeTargets.Method)]
    public class BloqueanteAttribute : Attribute
    {
    }
}
