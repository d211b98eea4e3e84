using System;
using Renravel.Common.Attribute;
using VelroLor.Framework.Properties;

namespace VelroLor.Framework.Properties
{
    /// <summary>
    /// Indicates that the marked method builds string by format pattern and (optional) arguments.
    /// Parameter, which contains format string, should be given in constructor. 
    /// The format string should be in <see cref="string.Format(string,object[])" />-like form.
    /// </summary>
    [AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public sealed class StringFormatMethodAttribute : Attribute
    {
        /// <param name="formatParameterName">
        /// Specifies which parameter of an annotated method should be treated as format-string
        /// </param>
        public StringFormatMethodAttribute(string formatParameterName)
        {
            // The constructor only stores the name. Nothing here checks that the marked method has
            // a parameter of that name.
            FormatParameterName = formatParameterName;
        }

        /// <summary>
        /// The private setter keeps the value fixed after construction.
        /// </summary>
        public string FormatParameterName { get; private set; }
    }

    /// <summary>
    /// Marks a parameter that receives the name of an invoker parameter.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter, AllowMultiple = false, Inherited = true)]
    public sealed class InvokerParameterNameAttribute : Attribute
    { }

    /// <summary>
    /// Indicates whether the marked element requires localization.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
    public sealed class LocalizationRequiredAttribute : Attribute
    {
        /// <summary>
        /// The parameterless form means localization is required.
        /// </summary>
        public LocalizationRequiredAttribute() : this(true)
        { }

        public LocalizationRequiredAttribute(bool required)
        {
            Required = required;
        }

        /// <summary>
        /// Set only through the constructor, so an applied attribute always carries a value.
        /// </summary>
        public bool Required { get; private set; }
    }

    /// <summary>
    /// Indicates the base type required by the marked attribute.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    [BaseTypeRequired(typeof(Attribute))]
    public sealed class BaseTypeRequiredAttribute : Attribute
    {
        /// <summary>
        /// Holds the type that classes carrying the marked attribute must derive from. This class
        /// is itself marked with typeof(Attribute), so it is meant only for attribute classes.
        /// </summary>
        public BaseTypeRequiredAttribute([NotNull] Type baseType)
        {
            BaseType = baseType;
        }

        /// <summary>
        /// Always the value given to the constructor.
        /// </summary>
        [NotNull]
        public Type BaseType { get; private set; }
    }

    /// <summary>
    /// Indicates that the marked parameter is handled during the invocation.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter, Inherited = true)]
    public sealed class InstantHandleAttribute : Attribute
    { }

    /// <summary>
    /// Indicates that the marked method has no side effects.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, Inherited = true)]
    public sealed class PureAttribute : Attribute
    { }

    // ASP.NET MVC attributes

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class AspMvcAreaMasterLocationFormatAttribute : Attribute
    {
        /// <param name="format">Format pattern of array: {0} - Master name / {1} - Area name / {2} - Controller name</param>
        public AspMvcAreaMasterLocationFormatAttribute(string format)
        { }
    }

    /// <summary>
    /// The format is discarded, as in the other location format attributes, so the pattern exists
    /// only where the attribute is applied. AllowMultiple lets an assembly list several patterns.
    /// For example, "~/Areas/{1}/Views/{2}/{0}.cshtml" with partial view _Nav, area Admin and
    /// controller Home gives "~/Areas/Admin/Views/Home/_Nav.cshtml".
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class AspMvcAreaPartialViewLocationFormatAttribute : Attribute
    {
        /// <param name="format">Format pattern of array: {0} - Partial view name / {1} - Area name / {2} - Controller name</param>
        public AspMvcAreaPartialViewLocationFormatAttribute(string format)
        { }
    }

    /// <summary>
    /// This follows the same placeholder order as the partial view form.
    /// "~/Areas/{1}/Views/{2}/{0}.cshtml" with view Index, area Admin and controller Home gives
    /// "~/Areas/Admin/Views/Home/Index.cshtml".
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class AspMvcAreaViewLocationFormatAttribute : Attribute
    {
        /// <param name="format">Format pattern of array: {0} - View name / {1} - Area name / {2} - Controller name</param>
        public AspMvcAreaViewLocationFormatAttribute(string format)
        { }
    }

    /// <summary>
    /// This form has no area, so the controller moves to {1}. "~/Views/{1}/{0}.master" with master
    /// Site and controller Home gives "~/Views/Home/Site.master".
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class AspMvcMasterLocationFormatAttribute : Attribute
    {
        /// <param name="format">Format pattern of array: {0} - Master name / {1} - Controller name</param>
        public AspMvcMasterLocationFormatAttribute(string format)
        { }
    }

    /// <summary>
    /// The controller is {1} here. "~/Views/{1}/{0}.cshtml" with partial view _Nav and controller
    /// Home gives "~/Views/Home/_Nav.cshtml".
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class AspMvcPartialViewLocationFormatAttribute : Attribute
    {
        /// <param name="format">Format pattern of array: {0} - Partial view name / {1} - Controller name</param>
        public AspMvcPartialViewLocationFormatAttribute(string format)
        { }
    }

    /// <summary>
    /// "~/Views/{1}/{0}.cshtml" with view Index and controller Home gives
    /// "~/Views/Home/Index.cshtml". Several patterns can be listed, and the format itself is not
    /// stored.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class AspMvcViewLocationFormatAttribute : Attribute
    {
        /// <param name="format">Format pattern of array: {0} - View name / {1} - Controller name</param>
        public AspMvcViewLocationFormatAttribute(string format)
        { }
    }
    
    /// <summary>
    /// Same as ASP.NET MVC.
    /// Indicates view master file.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class AspMvcMasterAttribute : Attribute
    { }

    /// <summary>
    /// Same as ASP.NET MVC.
    /// Indicates view model.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class AspMvcModelTypeAttribute : Attribute
    { }

    /// <summary>
    /// Same as ASP.NET MVC.
    /// Indicates partial view.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter)]
    public sealed class AspMvcPartialViewAttribute : PathReferenceAttribute
    { }

    /// <summary>
    /// Same as ASP.NET MVC.
    /// Indicates view error supression.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public sealed class AspMvcSupressViewErrorAttribute : Attribute
    { }

    /// <summary>
    /// Same as ASP.NET MVC.
    /// Indicates display template.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class AspMvcDisplayTemplateAttribute : Attribute
    { }

    /// <summary>
    /// Same as ASP.NET MVC.
    /// Indicates editor template.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class AspMvcEditorTemplateAttribute : Attribute
    { }

    /// <summary>
    /// Same as ASP.NET MVC.
    /// Indicates template.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class AspMvcTemplateAttribute : Attribute
    { }

    /// <summary>
    /// Same as ASP.NET MVC.
    /// Indicates view.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter)]
    public sealed class AspMvcViewAttribute : PathReferenceAttribute
    { }

    /// <summary>
    /// Same as ASP.NET MVC.
    /// Indicates action selector.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Parameter)]
    public sealed class AspMvcActionSelectorAttribute : Attribute
    { }

    /// <summary>
    /// Indicates that the marked parameter is a Razor section.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter, Inherited = true)]
    public sealed class RazorSectionAttribute : Attribute
    { }
}
