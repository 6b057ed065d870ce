/*
 * Collects debug errors and builds readable dumps of objects. ReportError stores each error
 * together with the game object and path on top of a static context stack, and PrintErrorReport
 * renders the stored errors. The nested Dump builds a tree through a cursor: each Push opens a
 * context, object or array node under the current node, Add appends key/value leaves, and each Pop
 * returns to the parent. ToString then renders the tree from its root. Callers must keep pushes
 * and pops paired, both for the static stack and for a dump.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Diagnostics;

public class AgeDebug
{
	/// <summary>
	/// Filled by ReportError and read by PrintErrorReport; only Clear empties it.
	/// </summary>
	private static List< Error > errors = new List<Error>();
	/// <summary>
	/// The top entry supplies the game object and path to each new error; CurrentContext pushes a
	/// null-object entry when the stack is empty.
	/// </summary>
	private static Stack< Context > contexts = new Stack< Context >();
	/// <summary>
	/// DumpViaReflection skips members declared exactly on these engine base types, so only fields
	/// and properties of derived classes are listed.
	/// </summary>
	private static System.Type[] avoidDeclaringTypes = new System.Type[]
	{
		typeof(System.Object),
		typeof(UnityEngine.Object),
		typeof(UnityEngine.Component),
		typeof(MonoBehaviour)
	};
	
	/// <summary>
	/// Tree of keyed nodes. Group nodes (Context, Object, Array) hold children and a Parent link;
	/// ValueType nodes are leaves.
	/// </summary>
	[System.Serializable]
	public class Dump
	{
		[SerializeField]
		private class DumpContent
		{
			[SerializeField]
			private string key;
			
			// Properties
			public string Key
			{
				get {return key;}
				set {key=value;}
			}
		}
		
		/// <summary>
		/// Parent is the only link the Pop methods follow, so it must be set when the node is
		/// created.
		/// </summary>
		[System.Serializable]
		private class DumpGroupContent : DumpContent
		{			
			[SerializeField]
			private List<DumpContent> content = new List<DumpContent>();
			
			// Properties
			public List<DumpContent> Content
			{
				get {return content;}
				set {content=value;}
			}
			
			public DumpGroupContent Parent
			{
				get;
				set;
			}
		}
		
		[System.Serializable]
		private class Context : DumpGroupContent
		{
			/// <summary>
			/// Wraps the children, separated by a comma and newline, between start and end banners
			/// that carry the key.
			/// </summary>
			public override string ToString ()
			{
				string str = "----------------------------------[Start Context : "+ this.Key+"]----------------------------------\n{\n";
				for (int i = 0; i < this.Content.Count; ++i)
				{
					str += this.Content[ i ].ToString();
					if (i<this.Content.Count - 1)
					{
						str+=",\n";
					}					
				}
				str += "\n}";
				str += "\n" + "----------------------------------[End Context : "+ this.Key+"]----------------------------------\n{\n";
				
				return str;
			}
		}
		
		
		
		[System.Serializable]
		private class Object : DumpGroupContent
		{
			public override string ToString ()
			{
				string str = this.Key+" : \n{\n";
				for (int i = 0; i < this.Content.Count; ++i)
				{
					str += this.Content[ i ].ToString();
					if (i<this.Content.Count - 1)
					{
						str+=",\n";
					}					
				}
				str += "\n}";
				return str;
			}
		}
		

		
		/// <summary>
		/// Renders exactly like Object; only the node type differs.
		/// </summary>
		[System.Serializable]
		private class Array : DumpGroupContent
		{
			public override string ToString ()
			{
				string str = this.Key+" : \n{\n";
				for (int i = 0; i < this.Content.Count; ++i)
				{
					str += this.Content[ i ].ToString();
					if (i<this.Content.Count - 1)
					{
						str+=",\n";
					}					
				}
				str += "\n}";
				return str;
			}
		}
		
		[System.Serializable]
		private class ValueType : DumpContent
		{
			[SerializeField]
			private string value;
			
			// Properties
			public string Value
			{
				get {return value;}
				set {this.value=value;}
			}
			
			/// <summary>
			/// Example: key "Hp" with value "10" renders as "Hp : 10".
			/// </summary>
			public override string ToString ()
			{
				return string.Format ("{0} : {1}",Key,Value);
			}
		}
			
		/// <summary>
		/// Cursor where pushes and adds attach; null before the first push and after the root has
		/// been popped.
		/// </summary>
		private DumpGroupContent currentGroupContent;
		
		/// <summary>
		/// Only the first group pushed while the dump is empty becomes root. A group pushed after
		/// the root has been popped has no parent and does not appear in ToString.
		/// </summary>
		[SerializeField]
		private DumpGroupContent rootGroupContent;
		
		/// <summary>
		/// obj writes its content through the Add/Push methods, and that content lands inside an
		/// Object node named name.
		/// </summary>
		public void DumpDebugObject(string name, IAgeDebugObject obj)
		{
			PushObject(name);
			obj.Dump(this);
			PopObject();
		}
		
		/// <summary>
		/// Resetting both lets the next push start a new root.
		/// </summary>
		public void Clear()
		{
			this.currentGroupContent = null;
			this.rootGroupContent = null;
		}
		
		/// <summary>
		/// The new node is added as a child of the cursor and then becomes the cursor. Example:
		/// PushContext("a"), PushObject("b"), Add("x","1") builds a → b → x : 1.
		/// </summary>
		public void PushContext(string key = "")
		{
			Context context = new Context{ Key = key, Parent = currentGroupContent};
			
			if (currentGroupContent != null)
			{
				currentGroupContent.Content.Add(context);
			}
	
			currentGroupContent = context;
			
			if (rootGroupContent == null)
			{
				rootGroupContent = currentGroupContent;
			}
		}
		
		/// <summary>
		/// The three Pop methods all simply move to the parent, so they are interchangeable.
		/// Popping while the cursor is null throws a NullReferenceException.
		/// </summary>
		public void PopContext()
		{
			currentGroupContent = currentGroupContent.Parent;
		}
		
		public void PushObject(string key = "")
		{
			Object obj = new Object{ Key = key, Parent = currentGroupContent};
			
			if (currentGroupContent != null)
			{
				currentGroupContent.Content.Add(obj);
			}
	
			currentGroupContent = obj;
			
			if (rootGroupContent == null)
			{
				rootGroupContent = currentGroupContent;
			}
		}
		
		public void PopObject()
		{
			currentGroupContent = currentGroupContent.Parent;
		}
		

		public void PushArray(string key = "")
		{
			Array arr = new Array{ Key = key, Parent = currentGroupContent};
			
			if (currentGroupContent != null)
			{
				currentGroupContent.Content.Add(arr);
			}
			
			currentGroupContent = arr;
			
			if (rootGroupContent == null)
			{
				rootGroupContent = currentGroupContent;
			}
		}
		
		public void PopArray()
		{
			currentGroupContent = currentGroupContent.Parent;	
		}
		
		/// <summary>
		/// With no open group, the value is dropped and an error is logged.
		/// </summary>
		public void Add(string key, string value)
		{
			if (currentGroupContent != null)
			{
				currentGroupContent.Content.Add(new ValueType{Key=key, Value = value});
			}
			else
			{
				Age.LogError("Can not add value on dump");
			}
		}
		
		/// <summary>
		/// Writes Type, an optional Path, then each instance field and property, public or not.
		/// Null values become "NULL". An open group is needed first, or every Add only logs an
		/// error. Property getters run here and may throw.
		/// </summary>
		public void DumpViaReflection(object obj, string path = "")
		{
			System.Type type = obj.GetType();
			
			this.Add("Type", type.FullName);
			
			if (!string.IsNullOrEmpty(path))
			{
				this.Add ("Path", path);
			}
			
			System.Reflection.FieldInfo[] fieldInfos = type.GetFields ( System.Reflection.BindingFlags.Instance | 
					                                                    System.Reflection.BindingFlags.Public | 
					                                                    System.Reflection.BindingFlags.NonPublic );
				
			System.Reflection.PropertyInfo[] propertyInfos = type.GetProperties ( System.Reflection.BindingFlags.Instance | 
					                                                               System.Reflection.BindingFlags.Public | 
					                                                               System.Reflection.BindingFlags.NonPublic );
			
			for (int i = 0; i < fieldInfos.Length; ++i)
			{
				if (ShouldAvoidDeclaringType(fieldInfos[i].DeclaringType) == true)
					continue;
				
				string key = fieldInfos[ i ].Name;
				object fieldValue = fieldInfos[ i ].GetValue( obj );
				
				string val = "NULL";
				
				if (fieldValue!=null)
				{
					val = fieldValue.ToString();
				}
				
				this.Add ( key, val);
			}
			
			for (int i = 0; i < propertyInfos.Length; ++i)
			{
				if (ShouldAvoidDeclaringType(propertyInfos[i].DeclaringType) == true)
					continue;
				
				string key = propertyInfos[ i ].Name;
				object propertyValue = null;

				// Indexers need arguments, so they are not read and appear as "NULL".
				System.Reflection.ParameterInfo[] index = propertyInfos[i].GetIndexParameters();
				if (index == null || index.Length == 0)
				{
					propertyValue = propertyInfos[ i ].GetValue( obj, null );
				}
				
				
				string val = "NULL";
				
				if (propertyValue!=null)
				{
					val = propertyValue.ToString();
				}
							
				this.Add ( key, val );
			}
		}
		
		/// <summary>
		/// Returns "null" when nothing has been pushed since creation or Clear.
		/// </summary>
		public override string ToString ()
		{
			if (rootGroupContent == null)
			{
				return "null";
			}
			
			return rootGroupContent.ToString();
		}
		
		/// <summary>
		/// Uses exact type equality, so a subclass of a listed type is not skipped.
		/// </summary>
		private static bool ShouldAvoidDeclaringType(System.Type type)
		{
			for (int i = 0; i < avoidDeclaringTypes.Length; ++i)
			{
				if (type == avoidDeclaringTypes[ i ])
				{
					return true;
				}
			}
			
			return false;
		}
		
	}
	

	public struct Context
	{
		public GameObject GameObject;
		public string Path;
	}
	
	/// <summary>
	/// StackTrace is captured with file information at the moment of the report.
	/// </summary>
	public struct Error
	{
		public string Message;
		public GameObject GameObject;
		public IAgeDebugObject DebugObject;
		public string Path;
		public StackTrace StackTrace;
	}
	
	/// <summary>
	/// Reading this when nothing is pushed leaves a permanent context for a null game object on the
	/// stack.
	/// </summary>
	public static Context CurrentContext
	{
		get
		{
			if (contexts.Count == 0)
			{
				PushContext(null);
			}
			
			return contexts.Peek();
		}
	}
	
	
	public static void ReportError(IAgeDebugObject debugObject, string message)
	{
		// Passing true asks for file and line information; the trace starts with this method's own
		// frame.
		StackTrace stackTrace = new StackTrace(true);
		errors.Add( new Error
		           {
					    DebugObject = debugObject,
			            Message = message,
			            GameObject = CurrentContext.GameObject,
		                Path = CurrentContext.Path,
						StackTrace = stackTrace
		            });
	}

	/// <summary>
	/// Returns true when the condition fails, so callers can write "if (Assert(...)) return;". The
	/// message is formatted with args only on failure.
	/// </summary>
	public static bool Assert(bool condition, IAgeDebugObject debugObject, string message, params object[] args)
	{
		if (condition == false)
		{
			ReportError( debugObject, string.Format(message, args));
			return true;
		}

		return false;
	}
	
	
	/// <summary>
	/// The path is computed now, so later renaming or reparenting of the game object does not
	/// change it.
	/// </summary>
	public static void PushContext(GameObject gameObject)
	{
		contexts.Push(
			          new Context
			          {
					    GameObject = gameObject,
		                Path = AgeProfiler.GameObjectPath.GetPath(gameObject)
			          }
			         );
	}
	
	/// <summary>
	/// Popping an empty stack throws InvalidOperationException.
	/// </summary>
	public static void PopContext()
	{		
		contexts.Pop();
	}
	
	/// <summary>
	/// Clears only the static error list and context stack; Dump instances are separate.
	/// </summary>
	public static void Clear()
	{
		errors.Clear();
		contexts.Clear();
	}
	
	/// <summary>
	/// With summary true, only the header with the count is returned. Otherwise each error adds
	/// "[index] message" and its path; stack traces are not printed.
	/// </summary>
	public static string PrintErrorReport(bool summary = false)
	{
		string returnValue = string.Format("-----[Age Debug Error Report ### Errors Count: {0}]-----\n",errors.Count);
		
		if (summary == false)
		for (int i = 0; i < errors.Count; ++i)
		{
			returnValue+=string.Format("[{0}] {1} \n        at {2}\n",
					                     i,
						                 errors[i].Message,
					                     errors[i].Path);
		}

		return returnValue;
	}
}
