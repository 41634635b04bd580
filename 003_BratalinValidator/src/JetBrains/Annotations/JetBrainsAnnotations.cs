using System;

namespace JetBrains.Annotations
{
    /// <summary>
    /// Indicates that the marked method builds a string from a format pattern and optional arguments.
    /// </summary>
    [AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    internal sealed class StringFormatMethodAttribute : Attribute
    {
        /// <summary>
        /// Initializes new instance of StringFormatMethodAttribute
        /// </summary>
        /// <param name="formatParameterName">Specifies which parameter of an annotated method should be treated as format-string</param>
        public StringFormatMethodAttribute(string formatParameterName)
        {
            // The name must match a parameter of the annotated method; a wrong name is not checked
            // here and simply breaks the tooling hint.
            FormatParameterName = formatParameterName;
        }

        /// <summary>
        /// Gets format parameter name
        /// </summary>
        public string FormatParameterName { get; private set; }
    }

    /// <summary>
    /// Indicates that the marked parameter is expected to hold the name of one of the caller's parameters
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter, AllowMultiple = false, Inherited = true)]
    internal sealed class InvokerParameterNameAttribute : Attribute
    {
    }

    /// <summary>
    /// Indicates that marked element should be localized or not
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
    internal sealed class LocalizationRequiredAttribute : Attribute
    {
        /// <summary>
        /// Initializes new instance of LocalizationRequiredAttribute
        /// </summary>
        public LocalizationRequiredAttribute()
            : this(true)
        {
        }

        /// <summary>
        /// Initializes new instance of LocalizationRequiredAttribute
        /// </summary>
        /// <param name="required"><c>True</c> if value should be localized</param>
        public LocalizationRequiredAttribute(bool required)
        {
            // The parameterless constructor passes true, so a bare attribute means localization is
            // required.
            Required = required;
        }

        /// <summary>
        /// Gets value indicating localization is required
        /// </summary>
        public bool Required { get; private set; }
    }

    /// <summary>
    /// When applied to a target attribute, specifies a requirement for any type marked with
    /// the target attribute to implement or inherit specific type or types
    /// </summary>
    /// <example>
    /// [BaseTypeRequired(typeof(IComponent)] // Specify requirement
    /// <br/>
    /// public class ComponentAttribute : Attribute
    /// <br/>
    /// [Component]                           // ComponentAttribute requires implementing IComponent interface
    /// <br/>
    /// public class MyComponent : IComponent
    /// </example>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    [BaseTypeRequired(typeof (Attribute))]
    internal sealed class BaseTypeRequiredAttribute : Attribute
    {
        /// <summary>
        /// Gets the Type of the required base class or interface.
        /// </summary>
        [NotNull] public Type BaseType { get; private set; }

        /// <summary>
        /// Initializes the new instance of the <see cref="BaseTypeRequiredAttribute"/> class.
        /// </summary>
        /// <param name="baseType">Type of the required base class or interface</param>
        public BaseTypeRequiredAttribute([NotNull] Type baseType)
        {
            // The attribute is marked as requiring Attribute as a base, so it can only go on
            // attribute classes.
            BaseType = baseType;
        }
    }

    /// <summary>
    /// Indicates that IEnumerable, passed as parameter, is enumerated within the method.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter, Inherited = true)]
    internal sealed class InstantHandleAttribute : Attribute
    {
    }

    /// <summary>
    /// Indicates that a method does not make any observable state changes.
    /// The same as <code>System.Diagnostics.Contracts.PureAttribute</code>
    /// </summary>
    /// <example><code>
    /// [Pure] private int Multiply(int x, int y) { return x * y; }
    /// <br/> 
    /// public void Foo() {
    /// <br/>  
    ///   const int a = 2, b = 2;
    /// <br/>  
    ///   Multiply(a, b); // Waring: Return value of pure method is not used
    /// <br/>
    /// }
    /// </code></example>
    [AttributeUsage(AttributeTargets.Method, Inherited = true)]
    internal sealed class PureAttribute : Attribute
    {
    }

    // ASP.NET MVC attributes

    [AttributeUsage(AttributeTargets.Parameter)]
    internal sealed class AspMvcMasterAttribute : Attribute
    {
    }

    /// <summary>
    /// Marks a parameter for tooling only; it adds no behaviour, so removing it changes nothing at
    /// run time.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    internal sealed class AspMvcModelTypeAttribute : Attribute
    {
    }

    /// <summary>
    /// Derives from PathReferenceAttribute, so tooling treats the marked value as a path as well as
    /// a partial view name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter)]
    internal sealed class AspMvcPartialViewAttribute : PathReferenceAttribute
    {
    }

    /// <summary>
    /// Applies to classes and methods, unlike most of the parameter-only attributes here.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    internal sealed class AspMvcSupressViewErrorAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Parameter)]
    internal sealed class AspMvcDisplayTemplateAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Parameter)]
    internal sealed class AspMvcEditorTemplateAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Parameter)]
    internal sealed class AspMvcTemplateAttribute : Attribute
    {
    }

    /// <summary>
    /// Like the partial view attribute, this inherits path handling from PathReferenceAttribute.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter)]
    internal sealed class AspMvcViewAttribute : PathReferenceAttribute
    {
    }

    /// <summary>
    /// Allowed on properties too, so a selector can be named by a member rather than only by an
    /// argument.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Parameter)]
    internal sealed class AspMvcActionSelectorAttribute : Attribute
    {
    }

    /// <summary>
    /// Inherited is set so overrides of a marked method keep the annotation.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter, Inherited = true)]
    internal sealed class RazorSectionAttribute : Attribute
    {
    }

    /// <summary>
    /// The marked element's value may be null.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.Delegate | AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
    internal sealed class CanBeNullAttribute : Attribute
    {
    }

    /// <summary>
    /// The marked element's value is never null.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.Delegate | AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
    internal sealed class NotNullAttribute : Attribute
    {
    }

    /// <summary>
    /// The marked parameter or method names a path; the view attributes derive from it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    internal class PathReferenceAttribute : Attribute
    {
    }
}
