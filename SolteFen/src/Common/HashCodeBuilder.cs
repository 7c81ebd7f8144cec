/*
 * Combines hash codes with XOR. Values registered as members are hashed through GetMemberHashCode,
 * and raw codes added with AddHashCode are mixed in as given, both only when Calculate runs.
 * CalculateByReflection feeds every instance field of the given type and its base types, excluding
 * System.Object, in as members. XOR makes the result independent of the order values were added,
 * and two equal codes cancel, so members 5 and 5 give 0.
 */
using System;
using System.Collections;
using System.Reflection;

namespace SolteFen.Common
{
	/// <summary>Inspired by Apache's Lang HashCodeBuilder.</summary>
	public class HashCodeBuilder
	{
		private int[] codes;
		private object[] members;
		private object parent;

		public HashCodeBuilder(object parent, params object[] members)
		{
			this.parent = parent;
			this.members = members;
			this.codes = new int[0];
		}

		public void AddHashCode(int hashCode)
		{
			// Each call copies into an array one longer, so adding n values one at a time copies
			// roughly n squared over two entries in total.
			int[] newCodes = new int[codes.Length + 1];
			codes.CopyTo(newCodes, 0);
			newCodes[newCodes.Length - 1] = hashCode;
			codes = newCodes;
		}

		public void AddMember(object member)
		{
			object[] newMembers = new object[members.Length + 1];
			members.CopyTo(newMembers, 0);
			newMembers[newMembers.Length - 1] = member;
			members = newMembers;
		}

		public int Calculate()
		{
			int hashCode = 0;
			for (int i = 0; i < members.Length; ++i) hashCode^=GetMemberHashCode(members[i]);
			for (int i = 0; i < codes.Length; ++i) hashCode^=codes[i];
			return hashCode;
		}

		public static int CalculateByReflection(object obj)
		{
			return CalculateByReflection(null != obj ? obj.GetType() : null, obj);
		}

		public static int CalculateByReflection(Type typeToCalculate, object obj)
		{
			// A null object hashes to 0 before the type is checked, so a null type is accepted in
			// that case.
			if (null == obj) return 0;
			if (!typeToCalculate.IsAssignableFrom(obj.GetType()))
				throw new ArgumentException("The given object is a " + obj.GetType().Name + ", which is not of the specified type to calculate: " + typeToCalculate.Name + ".");

			HashCodeBuilder builder = new HashCodeBuilder(obj);
			for (Type type = typeToCalculate; null != type && type != typeof(object); type = type.BaseType)
			{
				FieldInfo[] fields = type.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				for (int i = 0; i < fields.Length; ++i) builder.AddMember(fields[i].GetValue(obj));
			}
			return builder.Calculate();
		}

		private int GetMemberHashCode(object member)
		{
			// Lists and dictionaries hash by their contents rather than their own GetHashCode, so
			// two distinct lists holding equal items hash alike; for a dictionary each key and its
			// value are XORed in together.
			if (null == member) return 0;
			if (member is IList)
			{
				IList list = (IList) member;
				int hashCode = 0;
				for (int i = 0; i < list.Count; ++i) hashCode^=GetMemberHashCode(list[i]);
				return hashCode;
			}
			if (member is IDictionary)
			{
				IDictionary dict= (IDictionary) member;
				int hashCode = 0;
				foreach (object key in dict.Keys)
					hashCode = hashCode^GetMemberHashCode(key)^GetMemberHashCode(dict[key]);
				return hashCode;
			}
			return member.GetHashCode();
		}
	}
}
