/*
 * Reads route-level authorization settings from the application configuration file through
 * System.Configuration. The AuthSettings section holds a collection of route elements keyed by
 * name. Each route gives a path, an optional list of methods, whether authentication is required,
 * and an UnsafeHttpMode value. Two converters turn attribute strings into typed values while the
 * section loads: one splits a comma-separated list, the other parses an enum ignoring case.
 */
using System;
using System.ComponentModel;
using System.Configuration;
using System.Globalization;
using System.Linq;

namespace SimplePolygraphy.Code.Authorization
{
	public class AuthConfig : ConfigurationSection
	{
		/// <summary>
		/// The section has to be registered under this name in the configuration file to be read as
		/// an AuthConfig.
		/// </summary>
		public const string SectionName = "AuthSettings";

		/// <summary>
		/// The empty name with IsDefaultCollection lets route elements sit directly inside the
		/// section element, with no wrapper element around them.
		/// </summary>
		[ConfigurationProperty("", IsDefaultCollection = true)]
		public RouteCollection Routes => (RouteCollection) this[""];
	}

	[ConfigurationCollection(typeof(AuthRouteConfig), AddItemName = "route")]
	public class RouteCollection : ConfigurationElementCollection
	{
		protected override ConfigurationElement CreateNewElement()
		{
			return new AuthRouteConfig();
		}

		/// <summary>
		/// Routes are keyed by Name, so each route entry needs a name that no other route in the
		/// section uses.
		/// </summary>
		protected override object GetElementKey(ConfigurationElement element)
		{
			return ((AuthRouteConfig) element).Name;
		}
	}

	public class AuthRouteConfig : ConfigurationElement
	{
		[ConfigurationProperty("name", IsKey = true, IsRequired = true)]
		public string Name
		{
			get => (string) this["name"];
			set => this["name"] = value;
		}

		[ConfigurationProperty("path", IsKey = false, IsRequired = true)]
		public string Path
		{
			get => (string) this["path"];
			set => this["path"] = value;
		}

		[ConfigurationProperty("methods", IsKey = false, IsRequired = false, DefaultValue = "*")]
		[TypeConverter(typeof(StringArrayConverter))]
		public string[] Methods
		{
			get => (string[]) this["methods"];
            set
            {
                // Assigning null leaves the stored value unchanged instead of clearing it.
                if (value != null)
                {
                    this["methods"] = value;
                }
            }
		}

		[ConfigurationProperty("authRequired", IsKey = false, IsRequired = false, DefaultValue = true)]
		public bool IsAuthRequired
		{
			get => (bool) this["authRequired"];
			set => this["authRequired"] = value;
		}

		[ConfigurationProperty("unsafeHttpMode",
			IsKey = false,
			IsRequired = false,
			DefaultValue = UnsafeHttpMode.Default)]
		[TypeConverter(typeof(EnumConfigConverter<UnsafeHttpMode>))]
		public UnsafeHttpMode UnsafeHttpMode
		{
			get => (UnsafeHttpMode) this["unsafeHttpMode"];
			set => this["unsafeHttpMode"] = value;
		}
	}

	internal class EnumConfigConverter<T> : ConfigurationConverterBase where T : struct
	{
		public override object ConvertFrom(ITypeDescriptorContext ctx, CultureInfo ci, object data)
		{
			// Matching ignores case, so "default" and "DEFAULT" parse to the same member. Text
			// that matches no member yields new T(), the enum's zero value, rather than an error.
			return Enum.TryParse((string)data, true, out T result) ? result : new T();
		}
	}

	internal class StringArrayConverter : ConfigurationConverterBase
	{
		public override object ConvertFrom(ITypeDescriptorContext ctx, CultureInfo ci, object data)
		{
			string input = (string)data;
			if (input == null)
			{
				return new string[] { };
			}
			// Splits on commas, drops empty segments, then trims each one. "GET, POST" gives
			// {"GET", "POST"}, and "GET,,POST" gives the same result.
			return input.Split(',').Where(segment => !string.IsNullOrEmpty(segment)).Select(m => m.Trim()).ToArray();
		}
	}
}
