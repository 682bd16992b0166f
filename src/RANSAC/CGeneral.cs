using melveLia.pSystemClr.ContainerClr;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;

namespace melveLia.Math3D.RANSAC
{
    public abstract class CBaseProvider<T> : IProvider<T>
    {
        /// <summary>
        /// No new modification is allowed to this objects
        /// </summary>
        protected abstract IProvider<T> StaticProvider { get; }

        public abstract IData<T> NewIData();
        public abstract IModel<T> NewITransfer();

        int mDataSizeToSolve;
        public int DataSizeToSolve
        {
            get
            {
                // Zero means "not yet computed", so a model that reports a size of 0 is asked
                // again on every read.
                if (mDataSizeToSolve == 0)
                {
                    mDataSizeToSolve = NewITransfer().DataSizeToSolve;
                }
                return mDataSizeToSolve;
            }
        }
    }

    /// <summary>
    /// Landmark of the best model so far.
    /// </summary>
    public class CReprojectState
    {
        /// <summary>
        /// ErrorSet along with m_DataIndices,
        /// Reprojection error between data[...] and m_Model.
        /// </summary>
        public float[] Errors { get; private set; }

        /// <summary>
        /// a number of Errors[] which are less than Threshold.
        /// </summary>
        public int HitCount { get; set; }

        public float Threshold { get; set; }
        public IModelSolveState SolveState { get; set; }

        public void Clear()
        {
            Errors = null;
            HitCount = 0;
            Threshold = 0;
            SolveState = null;
        }

        public void CopyTo(CReprojectState tar)
        {
            if (Errors == null)
            {
                tar.Errors = null;
            }
            else
            {
                // The target's error buffer is reused when its size matches, to avoid reallocating
                // it on every copy.
                if (tar.Errors == null || tar.Errors.Length != Errors.Length)
                    tar.Errors = new float[Errors.Length];
                Array.Copy(Errors, tar.Errors, Errors.Length);
            }
            tar.HitCount = HitCount;
            tar.Threshold = Threshold;
            // SolveState is shared by reference, not copied, so later changes to that object are
            // seen by both states.
            tar.SolveState = SolveState;
        }

        /// <summary>
        /// Reporjection Error is calculated between data and model.
        /// </summary>
        /// <param name="tr"></param>
        /// <param name="dt"></param>
        /// <param name="mapIndices">post-mapping of each dt ([0..dt.Length) in range of [0..mapIndices.Length)). if mapIndices is null, any post-mapping is not applied.</param>
        public void Update<T>(IModel<T> tr, IData<T> dt, IList<int> mapIndices = null)
        {
            // With mapIndices, one error is made per mapped entry. Without it, one error is made
            // per data element.
            var len = mapIndices?.Count ?? dt.Length;


            if (Errors == null || Errors.Length != len)
                Errors = new float[len];

            tr.ReprojectError(Errors, dt, mapIndices);
        }

        public (int hitCount, float avgError) LessErrorInfo(float errTh)
        {
            if (Errors == null || Errors.Length == 0)
            {
                return (0, 0);
            }


            // Count items which have smaller threshold than errTh
            var hc = 0;
            var errorSum = 0f;
            var i = Errors.Length;
            while (--i >= 0)
            {
                if (Errors[i] <= errTh)
                {
                    hc++;
                    errorSum += Errors[i];
                }
            }

            // The second value is the sum of the errors within the threshold, not their mean.
            return (hc, errorSum);
        }

        /// <summary>
        /// Robust MAD, Median based 
        /// </summary>
        /// <returns>(ErrorTh: median(errors) + 1.4826 * (1 + 5 / n) * median(|errors - median(errors)|), choosed: false if number of errors which are below errTh is smaller than minReqLength)</returns>
        public (float ErrorTh, bool Choosed) MAD(float errTh = float.MaxValue, int minReqLength = 3)
        {
            var count = 0;
            // A threshold at or above 1e38 is treated as "no limit", so the counting pass is
            // skipped.
            if (errTh >= 1e38f)
            {
                count = Errors.Length;
            }
            else
            {
                // which has error level not larger than errTh
                for (var i = 0; i < Errors.Length; i++)
                {
                    if (Errors[i] <= errTh) count++;
                }
            }

            // not enough points.
            if (count < minReqLength) return (errTh, false);


            // sort
            var sa = new float[count];
            count = 0;
            for (var i = 0; i < Errors.Length; i++)
            {
                if (Errors[i] <= errTh) sa[count++] = Errors[i];
            }
            Array.Sort(sa);

            // For an even count this takes the upper of the two middle values. For example, sorted
            // {1,2,3,4} gives 3.
            var medianError = sa[sa.Length / 2];

            {
                // sort delta(medianError-vals[i])
                var i = sa.Length;
                while (--i >= 0)
                {
                    sa[i] = Math.Abs(sa[i] - medianError);
                }
                Array.Sort(sa);

                // calculate missing fit error
                var madMissingFitError = sa[sa.Length / 2] * 1.4826f * (1f + 5f / sa.Length);  // residue. vl - vr


                return (medianError + madMissingFitError, true);
            }
        }

