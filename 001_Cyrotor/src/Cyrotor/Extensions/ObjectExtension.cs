/*
 * Renders an object graph as indented text through reflection. DumpAsText records the root type
 * for warning messages and hands the object to ObjectDumper. ObjectDumper stores the depth and
 * indent settings in statics and creates a fresh instance for each dump. DumpElement recurses:
 * leaf values print on one line through Format, enumerables print their items between braces, and
 * other objects print their type name and then their public fields and properties sorted by name.
 * Hash codes of visited objects are kept so that a back-reference marker is printed instead of a
 * revisit, and depth past the limit cuts the branch.
 */
#define ENABLE_DIAGNOSTICS
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;

namespace Cyrotor.Extensions
{
	public static class ObjectExtension
	{
        /// <summary>
        /// Set by every DumpAsText call and read only by the warning logged when a member getter
        /// throws, so that warning names the type at the root of the dump.
        /// </summary>
        private static Type rootType; // debug information

        /// <summary>
        /// The object must not be null, because GetType is called on it before anything else.
        /// </summary>
        public static string DumpAsText(this object o, int maxDepth = 5, int indentSize = 2)
        {
            ObjectExtension.rootType = o.GetType(); // debug information
            return ObjectDumper.Dump(o, maxDepth, indentSize);
        }

        /// <summary>
        /// Mark the intrisec struct as dumpable to be inspected like class.
        /// </summary>
        [AttributeUsage(AttributeTargets.Struct)]
        public class DumpableStructAttribute : Attribute { }

        /// <summary>
        /// One instance per dump: content collects every line and exploredElements holds the hash
        /// codes of the objects already printed.
        /// </summary>
        private class ObjectDumper
		{
		    private readonly StringBuilder content;
			private readonly List<int> exploredElements;

			/// <summary>
			/// A public member named "Bytes" is skipped on every type.
			/// </summary>
			private static readonly string[] IgnoreList = new[] { "Bytes" };
			/// <summary>
			/// Dump overwrites these statics before each dump, and the instance methods read them.
			/// </summary>
			private static int maxDepth = 4;
			private static int indentSize = 2;
            
			/// <summary>
			/// WriteLine multiplies this by indentSize, so level 3 with size 2 gives six spaces.
			/// </summary>
			private int indetLevel;
			private int currentDepth;

			private ObjectDumper()
			{
                this.content = new StringBuilder();
                this.exploredElements = new List<int>();
			}

			public static string Dump(object o, int maxDepth, int indentSize)
			{
				ObjectDumper.maxDepth = maxDepth;
				ObjectDumper.indentSize = indentSize;
                var dumper = new ObjectDumper();
				return dumper.DumpElement(o);
			}

            private static bool IsDumpableStruct(object element)
            {
                if (element == null)
                {
                    return false;
                }

                var type = element.GetType();
                // The attribute is looked up on the runtime type, with inheritance included.
                return type.GetCustomAttributes(typeof(DumpableStructAttribute), true).Length > 0;
            }

            /// <summary>
            /// A value is a leaf if it is null, a string, one of the listed game types, has an
            /// interface simply named IGameEntity, or is a value type without
            /// DumpableStructAttribute; a marked struct has its members dumped like a class.
            /// </summary>
            private static bool IsWritable(object element)
            {
                return (element == null) || (element is string) || (element is StaticString)
                       || (element is SimulationPath) || (element is Empire)
                       || (element is IDatatableElement) || (element.GetType().GetInterface("IGameEntity") != null)
                       || ((element is ValueType) && (IsDumpableStruct(element) == false));
            }

            /// <summary>
            /// The checks run in order, so any value type is printed with ToString before the later
            /// type checks apply. For example, the string abc gives "abc", a StaticString is
            /// wrapped in single quotes, and an Empire prints only its Index.
            /// </summary>
            private static string Format(object element)
			{
				if (element == null)
				{
					return "<NULL>";
				}

				if (element is string)
				{
					return string.Format("\"{0}\"", element);
				}

				if (element is StaticString)
				{
					return string.Format("'{0}'", element);
				}

				if (element is ValueType)
				{
					return element.ToString();
				}

				if (element is SimulationPath)
				{
					return element.ToString();
				}

                var empire = element as Empire;
                if (empire != null)
                {
                    return empire.Index.ToString();
                }

                var datatableElement = element as IDatatableElement;
				if (datatableElement != null)
				{
					return string.Concat("<DB>", datatableElement.Name);
				}

				return element.ToString();
			}

