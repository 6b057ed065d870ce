/*
 * Serializes objects to JSON, showing only members marked with NetDumpAttribute. DumpAsJson hands
 * Json.NET a shared DumpContractResolver. The resolver scans the public and non-public instance
 * members of each type and makes one JSON property for each attribute found. The attribute's
 * GetMethod picks what is written: the member's raw value, the result of its ToString(), or the
 * result of a named parameterless method. The last two are read through MethodCallValueProvider.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Xml.Serialization;

using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

public static class NetDump
{
	public enum GetMethod
	{
		Value,
		ToString,
		Call
	}

	public static class Helper
	{
		private static readonly DumpContractResolver Resolver = new DumpContractResolver();

		public static string DumpAsJson(object value, bool indent = true)
		{
			return JsonConvert.SerializeObject(value, indent ? Formatting.Indented : Formatting.None, new JsonSerializerSettings
			{
				ContractResolver = Resolver
			});
		}

		private class MethodCallValueProvider : IValueProvider
		{
			private readonly string methodName;
			private readonly MemberInfo memberInfo;

			public MethodCallValueProvider(MemberInfo memberInfo, string methodName)
			{
				this.methodName = methodName;
				this.memberInfo = memberInfo;
			}

			public void SetValue(object target, object value)
			{
				// Values read this way cannot be written back; any attempt throws.
				throw new NotSupportedException();
			}

			public object GetValue(object target)
			{
				// A null member, or a member that is neither a field nor a property, yields null
				// without calling the method.
				object value = GetMember(target);
				if (value == null)
				{
					return null;
				}

				// Looks up a public method with no parameters on the value's runtime type. If
				// there is none, MissingMethodException is thrown and the dump stops.
				var method = value.GetType().GetMethod(methodName, Type.EmptyTypes);
				if (method == null)
				{
					throw new MissingMethodException(methodName);
				}

				var returnValue = method.Invoke(value, null);
				return returnValue;
			}

			private object GetMember(object target)
			{
				FieldInfo fieldInfo = memberInfo as FieldInfo;
				if (fieldInfo != null)
				{
					return fieldInfo.GetValue(target);
				}

				PropertyInfo property = memberInfo as PropertyInfo;
				if (property != null)
				{
					return property.GetValue(target, null);
				}
				return null;
			}
		}

		private class DumpContractResolver : DefaultContractResolver
		{
			static readonly string ReadOnlyToStringMethodName = "ToString";

			static readonly List<JsonProperty> JProperties = new List<JsonProperty>();

			public DumpContractResolver()
			{
			}

			protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
			{
				JProperties.Clear();

				MemberInfo[] members = type.GetMembers(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
				foreach (var member in members)
				{
					// Inherited attributes count too. Members without any are left out of the
					// output.
					var attributes = (NetDumpAttribute[])member.GetCustomAttributes(typeof(NetDumpAttribute), true);
					for (int i = 0; i < attributes.Length; i++)
					{
						var attribute = attributes[i];

						var property = this.CreateProperty(member, memberSerialization);
						JProperties.Add(property);

						property.Readable = true;
						property.PropertyName = !string.IsNullOrEmpty(attribute.Name) ? attribute.Name : member.Name;

						// When a member has more than one attribute, each property gets its index
						// appended: two attributes on Pos give Pos.0 and Pos.1.
						if (attributes.Length > 1)
						{
							property.PropertyName += "." + i;
						}

						switch (attribute.GetMethod)
						{
							case GetMethod.Value:
								break;

							case GetMethod.ToString:
								property.ValueProvider = new MethodCallValueProvider(member, ReadOnlyToStringMethodName);
								break;

							case GetMethod.Call:
								// Call mode needs the attribute's Method property set by name,
								// since no constructor takes it; without it the resolver throws.
								if (string.IsNullOrEmpty(attribute.Method))
								{
									throw new ArgumentNullException();
								}
								property.ValueProvider = new MethodCallValueProvider(member, attribute.Method);
								break;

							default:
								throw new ArgumentOutOfRangeException();
						}
					}
				}

				return JProperties;
			}
		}
	}
}

/// <summary>
/// AllowMultiple lets one member carry several attributes, each dumped as its own property.
/// </summary>
[AttributeUsageAttribute(AttributeTargets.All, AllowMultiple = true)]
public class NetDumpAttribute : Attribute
{
	/// <summary>
	/// An empty name means the output uses the member's own name.
	/// </summary>
	public NetDumpAttribute(string name, NetDump.GetMethod getMethod)
	{
		this.Name = name;
		this.GetMethod = getMethod;
	}

	public NetDumpAttribute(NetDump.GetMethod valueProvider) : this(string.Empty, valueProvider)
	{
	}

	public NetDumpAttribute(string name) : this(name, NetDump.GetMethod.Value)
	{
	}

	public NetDumpAttribute() : this(string.Empty, NetDump.GetMethod.Value)
	{
	}

	public string Name { get; set; }
	public NetDump.GetMethod GetMethod { get; set; }
	public string Method { get; set; }
}
