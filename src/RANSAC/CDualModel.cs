/*
 * Connects the generic IModel<T> contract to concrete solvers for three data shapes: single point
 * lists, paired source/target lists, and layered (deep) pairs. Solve casts the IData to its
 * matching data class and hands the lists to an abstract SloveImpl. ReprojectError writes one
 * error per slot of errs, reading the data entry at mapIndices[i], or at i when mapIndices is
 * null. The deep model solves each layer and sums the per-layer errors into one array, then
 * divides by the layer count. CDeepDualModel2 implements this with one CDualModel per layer, built
 * by NewModel and kept for as long as the depth stays the same.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace melveLia.Math3D.RANSAC
{
    public abstract class CSingleModel<T> : IModel<T>
    {
        public bool Solve(IData<T> dt)
        {
            // The cast throws InvalidCastException when dt is not a CSingleData<T>, so a model
            // must be paired with its own data type.
            var ddt = (CSingleData<T>)dt;
            return SloveImpl(ddt.P);
        }

        public virtual void ReprojectError(float[] errs, IData<T> dt, IList<int> mapIndices)
        {
            var ddt = (CSingleData<T>)dt;
            // errs.Length sets how many errors are written; each mapIndices[i] must index into P,
            // and without mapIndices errs must not be longer than P.
            var i = errs.Length;
            while (--i >= 0)
            {
                var ii = mapIndices == null ? i : mapIndices[i];
                var p = ddt.P[ii];
                errs[i] = ReprojectErrorImpl(p);
            }
        }

        /// <summary>
        /// Solve equation.
        /// </summary>
        /// <returns> false if cannot solve</returns>
        public abstract bool SloveImpl(IList<T> p);
        public abstract float ReprojectErrorImpl(T p);

        public abstract int DataSizeToSolve { get; }

        public abstract object Value { get;  set;}

        public abstract IModelSolveState CreateSolveState();
        public abstract void ApplySolveState(IModelSolveState s);
    }

    public abstract class CDualModel<T> : IModel<T>
    {
        public bool Solve(IData<T> dt)
        {
            var ddt = (CDualData<T>)dt;
            return SloveImpl(ddt.PA, ddt.PB);
        }

        public virtual void ReprojectError(float[] errs, IData<T> dt, IList<int> mapIndices)
        {
            var ddt = (CDualData<T>)dt;
            ReprojectError(errs, ddt.PA, ddt.PB, mapIndices, false);
        }

        public void ReprojectError(float[] errs, IList<T> pa, IList<T> pb, IList<int> mapIndices, bool addMode=false)
        {
            int i, ii;

            // In add mode each error is added to what errs already holds instead of replacing it;
            // the deep model relies on this to sum errors across layers.
            if (addMode)
            {
                i = errs.Length;
                while (--i >= 0)
                {
                    ii = mapIndices == null ? i : mapIndices[i];
                    errs[i] += ReprojectErrorImpl(pa[ii], pb[ii]);
                }
                return;
            }

            i = errs.Length;
            while (--i >= 0)
            {
                ii = mapIndices == null ? i : mapIndices[i];
                errs[i] = ReprojectErrorImpl(pa[ii], pb[ii]);
            }
        }

        /// <summary>
        /// Solve equation.
        /// </summary>
        /// <returns> false if cannot solve</returns>
        public abstract bool SloveImpl(IList<T> pa, IList<T> pb);
        public abstract float ReprojectErrorImpl(T pa, T pb);

        public abstract int DataSizeToSolve { get; }

        public abstract object Value { get; set; }
        public abstract IModelSolveState CreateSolveState();
        public abstract void ApplySolveState(IModelSolveState s);
    }

    /// <summary>
    /// Two pairs of points operated independently but combinaed together to result final error.
    /// </summary>
    public abstract class CDeepDualModel<T> : IModel<T>
    {
        /// <summary>
        /// This initialize DataSizeToSolve. This should be same as Models[0].DataSizeToSolve
        /// </summary>
        /// <param name="deep"></param>
        public abstract void InitializeSloveImpl(int deep);

        /// <summary>
        /// Solve equation for partial case.
        /// </summary>
        /// <param name="deepIndex">[0..Deep-1]</param>
        /// <returns></returns>
        public abstract bool SloveImpl(int deepIndex, IList<T> pa, IList<T> pb);
        public abstract void ReprojectErrorImpl(float[] errs, int deepIndex, IList<T> pa, IList<T> pb, IList<int> mapIndices, bool addMode);

        public bool Solve(IData<T> dt)
        {
            var ddt = (CDeepDualData<T>)dt;
            // Per-layer models are created or resized here, before any layer is solved, so every
            // deepIndex passed to SloveImpl has a model.
            InitializeSloveImpl(ddt.Deep );
            var i = ddt.Deep;
            while (--i >= 0)
            {
                var v = ddt.DeepP[i];
                // Layers are solved from Deep-1 down to 0, and the loop stops at the first
                // failure, leaving lower layers unsolved.
                if (!SloveImpl(i, v.Item1, v.Item2)) return false;
            }
            return true;
        }

        public virtual void ReprojectError(float[] errs, IData<T> dt, IList<int> mapIndices)
        {
            var ddt = (CDeepDualData<T>)dt;

            // The first layer visited overwrites errs, which clears values left from an earlier
            // call; every later layer adds onto it.
            var addMode = false;
            var i = ddt.Deep;
            while (--i >= 0)
            {
                var v = ddt.DeepP[i];
                ReprojectErrorImpl(errs, i, v.Item1, v.Item2, mapIndices, addMode);
                addMode = true;
            }

            // average.
            if(ddt.Deep > 1)
            {
                // Turns the summed errors into a mean, e.g. Deep 2 with layer errors 0.4 and 0.6
                // gives 1.0 * 0.5 = 0.5. With Deep 1 the sum already is the mean.
                var r = 1f / ddt.Deep;
                i = errs.Length;
                while (--i >= 0)
                {
                    errs[i] *= r;
                }
            }
        }

        public abstract int DataSizeToSolve { get; }
        public abstract object Value { get; set; }
        public abstract IModelSolveState CreateSolveState();
        public abstract void ApplySolveState(IModelSolveState s);
    }

    public abstract class CDeepDualModel2<T> : CDeepDualModel<T>
    {
        /// <summary>
        /// model to fit each element from [0..Deep-1] of CDeepDualData<T>
        /// </summary>
        public CDualModel<T>[] Models;

        private CDualModel<T> TmpModel;
        public abstract CDualModel<T> NewModel();

        public override int DataSizeToSolve {
            get
            {
                // Before InitializeSloveImpl has run, a throwaway model is made once through
                // NewModel and cached in TmpModel; after that the answer comes from Models[0], so
                // Models must not be empty.
                if (Models == null)
                {
                    if(TmpModel == null)
                        TmpModel = NewModel();
                }
                else
                {
                    TmpModel = Models[0];
                }
                return TmpModel.DataSizeToSolve;
            }
        }
        public override object Value
        {
            get
            {
                // Needs Models, set by InitializeSloveImpl or Solve; the result is one Value per
                // layer, in layer order.
                var c = new object[Models.Length];
                for (var i =0; i< Models.Length; i++)
                {
                    c[i] = Models[i].Value;
                }
                return c;
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        public override void InitializeSloveImpl(int deep)
        {
            // Existing models are reused while the depth is unchanged; a new depth replaces every
            // model with a fresh one from NewModel.
            if(Models == null || deep != Models.Length)
            {
                Models = new CDualModel<T>[deep];
                for (var i = 0; i < deep; i++)
                {
                    Models[i] = NewModel();
                }
            }
        }

        public override bool SloveImpl(int deepIndex, IList<T> pa, IList<T> pb)
        {
            return Models[deepIndex].SloveImpl(pa, pb);
        }

        public override void ReprojectErrorImpl(float[] errs, int deepIndex, IList<T> pa, IList<T> pb, IList<int> mapIndices, bool addMode)
        {
            Models[deepIndex].ReprojectError(errs, pa, pb, mapIndices, addMode);
        }


        public class ModelSolveState : IModelSolveState
        {
            public IModelSolveState[] States;
        }

        public override IModelSolveState CreateSolveState()
        {
            var o = new ModelSolveState();
            // Captures each layer model's state in layer order, so the snapshot must be applied to
            // a model with the same depth.
            o.States = new IModelSolveState[Models.Length];
            for (var d = 0; d < Models.Length; d++)
            {
                var m = Models[d];
                o.States[d] = m.CreateSolveState();
            }
            return o;
        }

        public override void ApplySolveState(IModelSolveState s)
        {
            // s must be a ModelSolveState with at least Models.Length states, normally one from
            // CreateSolveState.
            var ss = (ModelSolveState)s;
            for (var d = 0; d < Models.Length; d++)
            {
                var m = Models[d];
                m.ApplySolveState(ss.States[d]);
            }
        }
    }
}
