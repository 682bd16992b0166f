using System.Collections.Generic;

namespace melveLia.pSystemClr.ContainerClr
{
    /// <summary>
    /// Ascending set of data indices.
    /// </summary>
    public class CIndexSet : List<int>
    {
        public CIndexSet()
        { }

        public CIndexSet(int capacity)
            : base(capacity)
        { }

        /// <summary>
        /// Appends without searching; the caller adds in ascending order.
        /// </summary>
        public void AddBack(int index)
        {
            base.Add(index);
        }

        /// <summary>
        /// Inserts at its sorted place; an index already held is not added twice.
        /// </summary>
        public new void Add(int index)
        {
            int i = BinarySearch(index);
            if (i < 0)
                Insert(~i, index);
        }

        public void AddRange(CIndexSet set)
        {
            foreach (int index in set)
                Add(index);
        }

        /// <summary>
        /// {0, …, n−1}.
        /// </summary>
        public static CIndexSet NewRange(int n)
        {
            var r = new CIndexSet(n);
            for (int i = 0; i < n; i++)
                r.AddBack(i);
            return r;
        }

        /// <summary>
        /// The elements of a that are not in b, in a's order.
        /// </summary>
        public static CIndexSet Cut(CIndexSet a, CIndexSet b)
        {
            var r = new CIndexSet(a.Count);
            foreach (int index in a)
                if (b.BinarySearch(index) < 0)
                    r.AddBack(index);
            return r;
        }

        public static CIndexSet FromSorted(IList<int> sorted)
        {
            var r = new CIndexSet(sorted.Count);
            foreach (int index in sorted)
                r.AddBack(index);
            return r;
        }

        /// <summary>
        /// Number of indices held by exactly one of the two sets.
        /// </summary>
        public static int HammingSum(CIndexSet a, CIndexSet b)
        {
            int i = 0, j = 0, sum = 0;
            while (i < a.Count && j < b.Count)
            {
                if (a[i] == b[j]) { i++; j++; }
                else if (a[i] < b[j]) { i++; sum++; }
                else { j++; sum++; }
            }
            return sum + (a.Count - i) + (b.Count - j);
        }
    }
}
