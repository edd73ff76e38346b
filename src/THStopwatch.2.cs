/*
 * Wraps a Stopwatch with an added TimeSpan offset, so elapsed time can start from, or be set to, a
 * value other than zero. Also defines THTriple, an immutable three-value struct with
 * field-by-field equality and a matching hash, usable as a dictionary key.
 */
using System;
using System.Diagnostics;

namespace WelveRex
{
    public class THStopwatch
    {
        public THStopwatch()
        {
            mOffset = new TimeSpan(0 * TimeSpan.TicksPerSecond);
            // mStopwatch is created stopped, so Elapsed equals the offset alone until Start is
            // called.
            mStopwatch = new Stopwatch();
            Stopwatch.StartNew();
        }

        internal void Start() { mStopwatch.Start(); }
        internal void Reset() { mOffset = new TimeSpan(0); mStopwatch.Reset(); }
        /// <summary>
        /// Seconds become ticks at 10,000,000 per second, e.g. 1.5 gives 15,000,000. Reset also
        /// stops the stopwatch, so Elapsed reads 1.5 s until Start.
        /// </summary>
        internal void Reset(double startSeconds) { long Ticks = (long)(startSeconds * (double)TimeSpan.TicksPerSecond); mOffset = new TimeSpan(Ticks); mStopwatch.Reset(); }
        internal void Stop() { mStopwatch.Stop(); }
        /// <summary>
        /// The setter replaces only the offset and leaves the stopwatch running, so Elapsed
        /// afterwards is the new value plus time already measured.
        /// </summary>
        public TimeSpan Elapsed { get { return mStopwatch.Elapsed + mOffset; } set { mOffset = value; } }

        private Stopwatch mStopwatch;
        private TimeSpan mOffset;
    }

    internal struct THTriple<T, U, W> : IEquatable<THTriple<T, U, W>>
    {
        public THTriple(T first, U second, W third)
        {
            this.first = first;
            this.second = second;
            this.third = third;
        }

        public T First
        {
            get { return first; }
        }

        public U Second
        {
            get { return second; }
        }

        public W Third
        {
            get { return third; }
        }

        public override int GetHashCode()
        {
            // XORs the three hashes, with null counting as 0, so triples that Equals calls equal
            // always get equal hashes.
            return (first == null ? 0 : first.GetHashCode()) ^ (second == null ? 0 : second.GetHashCode()) ^ (third == null ? 0 : third.GetHashCode());
        }

        public override bool Equals(object obj)
        {
            // Requires the exact same type, so a boxed triple with different type arguments is
            // never equal.
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            return Equals((THTriple<T, U, W>)obj);
        }

        public bool Equals(THTriple<T, U, W> other)
        {
            // A null field matches only a null field; otherwise the other's field decides via its
            // own Equals.
            return (other.first == null && this.first == null || other.first != null && other.first.Equals(this.first)) &&
                   (other.second == null && this.second == null || other.second != null && other.second.Equals(this.second)) &&
                   (other.third == null && this.third == null || other.third != null && other.third.Equals(this.third));
        }

        private readonly T first;
        private readonly U second;
        private readonly W third;
    }
}
