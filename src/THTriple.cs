using System;
using System.Collections.Generic;

namespace WelveRex
{
	/// <summary>
	/// Tuple object that holds three properties.
	/// </summary>
	/// <typeparam name="T"></typeparam>
	/// <typeparam name="U"></typeparam>
	/// <typeparam name="W"></typeparam>
	internal struct THTriple<T, U, W> : IEquatable<THTriple<T, U, W>>
	{
		/// <summary>
		/// Constructor taking three values
		/// </summary>
		/// <param name="first"></param>
		/// <param name="second"></param>
		/// <param name="third"></param>
		public THTriple(T first, U second, W third)
		{
			this.first = first;
			this.second = second;
			this.third = third;
		}

		/// <summary>
		/// Gets the first value of the tuple.
		/// </summary>
		public T First
		{
			get { return first; }
		}

		/// <summary>
		/// Gets the second value of the tuple.
		/// </summary>
		public U Second
		{
			get { return second; }
		}

		/// <summary>
		/// Gets the third value of the tuple.
		/// </summary>
		public W Third
		{
			get { return third; }
		}

		/// <summary>
		/// Returns the hash code for this tuple.
		/// </summary>
		/// <returns></returns>
		public override int GetHashCode()
		{
			// XOR is order-insensitive: swapped values of the same type, or two equal fields that
			// cancel out, give the same hash. Equals still tells them apart.
			return (first != null ? first.GetHashCode() : 0) ^
				(second != null ? second.GetHashCode() : 0) ^
				(third != null ? third.GetHashCode() : 0);
		}

		/// <summary>
		/// Returns a value that indicates if the current tuple is equal to another tuple
		/// </summary>
		/// <param name="obj">The tuple to compare to</param>
		/// <returns>True if the both tuples are equal, false otherwise.</returns>
		public override bool Equals(object obj)
		{
			// Comparing exact types makes null, or a boxed triple with different type arguments,
			// unequal instead of failing the cast.
			if (obj == null || GetType() != obj.GetType())
				return false;

			var t = (THTriple<T, U, W>)obj;
			return Equals(t);
		}

		/// <summary>
		/// Returns a value that indicates if the current tuple is equal to another tuple
		/// </summary>
		/// <param name="other">The tuple to compare to</param>
		/// <returns>True if the both tuples are equal, false otherwise.</returns>
		public bool Equals(THTriple<T, U, W> other)
		{
			// EqualityComparer<T>.Default uses IEquatable<T> where available, handles nulls, and
			// avoids boxing value types.
			return EqualityComparer<T>.Default.Equals(other.first, first) &&
				EqualityComparer<U>.Default.Equals(other.second, second) &&
				EqualityComparer<W>.Default.Equals(other.third, third);
		}

		/// <summary>
		/// Readonly fields cannot be reassigned after construction.
		/// </summary>
		private readonly T first;
		private readonly U second;
		private readonly W third;
	}
}
