/*
 * Estimator front end for data given as a list of tuples, each holding two paired lists. Each
 * entry point wraps the input in CDeepDualData, sets a config preset where needed and runs Find.
 * The model value comes back as a list of objects, which is converted into an array of R.
 */
using melveLia.pSystemClr.ContainerClr;
using System;
using System.Collections.Generic;

namespace melveLia.Math3D.RANSAC
{
    /// <typeparam name="T"></typeparam>
    /// <typeparam name="R"></typeparam>
    public abstract class CDeepDualDataEstimator<T, R> : CBaseEstimator<T>
    {
        /// <summary>
        /// Returns the first result's values, or null if nothing was found. SourceDataIndices from
        /// an earlier call stays in force after Setup.
        /// </summary>
        public R[] MAD(IList<Tuple<IList<T>, IList<T>>> pp)
        {
            Setup(pp);
            if (!FindMAD())
                return null;

            return ModelValue(Results[0]);
        }

        public R[] MLE(IList<Tuple<IList<T>, IList<T>>> pp)
        {
            Setup(pp);
            if (!FindMLE())
                return null;

            return ModelValue(Results[0]);
        }

        /// <summary>
        /// Runs with the config as it stands, without applying a preset.
        /// </summary>
        public bool RANSAC(IList<Tuple<IList<T>, IList<T>>> pp)
        {
            Setup(pp);
            return Find();
        }



        /// <summary>
        /// Returns Results even when it is empty, because the outcome of Find is not checked.
        /// </summary>
        public CResultCollection<T> MultiMLE(IList<Tuple<IList<T>, IList<T>>> pp)
        {
            Setup(pp);
            ConfigForMultiMLE();
            Find();
            return Results;
        }

        public CResultCollection<T> MultiMMLE(IList<Tuple<IList<T>, IList<T>>> pp)
        {
            Setup(pp);
            ConfigForMultiMMLE();
            Find();
            return Results;
        }
        //
        protected void Setup(IList<Tuple<IList<T>, IList<T>>> pp)
        {
            // Replaces the source data only; SolveData and the kern keep the sizes set by
            // Initialize.
            SourceData = new CDeepDualData<T>() { DeepP = pp };
        }


        protected R[] ModelValue(CResult<T> r)
        {
            object v = r?.Model?.Value;
            if (v == null)
                return null;

            // Value must be an IList<object>, otherwise the cast throws. Each element is then cast
            // to R.
            var values = (IList<object>)v;
            var rv = new R[values.Count];
            for (int i = 0; i < values.Count; i++)
                rv[i] = (R)values[i];

            return rv;
        }
    }
}
