/*
 * An array-backed set with Pascal-style operators: + is union, - is difference, * is intersection,
 * <= and >= test subset and superset, and == compares intersection counts. Each operator returns a
 * new SetOf or a bool and leaves both operands unchanged.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace GalnoRix
{
    public class SetOf<T>
    {
        public T[] Values { get; set; }

        public SetOf()
        {
            this.Values = new T[0];
        }

        /// <summary>
        /// Keeps the given array itself, without copying it or removing duplicates.
        /// </summary>
        public SetOf(params T[] values)
        {
            this.Values = values;
        }

        public SetOf(T value)
        {
            this.Values = new T[] { value };
        }

        public bool In(SetOf<T> set)
        {
			return this <= set;
        }

        public static SetOf<T> operator +(SetOf<T> x, SetOf<T> y)
        {
            return new SetOf<T>(x.Values.Union(y.Values).ToArray());
        }

        public static SetOf<T> operator -(SetOf<T> x, SetOf<T> y)
        {
            var result = new SetOf<T>();
            IList<T> Values = new List<T>();
            foreach(T value in x.Values)
            {
                if (!y.Values.Contains(value))
                    Values.Add(value);
            }
            result.Values = Values.ToArray();
            return result;
        }

        public static SetOf<T> operator *(SetOf<T> x, SetOf<T> y)
        {
            return new SetOf<T>(x.Values.Intersect(y.Values).ToArray());
        }

        public static bool operator <=(SetOf<T> x, SetOf<T> y)
        {
			// Intersect returns distinct values, so duplicates in x make this false: x {1,1} and y
			// {1} give a count of 1 against a length of 2.
			return x.Values.Intersect(y.Values).Count() == x.Values.Length;
        }

        public static bool operator >=(SetOf<T> x, SetOf<T> y)
        {
			return y.Values.Intersect(x.Values).Count() == y.Values.Length;
        }

        public static bool operator ==(SetOf<T> x, SetOf<T> y)
        {
			var intersect = x.Values.Intersect(y.Values);
			int intersectCount = intersect.Count();
			// Both sets must have exactly as many values as their common part: {1,2} and {2,1} are
			// equal, while {1} and {1,2} are not.
			return intersectCount == x.Values.Length && intersectCount == y.Values.Length;
        }

        public static bool operator !=(SetOf<T> x, SetOf<T> y)
        {
            return !(x == y);
        }
    }
}
