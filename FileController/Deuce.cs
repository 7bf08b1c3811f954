/*
 * Holds a pair of values of two types; pairs sort by the first value only but are equal only when
 * both values match.
 */
using System;


namespace FileController
{
    public class Deuce<X, Y> : IComparable<Deuce<X, Y>>
    {
          X one;
          Y two;

        public X One
        {
            get { return one; }
            set { one = value; }
        }

        public Y Two
        {
            get { return two; }
            set { two = value; }
        }

        public Deuce()
        {

        }

        public Deuce(X pOne, Y pTwo)
        {
            One = pOne;
            Two = pTwo;
        }

        /// <summary>
        /// Only One decides the order: if it implements non-generic IComparable its CompareTo is
        /// used, otherwise (including a null One) the result is 0, so pairs differing only in Two
        /// sort as equal. other must not be null.
        /// </summary>
        public int CompareTo(Deuce<X, Y> other)
        {
            if (One is IComparable)
            {
                return (One as IComparable).CompareTo(other.One);
            }
            return 0;
        }

        public override bool Equals(object obj)
        {
            if (obj is Deuce<X, Y>)
            {
                bool returnValue = true;
                // object.Equals copes with nulls on either side, so two pairs whose members are
                // both null count as equal.
                if (!object.Equals(this.One, (obj as Deuce<X, Y>).One))
                    returnValue = false;
                if (!object.Equals(this.Two, (obj as Deuce<X, Y>).Two))
                    returnValue = false;
                return returnValue;
            }
            else
                return false;
        }

        public override int GetHashCode()
        {
            // XOR of both hashes keeps equal pairs hashing alike, as Equals requires both members
            // to match; a null member hashes as 0.
            return (this.One == null ? 0 : this.One.GetHashCode()) ^ (this.Two == null ? 0 : this.Two.GetHashCode());
        }

        /// <summary>
        /// Shows only One, so a pair displays as its first value; a null One gives an empty string.
        /// </summary>
        public override string ToString()
        {
            return One == null ? string.Empty : One.ToString();
        }
    }
}
