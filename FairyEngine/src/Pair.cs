/*
 * Holds two read-only values and compares pairs by their contents rather than by reference, with a
 * hash code that agrees with that equality.
 */
using System;

namespace FairyEngine
{
    #region Pair<T, U>

    public class Pair<T, U>
    {
        private readonly T first;
        private readonly U second;

        public T First
        {
            get
            {
                return first;
            }
        }

        public U Second
        {
            get
            {
                return second;
            }
        }

        public Pair(T first, U second)
        {
            this.first = first;
            this.second = second;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (obj == this)
            {
                return true;
            }

            // as accepts only this Pair<T, U> type or a subclass, so pairs with different type
            // arguments are never equal.
            Pair<T, U> pair = obj as Pair<T, U>;
            if (pair == null)
            {
                return false;
            }

            // Two null firsts count as equal, one null against a value does not, and otherwise the
            // first element's own Equals decides.
            if (first != null || pair.first != null)
            {
                if (first == null || !first.Equals(pair.first))
                {
                    return false;
                }
            }

            if (second != null || pair.second != null)
            {
                if (second == null || !second.Equals(pair.second))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// The hash is the sum of both hashes, with a null adding 0, so equal pairs hash alike.
        /// Order is ignored: Pair(1, 2) and Pair(2, 1) of ints both hash to 3. The sum wraps on
        /// overflow in the default unchecked context.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 0;
            if (first != null)
            {
                hash += first.GetHashCode();
            }

            if (second != null)
            {
                hash += second.GetHashCode();
            }

            return hash;
        }
    }
    #endregion //Pair<T, U>
}
