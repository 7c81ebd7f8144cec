/*
 * Accumulates a single equality verdict across pairs of values. The constructor seeds it with a
 * null and type check on the compared object, each Append call can only clear it, and IsEqual
 * reads it at the end. Lists are compared element by element and dictionaries key by key, both
 * recursing through Append, while other values fall back to Equals. EqualByReflection drives the
 * same builder over every instance field, public or not, declared on the given type and its base
 * types.
 */
using System;
using System.Collections;
using System.Reflection;

namespace SolteFen.Common
{
	/// <summary>Inspired by Apache's Lang EqualsBuilder.</summary>
	public class EqualsBuilder
	{
		/// <summary>
		/// Passes the comparing object's runtime type, so a beingCompared whose type is only a base
		/// of that type starts unequal; with a null doingComparison the check below throws before
		/// the null type is used.
		/// </summary>
		public EqualsBuilder(object doingComparison, object beingCompared)
			: this(null != doingComparison ? doingComparison.GetType() : null, doingComparison, beingCompared) { }

		public EqualsBuilder(Type typeToCompare, object doingComparison, object beingCompared)
		{
			if (null == doingComparison)
				throw new ArgumentNullException("doingComparison", "The object doing the comparison cannot be null.");
			if (!typeToCompare.IsAssignableFrom(doingComparison.GetType()))
				throw new ArgumentException("The object doing the comparison is a " + doingComparison.GetType().Name + ", which is not of the specified type to compare: " + typeToCompare.Name + ".");
			// A null or non-matching beingCompared only starts the verdict as false and raises no
			// exception.
			equal = (null != beingCompared);
			if (equal) equal &= typeToCompare.IsAssignableFrom(beingCompared.GetType());
		}

		private bool equal;

		/// <summary>
		/// Once the verdict is false it stays false, because no path here sets it back to true, so
		/// later matching pairs cannot undo an earlier mismatch.
		/// </summary>
		public EqualsBuilder Append(object o1, object o2)
		{
			if (null == o1 && null == o2)
			{
				//nothing
			}
			else if (null == o1 && null != o2 || null != o1 && null == o2)
			{
				equal = false;
			}
			else
			{
				CompareNonNullEquality(o1, o2);
			}
			return this;
		}

		public static bool EqualByReflection(object doingComparison, object beingCompared)
		{
			return EqualByReflection(null != doingComparison ? doingComparison.GetType() : null, doingComparison, beingCompared);
		}

		public static bool EqualByReflection(Type typeToCompare, object doingComparison, object beingCompared)
		{
			EqualsBuilder builder = new EqualsBuilder(typeToCompare, doingComparison, beingCompared);
			// Returns before reading any field, since FieldInfo.GetValue on an object that is not
			// of the field's declaring type would throw.
			if (!builder.IsEqual()) return false;

			// The walk stops before System.Object, and fields declared in types derived from
			// typeToCompare are not visited.
			for (Type type = typeToCompare; null != type && type != typeof(object); type = type.BaseType)
			{
				FieldInfo[] fields = type.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				for (int i = 0; i < fields.Length; ++i)
					builder.Append(fields[i].GetValue(doingComparison), fields[i].GetValue(beingCompared));
			}

			return builder.IsEqual();
		}

		private void CompareNonNullEquality(object o1, object o2)
		{
			if (o1 is IList && o2 is IList)
			{
				CompareNonNullILists((IList) o1, (IList) o2);
			}
			else if (o1 is IDictionary && o2 is IDictionary)
			{
				CompareNonNullIDictionaries((IDictionary) o1, (IDictionary) o2);
			}
			else
			{
				CompareNonNullObjects(o1, o2);
			}
		}

		private void CompareNonNullObjects(object o1, object o2)
		{
			equal &= o1.Equals(o2);
		}

		private void CompareNonNullILists(IList list1, IList list2)
		{
			// Lists of different lengths are unequal outright; otherwise items are paired by
			// index, so [1, 2] and [2, 1] differ.
			if (list1.Count != list2.Count)
			{
				equal = false;
			}
			else
			{
				for (int i = 0; i < list1.Count; ++i)
				{
					Append(list1[i], list2[i]);
				}
			}
		}

		private void CompareNonNullIDictionaries(IDictionary dict1, IDictionary dict2)
		{
			if (dict1.Count != dict2.Count)
			{
				equal = false;
			}
			else
			{
				// Equal counts plus a matching value in dict2 for every key of dict1 is taken as
				// equality; a key missing from dict2 makes them unequal.
				foreach (object key in dict1.Keys)
				{
					if (!dict2.Contains(key)) equal = false;
					else Append(dict1[key], dict2[key]);
				}
			}
		}

		public bool IsEqual()
		{
			return equal;
		}
	}
}
