/*
 * Base estimator that keeps a CConfigParam, exposes its fields as properties, offers preset
 * switches and runs the single- or multi-model RANSAC search from CKernSolver. Find places the
 * found models in Results and, if ResolveResultModel is set, re-solves each model on all of its
 * inliers. Helper methods turn results back into data subsets, boolean masks and average
 * reprojection errors. SourceData must be set before Find is called. SourceDataIndices optionally
 * limits the single-model search to a subset.
 */
using System;
using System.Collections.Generic;
using melveLia.pSystemClr.ContainerClr;

namespace melveLia.Math3D.RANSAC
{

    /// <typeparam name="T"></typeparam>
    public abstract class CBaseEstimator<T> : CKernSolver<T>
    {
        /// <summary>
        /// CConfigParam is a value type (it is used as CConfigParam?), so the property setters
        /// below change this estimator's own copy, and Find passes a copy of it on.
        /// </summary>
        public CConfigParam Config;

        /// <summary>
        /// When true, Find re-solves each result on its full inlier set, drops results whose solve
        /// fails and, in single mode, fills UnsedIndices.
        /// </summary>
        public bool ResolveResultModel { get; set; } = true;

        public CBaseEstimator()
        {
            Config = CConfigParam.Default;
            Results = new CResultCollection<T>();
        }


        /// <summary>
        /// Null means all source data takes part.
        /// </summary>
        public CIndexSet SourceDataIndices { get; set; }
        public bool FindMultiResults { get; set; }

        #region PropertyArgs
        public float MaxError
        {
            get { return Config.MaxError; }
            set { Config.MaxError = value; }
        }


        public float MinError
        {
            get { return Config.MinError; }
            set { Config.MinError = value; }
        }


        public int OptimizeIterations
        {
            get { return Config.OptimizeIterations; }
            set { Config.OptimizeIterations = value; }
        }


        public int InnerLoops
        {
            get { return Config.MaxKernSolveLoops; }
            set { Config.MaxKernSolveLoops = value; }
        }


        public int MinDataPoints
        {
            get { return Config.MinDataPoints; }
            set { Config.MinDataPoints = value; }
        }


        public float InlinerRatio
        {
            get { return Config.InlinerRatio; }
            set { Config.InlinerRatio = value; }
        }

        public bool UseMAD
        {
            get { return Config.UseMAD; }
            set { Config.UseMAD = value; }
        }

        public bool SelectMaxLength
        {
            get { return Config.SelectMaxLength; }
            set { Config.SelectMaxLength = value; }
        }

        public bool TrySecBest
        {
            get { return Config.TrySecBest; }
            set { Config.TrySecBest = value; }
        }


        public bool B0
        {
            get { return Config.b0; }
            set { Config.b0 = value; }
        }
        #endregion

        public CResultCollection<T> Results { get; private set; }



        /// <summary>
        /// With MaxError set to float.MaxValue, the threshold derived from MAD has no upper clamp;
        /// only MinError bounds it from below.
        /// </summary>
        public void ConfigForMAD()
        {
            FindMultiResults = false;
            MaxError = float.MaxValue;
            SelectMaxLength = false;
            UseMAD = true;
            TrySecBest = false;
        }

        /// <summary>
        /// Keeps the current MaxError. Candidates are ranked by hit count, and a candidate with at
        /// least 7/8 of the best hit count and a lower average error may still win.
        /// </summary>
        public void ConfigForMLE()
        {
            FindMultiResults = false;
            SelectMaxLength = true;
            UseMAD = false;
            TrySecBest = true;
        }


        public void ConfigForMultiMLE()
        {
            FindMultiResults = true;
            SelectMaxLength = true;
            UseMAD = false;
            TrySecBest = true;
        }

        public void ConfigForMultiMMLE()
        {
            FindMultiResults = true;
            SelectMaxLength = true;
            UseMAD = true;
            TrySecBest = true;
        }



