/*
 * Declares attribute classes that only carry metadata about code: most are empty markers, and the
 * rest copy a constructor argument into a property with a private setter, so the value is fixed
 * once the attribute is built. No method here reads or acts on any of them. The AttributeUsage on
 * each class limits where it may be placed, and where AllowMultiple is set the same attribute may
 * appear several times on one target.
 */
namespace Lansatia.Base
{
	using System;

	/// <summary>
	/// AttributeTargets.All lets this marker go on any element, including assemblies, modules,
	/// parameters and return values.
	/// </summary>
	[AttributeUsage(AttributeTargets.All)]
	public sealed class AllowBoxingAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.All)]
	public sealed class AllowArrayCovarianceAttribute : Attribute
	{
	}

	/// <summary>
	/// Unlike the markers above, the null markers cannot go on classes or structs, only on members,
	/// parameters and delegates.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Property
		| AttributeTargets.Field | AttributeTargets.Parameter | AttributeTargets.Delegate)]
	public sealed class CanBeNullAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Property
		| AttributeTargets.Field | AttributeTargets.Parameter | AttributeTargets.Delegate)]
	public sealed class NotNullAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Method)]
	public sealed class StringFormatMethodAttribute : Attribute
	{
		public string FormatParameterName { get; private set; }
		/// <summary>
		/// The name is stored exactly as given, with no check that the marked method or constructor
		/// has a parameter of that name.
		/// </summary>
		public StringFormatMethodAttribute(string formatParameterName)
		{
			this.FormatParameterName = formatParameterName;
		}
	};

	[AttributeUsage(AttributeTargets.Parameter)]
	public sealed class InvokerParameterNameAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Method)]
	public sealed class NotifyPropertyChangedInvocatorAttribute : Attribute
	{
		/// <summary>
		/// The parameterless form leaves ParameterName unset, so it reads as null.
		/// </summary>
		public NotifyPropertyChangedInvocatorAttribute()
		{
		}
		public NotifyPropertyChangedInvocatorAttribute(string parameterName)
		{
			this.ParameterName = parameterName;
		}
		public string ParameterName { get; private set; }
	}

	[AttributeUsage(AttributeTargets.All)]
	public sealed class LocalizationRequiredAttribute : Attribute
	{
		/// <summary>
		/// Chains to the bool overload with true, so a bare [LocalizationRequired] gives Required
		/// true and only [LocalizationRequired(false)] gives false.
		/// </summary>
		public LocalizationRequiredAttribute()
			: this(true)
		{
		}

		public LocalizationRequiredAttribute(bool required)
		{
			this.Required = required;
		}

		public bool Required { get; private set; }
	}

	[AttributeUsage(
		AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface)]
	public sealed class CannotApplyEqualityOperatorAttribute : Attribute
	{
	}

	/// <summary>
	/// The attribute is applied to its own class with typeof(Attribute), and AllowMultiple lets one
	/// class record several required base types.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	[BaseTypeRequired(typeof(Attribute))]
	public sealed class BaseTypeRequiredAttribute : Attribute
	{
		public BaseTypeRequiredAttribute([NotNull] Type baseType)
		{
			this.BaseType = baseType;
		}
		[NotNull]
		public Type BaseType { get; private set; }
	}

	/// <summary>
	/// Marks an attribute whose targets are used implicitly (by reflection), so they are not
	/// reported as unused.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class MeansImplicitUseAttribute : Attribute
	{
	}

	/// <summary>
	/// With no AttributeUsage of its own, the language defaults apply: any target, at most once per
	/// target, and inherited by derived classes.
	/// </summary>
	[MeansImplicitUse]
	public sealed class PublicAPIAttribute : Attribute
	{
		/// <summary>
		/// The parameterless form leaves Comment unset.
		/// </summary>
		public PublicAPIAttribute()
		{
		}

		public PublicAPIAttribute([NotNull] string comment)
		{
			this.Comment = comment;
		}

		[NotNull]
		public string Comment { get; private set; }
	}

	[AttributeUsage(AttributeTargets.Parameter)]
	public sealed class InstantHandleAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Method)]
	public sealed class PureAttribute : Attribute
	{
	}

	/// <summary>
	/// The only unsealed attribute here; AspMvcAreaAttribute, AspMvcPartialViewAttribute and
	/// AspMvcViewAttribute derive from it.
	/// </summary>
	[AttributeUsage(AttributeTargets.Parameter)]
	public class PathReferenceAttribute : Attribute
	{
		public PathReferenceAttribute()
		{
		}

		/// <summary>
		/// The base path parameter is itself marked with this same attribute.
		/// </summary>
		public PathReferenceAttribute([PathReference] string basePath)
		{
			this.BasePath = basePath;
		}

		[NotNull]
		public string BasePath
		{
			get;
			private set;
		}
	}

	/// <summary>
	/// AllowMultiple on an assembly target lets one assembly declare several location formats.
	/// </summary>
	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	public sealed class AspMvcAreaMasterLocationFormatAttribute : Attribute
	{
		public AspMvcAreaMasterLocationFormatAttribute(string format)
		{
		}
	}

	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	public sealed class AspMvcAreaPartialViewLocationFormatAttribute : Attribute
	{
		public AspMvcAreaPartialViewLocationFormatAttribute(string format)
		{
		}
	}

	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	public sealed class AspMvcAreaViewLocationFormatAttribute : Attribute
	{
		public AspMvcAreaViewLocationFormatAttribute(string format)
		{
		}
	}

	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	public sealed class AspMvcMasterLocationFormatAttribute : Attribute
	{
		public AspMvcMasterLocationFormatAttribute(string format)
		{
		}
	}

	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	public sealed class AspMvcPartialViewLocationFormatAttribute : Attribute
	{
		public AspMvcPartialViewLocationFormatAttribute(string format)
		{
		}
	}

	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	public sealed class AspMvcViewLocationFormatAttribute : Attribute
	{
		public AspMvcViewLocationFormatAttribute(string format)
		{
		}
	}

	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter)]
	public sealed class AspMvcActionAttribute : Attribute
	{
		public AspMvcActionAttribute()
		{
		}

		/// <summary>
		/// The name is kept as given in AnonymousProperty; the parameterless form leaves it unset.
		/// </summary>
		public AspMvcActionAttribute([NotNull] string anonymousProperty)
		{
			this.AnonymousProperty = anonymousProperty;
		}

		[NotNull]
		public string AnonymousProperty
		{
			get;
			private set;
		}
	}

	/// <summary>
	/// Derives from PathReferenceAttribute, so it also has BasePath, but both of its constructors
	/// call the parameterless base constructor and set only AnonymousProperty.
	/// </summary>
	[AttributeUsage(AttributeTargets.Parameter)]
	public sealed class AspMvcAreaAttribute : PathReferenceAttribute
	{
		public AspMvcAreaAttribute()
		{
		}

		public AspMvcAreaAttribute([NotNull] string anonymousProperty)
		{
			this.AnonymousProperty = anonymousProperty;
		}

		[NotNull]
		public string AnonymousProperty
		{
			get;
			private set;
		}
	}

	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter)]
	public sealed class AspMvcControllerAttribute : Attribute
	{
		public AspMvcControllerAttribute()
		{
		}

		public AspMvcControllerAttribute([NotNull] string anonymousProperty)
		{
			this.AnonymousProperty = anonymousProperty;
		}

		[NotNull]
		public string AnonymousProperty
		{
			get;
			private set;
		}
	}

	[AttributeUsage(AttributeTargets.Parameter)]
	public sealed class AspMvcMasterAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Parameter)]
	public sealed class AspMvcModelTypeAttribute : Attribute
	{
	}

	/// <summary>
	/// Adds nothing but a narrower AttributeUsage; since C# constructors are not inherited, only
	/// the implicit parameterless constructor exists, and BasePath cannot be given.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter)]
	public sealed class AspMvcPartialViewAttribute : PathReferenceAttribute
	{
	}

	/// <summary>
	/// Unlike most AspMvc markers, this one may go on a whole class as well as on a method.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Class)]
	public sealed class AspMvcSupressViewErrorAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Parameter)]
	public sealed class AspMvcDisplayTemplateAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Parameter)]
	public sealed class AspMvcEditorTemplateAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Parameter)]
	public sealed class AspMvcTemplateAttribute : Attribute
	{
	}

	/// <summary>
	/// Like AspMvcPartialViewAttribute, only the parameterless constructor is available here.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter)]
	public sealed class AspMvcViewAttribute : PathReferenceAttribute
	{
	}

	[AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Property)]
	public sealed class AspMvcActionSelectorAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Method)]
	public sealed class RazorSectionAttribute : Attribute
	{
	}
}
