/*
 * Declares an empty marker attribute that may be applied only to properties.
 */
using System;

namespace MiriRa.View.Attribute
{
    [AttributeUsage(AttributeTargets.Property)]
    public class AffectsRenderAttribute : System.Attribute
    {
    }
}