        /// <summary>
        /// tr0 is used only in single mode, as the model the search solves into; multi mode always
        /// starts from fresh models.
        /// </summary>
        public bool Find(IModel<T> tr0 = null)
        {
            Results.Clear();

            if (FindMultiResults)
            {
                var al = FindMultiRANSAC(Config);
                if (al != null)
                {
                    Results.AddRange(al);
                    Results.UnsedIndices = al.UnsedIndices;
                    Results.TotalAvgError = al.TotalAvgError;
                }
            }
            else
            {
                // errTh is the threshold the winning candidate was accepted under, and it decides
                // which indices count as inliers.
                var (working, tr, errTh) = FindRANSAC(tr0, SourceDataIndices, Config);
                if (working != null)
                {
                    CIndexSet indicesGood = working.CreateGoodErrorIndices(errTh, SourceDataIndices);
                    Results.Add(new CResult<T>() { Indices = indicesGood, Model = tr });

                    if(ResolveResultModel)
                        Results.UnsedIndices = CIndexSet.Cut(ReadOnlySourceDataIndices(), indicesGood);
                }
            }


            if(ResolveResultModel)
            {
                // With no result found, every searched index is marked unused.
                if (Results.Count == 0)
                    Results.UnsedIndices = ReadOnlySourceDataIndices();

                //Solve resultsolves with indcs 
                int i =Results.Count;
                // Walks backwards so that RemoveAt never shifts entries that have not been visited
                // yet.
                while(--i >= 0)
                {
                    var r = Results[i];

                    // Copies every inlier into SolveData, so the final model is fitted on the full
                    // support rather than on the minimal sample. A result without a model gets a
                    // fresh one from the provider.
                    SourceData.CopyTo(SolveData, r.Indices);
                    if (r.Model == null)
                        r.Model = Provider.NewITransfer();

                    if (!r.Model.Solve(SolveData))                    
                        Results.RemoveAt(i);                                        
                }

            }

            return Results.Count != 0;
        }



        public bool FindMAD(IModel<T> tr0 = null)
        {
            ConfigForMAD();
            return Find(tr0);
        }

        public bool FindMLE(IModel<T> tr0 = null)
        {
            ConfigForMLE();
            return Find(tr0);
        }

        /// <summary>
        /// Returns the configured subset itself when one is set, otherwise a range over the whole
        /// source data.
        /// </summary>
        public CIndexSet ReadOnlySourceDataIndices()
        {
            if (SourceDataIndices != null)
                return SourceDataIndices;
            else
                return CIndexSet.NewRange(SourceData.Length);
        }



        /// <summary>
        /// Builds a new container from the provider and copies the selected source items into it.
        /// </summary>
        public IData<T> CreateData(CIndexSet indices)
        {
            IData<T> src = Provider.NewIData();
            SourceData.CopyTo(src, indices);

            return src;
        }

        public IData<T> CreateData(CResult<T> r)
        {
            return r==null?null:CreateData(r.Indices);
        }

        public IData<T> CreateData()
        {
            return CreateData(Results.AllIndices());
        }

        public bool[] CreateDataMask(CIndexSet indices)
        {
            // The mask is sized to the source data, so any index outside it throws.
            var mask = new bool[SourceData.Length];
            int i = indices.Count;
            while (--i >= 0)
                mask[indices[i]] = true;

            return mask;
        }

        public bool[] CreateDataMask(CResult<T> r)
        {
            return r==null?null:CreateDataMask(r.Indices);
        }

        public bool[] CreateDataMask()
        {
            return CreateDataMask(Results.AllIndices());
        }

        /// <summary>
        /// The model fills one error per inlier index, and this returns their mean. An empty index
        /// set divides 0 by 0 and gives NaN.
        /// </summary>
        public float AvgReprojectError(CResult<T> r)
        {
            float[] avgErrors = new float[r.Indices.Count];
            float avgError = 0;
            r.Model.ReprojectError(avgErrors, SourceData, r.Indices);

            int i = avgErrors.Length;
            while (--i >= 0)
                avgError += avgErrors[i];

            return avgError / avgErrors.Length;
        }

        /// <summary>
        /// Weighted by point count, so the result is the mean over all result points. Example: 10
        /// points averaging 2 and 30 points averaging 4 give (20+120)/40 = 3.5. It returns 0 when
        /// there are no results.
        /// </summary>
        public float AvgReprojectError()
        {
            float avgError = 0;
            int iAvgP = 0;
            if (Results.Count > 0)
            {
                foreach (var r in Results)
                {
                    avgError += AvgReprojectError(r) * r.Indices.Count;
                    iAvgP += r.Indices.Count;
                }

                avgError /= iAvgP;
            }

            return avgError;
        }
    }
}
