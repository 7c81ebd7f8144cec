/*
 * Checks EqualsBuilder, HashCodeBuilder and ToStringBuilder against a small Shape and Polygon
 * hierarchy. Polygon holds a null field, an optional Shape, a nested ArrayList and a Hashtable, so
 * the reflective calls must walk base-class fields, nulls and nested collections. NewPolygon
 * builds two identical but separate graphs for each comparison, and each test then changes one
 * part of a copy to see that the difference is caught.
 */
namespace SolteFen.Common
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using NUnit.Framework;


    /// <summary>EqualsBuilder, HashCodeBuilder and ToStringBuilder, through their public calls.</summary>
    [TestFixture]
    public class BuildersTests
    {
        private class Shape
        {
            /// <summary>
            /// The field is protected in the base class, so only reflection that reaches up to
            /// Shape sees it; the comparison at 194 and the first value in each ByReflection string
            /// depend on that.
            /// </summary>
            protected string name;
            public Shape(string name) { this.name = name; }
        }

        private class Polygon : Shape
        {
            public int       sides;
            /// <summary>
            /// This field stays null in every polygon built here, so each reflective call meets a
            /// null member; it is the null after 4 in the ToString expectations.
            /// </summary>
            public string    note = null;
            public Shape     inner;
            public ArrayList list      = new ArrayList();
            public Hashtable dictionary = new Hashtable();

            public Polygon(string name, int sides) : base(name) { this.sides = sides; }
        }

        /// <summary>
        /// A fresh graph on each call lets a test alter one copy without touching the other. The
        /// hash expectation at 244 is worked out from exactly this content.
        /// </summary>
        private static Polygon NewPolygon()
        {
            Polygon polygon = new Polygon("square", 4);
            polygon.list.Add("a");
            polygon.list.Add(new ArrayList { 1, 2 });
            polygon.dictionary["k"] = new ArrayList { 3 };
            return polygon;
        }

        [Test]
        public void EqualsBuilder_AppendsMemberByMember()
        {
            Shape shape = new Shape("x");
            Assert.IsTrue(new EqualsBuilder(shape, shape).Append(1, 1).Append("a", "a").Append(null, null).IsEqual());
            Assert.IsFalse(new EqualsBuilder(shape, shape).Append(1, 2).Append("a", "a").IsEqual(), "a later equal pair doesn't raise it");
            Assert.IsFalse(new EqualsBuilder(shape, shape).Append(null, "a").IsEqual());
        }

        [Test]
        public void EqualByReflection_ComparesFieldsFromTheGivenTypeUp()
        {
            Polygon square = NewPolygon();
            Polygon other = NewPolygon();
            Assert.IsTrue(EqualsBuilder.EqualByReflection(square, other));

            other.sides = 5;
            Assert.IsFalse(EqualsBuilder.EqualByReflection(square, other));
            // With typeof(Shape) as the start type, only Shape's fields are compared, so the
            // changed sides no longer counts.
            Assert.IsTrue(EqualsBuilder.EqualByReflection(typeof(Shape), square, other), "Polygon's fields are left out");

            other = NewPolygon();
            other.inner = new Shape("inner");
            Assert.IsFalse(EqualsBuilder.EqualByReflection(square, other), "null against a value");
            Assert.IsFalse(EqualsBuilder.EqualByReflection(new Polygon("square", 4), new Polygon("circle", 4)), "a base-class field");
        }

        [Test]
        public void EqualByReflection_ComparesListsAndDictionariesDeeply()
        {
            Polygon square = NewPolygon();
            Polygon other = NewPolygon();
            ((ArrayList) other.list[1])[1] = 9;
            Assert.IsFalse(EqualsBuilder.EqualByReflection(square, other), "nested list element");

            other = NewPolygon();
            other.list.Add("b");
            Assert.IsFalse(EqualsBuilder.EqualByReflection(square, other), "list length");

            other = NewPolygon();
            ((ArrayList) other.dictionary["k"])[0] = 9;
            Assert.IsFalse(EqualsBuilder.EqualByReflection(square, other), "dictionary value");

            other = NewPolygon();
            other.dictionary.Remove("k");
            other.dictionary["j"] = new ArrayList { 3 };
            Assert.IsFalse(EqualsBuilder.EqualByReflection(square, other), "dictionary key");
        }

        [Test]
        public void EqualByReflection_NullAndWrongTypes()
        {
            Polygon square = NewPolygon();
            Assert.IsFalse(EqualsBuilder.EqualByReflection(square, null));
            Assert.IsFalse(EqualsBuilder.EqualByReflection(square, new Shape("square")));
            // The two objects differ in type, so IsEqual is expected to be false even though the
            // one appended pair matches.
            Assert.IsFalse(new EqualsBuilder(square, "square").Append(1, 1).IsEqual());
            Assert.Throws<ArgumentNullException>(delegate { EqualsBuilder.EqualByReflection(null, square); });
            // The test expects an ArgumentException when the first object is not of the given
            // start type.
            Assert.Throws<ArgumentException>(delegate { EqualsBuilder.EqualByReflection(typeof(Polygon), new Shape("square"), square); });
        }

        [Test]
        public void HashCodeBuilder_CombinesMembersAndCodes()
        {
            HashCodeBuilder builder = new HashCodeBuilder(this, 12, "a");
            builder.AddMember(new ArrayList { 1, 2 });
            builder.AddHashCode(64);
            // The expected value XORs the constructor's 12 and the hash of "a", then each element
            // of the appended list, then the raw 64. An Int32's hash is its own value, so 1 and 2
            // enter unchanged. The object passed first does not appear in the sum.
            Assert.AreEqual(12 ^ "a".GetHashCode() ^ 1 ^ 2 ^ 64, builder.Calculate());
        }

        [Test]
        public void CalculateByReflection_EqualObjectsHashAlike()
        {
            Polygon square = NewPolygon();
            Assert.AreEqual(HashCodeBuilder.CalculateByReflection(NewPolygon()), HashCodeBuilder.CalculateByReflection(square));
            // The sum is sides 4, the name's hash, the list flattened to "a", 1 and 2, and the
            // dictionary's key "k" with its value 3. The null note and inner are not part of it.
            Assert.AreEqual(4 ^ "square".GetHashCode() ^ "a".GetHashCode() ^ 1 ^ 2 ^ "k".GetHashCode() ^ 3,
                            HashCodeBuilder.CalculateByReflection(square));
            Assert.AreEqual("square".GetHashCode(), HashCodeBuilder.CalculateByReflection(typeof(Shape), square));
            Assert.AreEqual(0, HashCodeBuilder.CalculateByReflection(null));
            Assert.Throws<ArgumentException>(delegate { HashCodeBuilder.CalculateByReflection(typeof(Polygon), new Shape("square")); });
        }

        [Test]
        public void ToStringBuilder_AppendsMembers()
        {
            // Each value is written after the type name: strings quoted, null as a word, and a
            // collection as its own parenthesised group.
            Assert.AreEqual("(Shape 1 'a' null (ArrayList))",
                            new ToStringBuilder(new Shape("x")).Append(1).Append("a").Append(null).Append(new ArrayList()).ToString());
        }

        [Test]
        public void ToStringBuilder_ByReflection()
        {
            Polygon square = NewPolygon();
            square.inner = new Shape("inner");
            // Fields come base class first, so name precedes sides, note, inner, list and
            // dictionary. A dictionary entry prints as a (key value) pair.
            Assert.AreEqual("(Polygon 'square' 4 null (Shape 'inner') (ArrayList 'a' (ArrayList 1 2)) (Hashtable ('k' (ArrayList 3))))",
                            ToStringBuilder.ByReflection(square));

            // Square and child now point at each other. Inside child, its inner is square, which
            // is already being written, so it prints as (Polygon ...).
            Polygon child = new Polygon("child", 3);
            child.inner = square;
            square.inner = child;
            Assert.AreEqual("(Polygon 'square' 4 null (Polygon 'child' 3 null (Polygon ...) (ArrayList) (Hashtable)) (ArrayList 'a' (ArrayList 1 2)) (Hashtable ('k' (ArrayList 3))))",
                            ToStringBuilder.ByReflection(square), "a cycle ends at the object already being described");
        }
    }
}
