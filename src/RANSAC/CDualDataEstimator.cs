/*
 * Estimator front end for two parallel lists, where the item at position i in pa pairs with the
 * item at position i in pb. Each entry point wraps the lists in CDualData, sets a config preset
 * where needed and runs Find. The CreateData overloads unwrap a subset back into a (pa, pb) tuple.
 */
using melveLia.pSystemClr.ContainerClr;
using System.Collections.Generic;

namespace melveLia.Math3D.RANSAC
{
    /// <typeparam name="T"></typeparam>
    /// <typeparam name="R"></typeparam>
    public abstract class CDualDataEstimator<T, R> : CBaseEstimator<T>
    {
        /// <summary>
        /// Returns default(R) when no model is found, which is null for a reference type such as
        /// Matrix4.
        /// </summary>
        public R MAD(IList<T> pa, IList<T> pb)
        {
            Setup(pa, pb);
            if (!FindMAD())
                return default(R);

            return ModelValue(Results[0]);
        }


        public R MLE(IList<T> pa, IList<T> pb)
        {
            Setup(pa, pb);
            if (!FindMLE())
                return default(R);

            return ModelValue(Results[0]);
        }

        /// <summary>
        /// Uses the current config without applying a preset, so it reruns whatever preset was last
        /// set.
        /// </summary>
        public bool RANSAC(IList<T> pa, IList<T> pb)
        {
            Setup(pa, pb);
            return Find();
        }



        /// <summary>
        /// Returns Results even when empty. The result models are re-solved on their inliers only
        /// if ResolveResultModel is set.
        /// </summary>
        public CResultCollection<T> MultiMLE(IList<T> pa, IList<T> pb)
        {
            Setup(pa, pb);
            ConfigForMultiMLE();
            Find();
            return Results;            
        }

        public CResultCollection<T> MultiMMLE(IList<T> pa, IList<T> pb)
        {
            Setup(pa, pb);
            ConfigForMultiMMLE();
            Find();
            return Results;
        }



        public (IList<T> pa, IList<T> pb) CreateData(CIndexSet indices)
        {
            // The cast only holds when the provider's NewIData creates a CDualData<T>.
            return ((CDualData<T>)(base.CreateData(indices))).P;
        }

        public (IList<T> pa, IList<T> pb) CreateData(CResult<T> r)
        {
            return ((CDualData<T>)(base.CreateData(r))).P;
        }


        public (IList<T> pa, IList<T> pb) CreateData()
        {
            return ((CDualData<T>)(base.CreateData())).P;
        }

        //
        protected void Setup(IList<T> pa, IList<T> pb)
        {
            SourceData = new CDualData<T>() { PA = pa, PB = pb };
        }

        protected R ModelValue(CResult<T> r)
        {
            // A null result or a null model passes null to the cast.
            return (R)r?.Model?.Value;
        }
    }
}