			private string DumpElement(object element)
			{
			    // The comparison uses the depth before the increment, so with maxDepth 5 the
			    // nested calls seeing 0 through 5 proceed and the one seeing 6 returns the marker.
			    // Nested callers ignore the return value, so a cut branch adds no lines.
			    if (this.currentDepth++ > maxDepth)
			    {
			        this.currentDepth--;
					return "<MAX_DEPTH>";
			    }

				if (IsWritable(element))
				{
					WriteLine("{0}", Format(element));
				}
				else
				{
					// The element cannot be null here, because IsWritable treats null as a leaf.
					var elementType = element.GetType();

					// Only non-enumerable objects get a type header, an indent and a recorded hash
					// code; the same test further down removes that indent.
					if (!typeof(IEnumerable).IsAssignableFrom(elementType))
					{
						this.WriteLine("[{0}]", elementType.FullName);
                        this.exploredElements.Add(element.GetHashCode());
						this.indetLevel++;
					}

					var enumerableElement = element as IEnumerable;
					if (enumerableElement != null)
					{
						this.WriteLine("{{");
						this.indetLevel++;
						
                        // Strings and StaticStrings are excluded so they take the leaf path.
                        // Nested enumerables get one extra indent and are never checked for
                        // revisits. Other items are checked, except value types, which are always
                        // dumped because equal values share a hash code.
                        foreach (var item in enumerableElement)
						{
                            if (item is IEnumerable && !(item is string || item is StaticString))
							{
								this.indetLevel++;
								this.DumpElement(item);
								this.indetLevel--;
							}
							else
							{
								if (!this.AlreadyExplored(item) || item is ValueType)
								{
									this.DumpElement(item);
								}
								else
								{
									this.WriteLine("[{0}] BIDIRECTIONAL_REFERENCE", item.GetType().FullName);
								}
							}
						}

						this.indetLevel--;
						this.WriteLine("}}");
					}
					else
					{
						// This also returns methods, events and nested types; everything that is
						// not a field or property is skipped below.
						var properties = element.GetType()
							.GetMembers(BindingFlags.Public | BindingFlags.Instance)
							.Where(m => !IgnoreList.Contains(m.Name))
							.OrderBy(m => m.Name);

						foreach (var propertyInfo in properties)
						{
						    var fieldInfo = propertyInfo as FieldInfo;
						    var propInfo = propertyInfo as PropertyInfo;
                            if (fieldInfo == null && propInfo == null)
						    {
                                continue;
						    }

                            var propertyInfoType = fieldInfo != null ? fieldInfo.FieldType : propInfo.PropertyType;
							object elem = null;
                            // A getter that throws, such as an indexer read with no index, is
                            // logged and leaves elem null, so the member prints <NULL> and the
                            // dump goes on.
                            try
                            {
                                elem = fieldInfo != null ? fieldInfo.GetValue(element) : propInfo.GetValue(element, null);
                            }
                            catch (Exception ex)
                            {
                                Diagnostics.LogWarning("[ObjectExtention] Exception raised: {0} >> RootType={5} ElementType={2} Type={3} Name={4} \n{1}", ex.Message, ex.StackTrace, elementType, propertyInfoType, fieldInfo != null ? fieldInfo.Name : propInfo.Name, ObjectExtension.rootType);
                            }

							if (IsWritable(elem))
							{
                                WriteLine("{0}: {1}", propertyInfo.Name, Format(elem));
							}
							else
							{
								// The enumerable test uses the declared member type, not the
								// runtime value. Non-enumerable values are checked and recorded by
								// AlreadyExplored, so the first sighting is dumped and later ones
								// print the back-reference line.
								var isEnumerable = typeof(IEnumerable).IsAssignableFrom(propertyInfoType);
								var isAlreadyListed = false;

								WriteLine("{0}:", propertyInfo.Name);

								if (!isEnumerable)
								{
									isAlreadyListed = this.AlreadyExplored(elem);
								}

								this.indetLevel++;
								if (!isAlreadyListed)
								{
									this.DumpElement(elem);
								}
								else
								{
									WriteLine("[{0}] <BIDIRECTIONAL_REFERENCE>", elem.GetType().FullName);
								}

								this.indetLevel--;
							}
						}
					}

					if (!typeof(IEnumerable).IsAssignableFrom(elementType))
					{
						this.indetLevel--;
					}
				}

				this.currentDepth--;
				// This is the whole buffer built so far, not just this element's text; only the
				// outermost caller uses it.
				return this.content.ToString();
			}

			/// <summary>
			/// Identity is judged by GetHashCode, so distinct objects with equal hash codes count
			/// as explored. The first call for an object returns false and records it, and a second
			/// call returns true. Null is never recorded.
			/// </summary>
			private bool AlreadyExplored(object element)
			{
			    if (element == null)
			    {
			        return false;
			    }

			    var elementHashCode = element.GetHashCode();
				if (this.exploredElements.Contains(elementHashCode))
				{
					return true;
				}

                this.exploredElements.Add(elementHashCode);
				return false;
			}

			/// <summary>
			/// Calls with no arguments still pass an empty array, so string.Format always runs;
			/// that is why WriteLine("{{") writes "{". Lines end with CRLF.
			/// </summary>
			private void WriteLine(string value, params object[] args)
			{
				var indent = new string(' ', indentSize * this.indetLevel);
				if (args != null)
				{
					value = string.Format(value, args);
				}

				this.content.AppendFormat("{0}{1}\r\n", indent, value);
			}
		}
	}
}
