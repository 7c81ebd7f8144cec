/*
 * Renders an object as a parenthesized line, its type name followed by its field values, e.g.
 * "(Point 1 'p')" for an int field 1 and a string field "p". ByReflection walks the type hierarchy
 * base-first and appends each instance field: strings get single quotes, lists and dictionaries
 * are expanded by content, and other objects recurse through ByReflection. A per-thread stack of
 * objects currently being rendered stops cycles. The instance methods build one level of text, and
 * nested builders produce the inner parentheses.
 */
using System;
using System.Reflection;
using System.Collections;
using System.Text;

namespace SolteFen.Common
{
	/// <remarks>Subset of Apache Commons Lang ToStringBuilder</remarks>
	public class ToStringBuilder
	{
		/// <remarks>
		/// Contrary to the standard toString method in Java, this one
		/// needs to be static because we can't override object.ToString to take
		/// an argument.
		/// </remarks>
		public static string ByReflection(object o)
		{
			// An object that is already being described further up prints as its type name and
			// "...", so an object graph with a cycle still terminates.
			if (null == described) described = new ArrayList();
			// Reference identity, not Equals, decides a repeat, so separate objects that compare
			// equal still print in full.
			foreach (object outer in described)
			{
				if (ReferenceEquals(outer, o)) return "(" + o.GetType().Name + " ...)";
			}
			described.Add(o);
			try
			{
				HierarchyExtractor extractor = new HierarchyExtractor();
				Type[] hierarchy = extractor.Extract(o.GetType());

				// Extract lists the type first and System.Object last; reversing puts base-class
				// fields before derived ones.
				Array.Reverse(hierarchy);

				ToStringBuilder builder = new ToStringBuilder(o);

				foreach (Type type in hierarchy)
				{
					FieldInfo[] fields = type.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
					foreach (FieldInfo field in fields)
					{
						object value = field.GetValue(o);
						// Nested class objects recurse.
						if (value == null || value is ValueType || value is string || value is IList || value is IDictionary)
						{
							builder.Append(value);
						}
						else
						{
							// The nested text is appended as is, since it already carries its own
							// parentheses.
							builder.AppendMember(ByReflection(value));
						}
					}
				}

				return builder.ToString();
			}
			finally
			{
				// Calls nest, so the last entry is always o; popping it in finally keeps the stack
				// right even when a field read throws.
				described.RemoveAt(described.Count - 1);
			}
		}

		/// <summary>
		/// Per-thread, so renderings running at the same time on different threads do not mistake
		/// each other's objects for cycles; a ThreadStatic field has no per-thread initializer,
		/// hence the lazy creation in ByReflection.
		/// </summary>
		[ThreadStatic]
		private static ArrayList described;

		public class HierarchyExtractor
		{
			public Type[] Extract(Type type)
			{
				ArrayList list = new ArrayList();
				for (; null != type; type = type.BaseType)
				{
					list.Add(type);
				}
				return (Type[])list.ToArray(typeof(Type));
			}
		}

		private StringBuilder stringBuilder;

		public ToStringBuilder(object o)
		{
			stringBuilder = new StringBuilder();
			// The type name opens the text, and ToString adds the surrounding parentheses.
			stringBuilder.Append(o.GetType().Name);
		}

		public ToStringBuilder Append(object o)
		{
			if (null == o) return AppendNull();
			if (o is string) return Append((string) o);
			// List items go back through Append, so a plain object inside a list prints via its
			// own ToString, not by reflection.
			if (o is IList) return AppendMember(ToString((IList) o));
			if (o is IDictionary) return AppendMember(ToString((IDictionary) o));
			return AppendMember(o);
		}

		public override string ToString()
		{
			return "(" + stringBuilder.ToString() + ")";
		}

		private ToStringBuilder AppendNull()
		{
			return AppendMember("null");
		}

		private ToStringBuilder Append(string s)
		{
			if (null == s) return AppendNull();
			return AppendMember(ToString(s));
		}

		private string ToString(IList list)
		{
			ToStringBuilder builder = new ToStringBuilder(list);
			foreach (object item in list)
			{
				builder.Append(item);
			}
			return builder.ToString();
		}

		private string ToString(IDictionary dictionary)
		{
			ToStringBuilder builder = new ToStringBuilder(dictionary);
			// Each entry becomes " (key value)", and keys and values go through ToString(object),
			// so non-collection objects here do use ByReflection, e.g. "(Hashtable ('a' 1))".
			foreach (object key in dictionary.Keys)
			{
				builder.AppendString(" (");
				builder.AppendString(ToString(key));
				builder.AppendString(" ");
				builder.AppendString(ToString(dictionary[key]));
				builder.AppendString(")");
			}
			return builder.ToString();
		}

		private ToStringBuilder AppendMember(object o)
		{
			stringBuilder.Append(" ");
			stringBuilder.Append(o.ToString());
			return this;
		}

		private ToStringBuilder AppendString(string s)
		{
			stringBuilder.Append(s);
			return this;
		}

		private string ToString(object o)
		{
			if (null == o) return "null";
			if (o is string) return ToString((string) o);
			if (o is ValueType) return ToString((ValueType) o);
			if (o is IList) return ToString((IList) o);
			if (o is IDictionary) return ToString((IDictionary) o);
			return ByReflection(o);
		}

		private string ToString(string s)
		{
			return "'" + s + "'";
		}

		private string ToString(ValueType vt)
		{
			return vt.ToString();
		}
	}
}