        public CIndexSet CreateGoodErrorIndices(float errTh, IList<int> mapIndices = null)
        {
            var goodIndices = new CIndexSet(Errors.Length);

            if (mapIndices == null)
            {
                for (var k = 0; k < Errors.Length; k++)
                {
                    if (Errors[k] <= errTh) goodIndices.AddBack(k);
                }
            }
            else
            {
                for (var k = 0; k < Errors.Length; k++)
                {
                    // With mapIndices, each stored index is mapIndices[k], not k, so the set holds
                    // indices of the original data.
                    if (Errors[k] <= errTh) goodIndices.AddBack(mapIndices[k]);
                }
            }
            return goodIndices;
        }

        public (CIndexSet goodSet, CIndexSet badSet) CreateGoodBadErrorIndices(float errTh, IList<int> mapIndices = null)
        {
            var goodIndices = new CIndexSet(Errors.Length);
            var badIndices = new CIndexSet(Errors.Length);

            if (mapIndices == null)
            {
                for (var k = 0; k < Errors.Length; k++)
                {
                    if (Errors[k] <= errTh) goodIndices.AddBack(k);
                    else badIndices.AddBack(k);
                }
            }
            else
            {
                for (var k = 0; k < Errors.Length; k++)
                {
                    if (Errors[k] <= errTh) goodIndices.AddBack(mapIndices[k]);
                    else badIndices.AddBack(mapIndices[k]);
                }
            }

            return (goodIndices, badIndices);
        }
    }

    /// <summary>
    /// A fitting result. result contains good fitted indices.
    /// </summary>
    [DebuggerDisplay("{Indices.Count}")]
    public class CResult<T>
    {
        public CIndexSet Indices;
        public IModelSolveState SolveState;
        public float AvgError;
        public IModel<T> Model;
    }

    /// <summary>
    /// List of fitted result. Result is sorted with largeness of fitted indices.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class CResultCollection<T> : List<CResult<T>>
    {
        public CIndexSet UnsedIndices;
        public float TotalAvgError;

        public int FindIndicesInsertIndex(int indicesCount)
        {
            // list is kept sorted by descending count of indices.
            var i = Count;
            // Walking back from the end places the new result after any existing results of equal
            // count, so ties keep their insertion order.
            while (i > 0 && this[i - 1].Indices.Count < indicesCount)
                i--;

            return i;
        }

        public void Insert(int insertIndex, CIndexSet indices, CReprojectState state, float avgError)
        {
            // The Model field of the new result is left null here; only the indices, error and
            // solve state are stored.
            Insert(insertIndex, new CResult<T>()
            {
                Indices = indices,
                AvgError = avgError,
                SolveState = state.SolveState,

            });
            // TotalAvgError is kept as a running sum, so removals must go through Remove to keep
            // it consistent.
            TotalAvgError += avgError;
        }

        /// <summary>
        /// This Remove hides List.Remove only when called through CResultCollection&lt;T&gt;. A
        /// call through a List&lt;&gt; reference or RemoveAt skips the total update.
        /// </summary>
        public new void Remove(CResult<T> item)
        {
            TotalAvgError -= item.AvgError;

            base.Remove(item);
        }

        public void CollectIndices(CIndexSet set, int startIndex)
        {
            for (var i = startIndex; i < Count; i++)
            {
                set.AddRange(this[i].Indices);
            }
        }

        public CIndexSet AllIndices()
        {
            var o = new CIndexSet();
            CollectIndices(o, 0);
            return o;
        }

        /// <summary>
        /// update gouhua wei hemm value
        /// 
        /// r0(t-1), r1(t)
        /// HemminGwk += (r1 U r2)-(x | x in r0(t) and X in r1(t-1)) / (r1 U r2)
        /// </summary>
        /// <param name="r0">old model</param>
        /// <param name="r1">new model</param>
        /// 
        public static float HemminGwk(CResultCollection<T> r0, CResultCollection<T> r1)
        {
            if (r0 == null || r1 == null) return 0;
            if (r0.UnsedIndices == null || r1.UnsedIndices == null) return 0;
            var total = Math.Max(r0.UnsedIndices.Count, r1.UnsedIndices.Count);
            // Two empty unused sets count as fully equal and return 1.
            if (total == 0) return 1;

            var s = CIndexSet.HammingSum(r0.UnsedIndices, r1.UnsedIndices);
            return s / (float)total;
        }
    }


    public class CObserver
    {
        public bool UseSB;
        public bool UseTrace;
        public int Level;

        public static CObserver NewTrace(int level = 1)
        {
            return new CObserver()
            {
                UseTrace = true,
                Level = level,
            };
        }

        /// <summary>
        /// STR Technique
        /// 
        /// It is recommended to use macro/attribute instead of if(UseTrace) or if(UseSB);
        /// because string comparision and string genenration cost so much time.it will be a striking diff.
        /// 
        /// macro can be checked windows :: property :: Build :: conditional compilation symbol
        /// </summary>
        StringBuilder SB = new System.Text.StringBuilder();

        public void WriteLine(string msg)
        {
            if (UseTrace) Trace.WriteLine(msg);
            if (UseSB) SB.AppendLine(msg);
        }

        public void WriteLine()
        {
            if (UseTrace) Trace.WriteLine("");
            if (UseSB) SB.AppendLine();
        }

        /// <summary>
        /// This hides object.ToString rather than overriding it, so a call through an object
        /// reference will not return the buffered text.
        /// </summary>
        public string ToString()
        {
            return SB.ToString();
        }
    }
}
