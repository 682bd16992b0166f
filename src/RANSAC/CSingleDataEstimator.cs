/*
 * Estimator front end for one list of items, wrapped in CSingleData. Each entry point sets a
 * config preset where needed and runs Find. The CreateData overloads unwrap a subset back into a
 * plain list.
 */
using melveLia.pSystemClr.ContainerClr;
using System.Collections.Generic;

namespace melveLia.Math3D.RANSAC
{
    /// <typeparam name="T"></typeparam>
    /// <typeparam name="R"></typeparam>
    public abstract class CSingleDataEstimator<T, R> : CBaseEstimator<T>
    {
        /// <summary>
        /// Returns the first result's model value, or default(R) when nothing was found.
        /// </summary>
        public R MAD(IList<T> p)
        {
            Setup(p);
            if (!FindMAD())
                return default(R);

            return ModelValue(Results[0]);
        }



        public R MLE(IList<T> p)
        {
            Setup(p);
            if (!FindMLE())
                return default(R);

            return ModelValue(Results[0]);
        }

        /// <summary>
        /// Runs with the config as it stands.
        /// </summary>
        public bool RANSAC(IList<T> p)
        {
            Setup(p);
            return Find();
        }



        /// <summary>
        /// Returns Results even when empty, because the outcome of Find is not checked.
        /// </summary>
        public CResultCollection<T> MultiMLE(IList<T> p)
        {
            Setup(p);
            ConfigForMultiMLE();            
            Find();
            return Results;
        }



        public IList<T> CreateData(CIndexSet indices)
        {
            // The cast only holds when the provider's NewIData creates a CSingleData<T>.
            return ((CSingleData<T>)(base.CreateData(indices))).P;
        }

        public IList<T> CreateData(CResult<T> r)
        {
            return ((CSingleData<T>)(base.CreateData(r))).P;
        }


        public IList<T> CreateData()
        {
            return ((CSingleData<T>)(base.CreateData())).P;
        }


        //
        protected void Setup(IList<T> p)
        {
            SourceData = new CSingleData<T>() { P = p };
        }

        protected R ModelValue(CResult<T> r)
        {
            // A null result or a null model passes null to the cast.
            return (R)r?.Model?.Value;
        }
    }
}
