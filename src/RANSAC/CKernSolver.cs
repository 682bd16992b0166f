/*
 * Core RANSAC engine. SolveNext draws index samples through CKernSelector and solves a model on
 * them. The private FindRANSAC scores each sampled model with CReprojectState under a fixed or
 * MAD-derived threshold, keeps a snapshot of the best candidate and adjusts its iteration count
 * with getK. FindMultiRANSAC repeatedly pulls models from the points earlier models left
 * unexplained, and it bisects the error threshold over OptimizeIterations rounds to meet the
 * inlier ratio. The shared search state lives in a struct passed by ref.
 */
using melveLia.pSystemClr.ContainerClr;
using System;
using System.Collections.Generic;
using System.Linq;

namespace melveLia.Math3D.RANSAC
{
    /// <summary>
    /// RANSAC kernidx solver
    /// </summary>
    public abstract class CKernSolver<T>
    {
        /// <summary>
        /// Supplies data containers, new models and the minimal sample size.
        /// </summary>
        public abstract IProvider<T> Provider { get; }

        /// <summary>
        /// Derived constructors must call this before any solve, because it builds SolveData and
        /// the kern from Provider.
        /// </summary>
        protected void Initialize()
        {
            SolveData = Provider.NewIData();
            Kern = new CKern(Provider.DataSizeToSolve);
        }

        CKern Kern;
        CKernSelector Selector;
        protected IData<T> SolveData { get; set; }
        public IData<T> SourceData { get; set; }

        public CObserver Observer { get; set; }

        /// <summary>
        /// Probability of drawing at least one all-inlier sample, as used by getK.
        /// </summary>
        private float Confidence = 0.999f;

        public CKernSolver()
        {
            Selector = new CKernSelector();
        }

        /// <summary>
        /// Tries up to 100 samples and returns false when the selector runs out or none of them
        /// solves. With mapIndices given, the sample is drawn over its count and then mapped
        /// through it to source positions.
        /// </summary>
        public bool SolveNext(IModel<T> tr, System.Collections.Generic.IList<int> mapIndices = null)
        {
            int maxN = (mapIndices == null) ? SourceData.Length : mapIndices.Count; //all indices

            int iErrCnt = 100;
            while (--iErrCnt >= 0)//Max to being lucky..
            {
                if (!Selector.Next(ref Kern, maxN))
                    return false;

                if (mapIndices != null)
                    Kern.MapIndices(mapIndices);

                //Fill  in SolveData
                SourceData.CopyTo(SolveData, Kern.Indices);

                if (tr.Solve(SolveData))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns (null, null, 0) when no candidate reaches MinDataPoints.
        /// </summary>
        public (CReprojectState, IModel<T>, float) FindRANSAC(IModel<T> tr0 = null, IList<int> mapIndices = null, CConfigParam? mp = null)
        {
            CContextFindRANSAC ctx = new CContextFindRANSAC(Provider, tr0, mapIndices, mp);
            if (!FindRANSAC(ref ctx))
                return (null, null, 0);

            return (ctx.Working, ctx.Tr, ctx.ResultErrorThreshold);
        }

        /// <summary>
        /// A struct passed by ref, so the changes made inside the private search methods reach the
        /// caller. A copy would lose them.
        /// </summary>
        struct CContextFindRANSAC
        {
            public CContextFindRANSAC(IProvider<T> provider, IModel<T> tr0, IList<int> sourceIndices, CConfigParam? mp)
            {
                Working = new CReprojectState();

                Config = CConfigParam.Useable(mp, CConfigParam.Default);
                Tr = tr0 == null ? provider.NewITransfer() : tr0;
                KernSize = Tr.DataSizeToSolve;
                SourceIndices = sourceIndices;
                // Forces a model's support beyond its own sample. For the affine model, max(6,
                // 3+1) = 6.
                Config.MinDataPoints = Math.Max(Config.MinDataPoints, KernSize + 1);
                ErrorThreshold = Config.MaxError;
                // Defaults to 1% of MaxError; a supplied config replaces it with its MinError.
                MinErrorThreshold = ErrorThreshold * 0.01f;
                ResultErrorThreshold = 0;
                ALBestTotalAvgError = 0;

                // Defaults used when no config is given; a supplied config overrides them below.
                SelectMaxLength = true;
                UseMAD = false;
                TrySecBest = false;
                b0 = false;

                SourceSolveIndices = null;

                if (mp != null)
                {
                    SelectMaxLength = mp.Value.SelectMaxLength;
                    UseMAD = mp.Value.UseMAD;
                    TrySecBest = mp.Value.TrySecBest;
                    MinErrorThreshold = mp.Value.MinError;
                }
            }

            public readonly CConfigParam Config;
            public readonly int KernSize;
            public IList<int> SourceIndices;
            public CIndexSet SourceSolveIndices;

            public IModel<T> Tr;
            public CReprojectState Working;
            public float ALBestTotalAvgError;
            public float ErrorThreshold;
            public float MinErrorThreshold;
            public float ResultErrorThreshold;

            public bool UseMAD;
            public bool SelectMaxLength;
            public bool TrySecBest;
            public bool b0;

            /// <summary>
            /// Makes the next search run over all source data again.
            /// </summary>
            public void ResetSourceIndices()
            {
                SourceIndices = null;
                SourceSolveIndices = null;
            }
        }

        /// <summary>
        /// Returns null for empty data, or when no round produced a result (for example when
        /// OptimizeIterations is 0).
        /// </summary>
        public CResultCollection<T> FindMultiRANSAC(CConfigParam? mp = null)
        {
            var ctx = new CContextFindRANSAC(Provider, null, null, mp);

            CResultCollection<T> alBest = null;
            CResultCollection<T> alTotalAvgBest = null;



            var config = CConfigParam.Useable(mp, CConfigParam.Default);

            float ErrorMax = config.MaxError;
            float ErrorMin = config.MinError;

            // Records the error threshold of the accepted round, which is used only for logging.
            float bestTotalAvgError = config.MinError;

            int P = config.OptimizeIterations;
            // Number of unused points allowed. Example: 100 points at an inlier ratio of 0.75
            // allow 25.
            int maxUnsed = (int)((1 - config.InlinerRatio) * SourceData.Length);

            if (Observer != null && Observer.Level > 1)
                Observer.WriteLine(string.Format("FindMultiRANSAC: Data:{0}  MaxOutliners:{1}   MinErr:{2:e2}  MaxErr:{3:e2}   MinData:{4}", SourceData.Length, maxUnsed, config.MinError, config.MaxError, config.MinDataPoints));


            if (SourceData.Length == 0)
                return null;


            for (int i = 0; i < P; i++)
            {
                // Bisection step. Example: with bounds 0 and 8 it tries 4. Too many unused points
                // raise the lower bound to 4 (next try 6); otherwise the upper bound drops to 4
                // (next try 2).
                ctx.ErrorThreshold = (ErrorMin + ErrorMax) / 2;

                var al = FindMultiRANSAC(ref ctx);
                // A null unused set counts as all points unused.
                int unsed = (al.UnsedIndices != null) ? al.UnsedIndices.Count : SourceData.Length;
                bool bBestAL = false;

                // A round is accepted only if it stays strictly under the limit and has a lower
                // average error than the last accepted round.
                if (unsed < maxUnsed && (alBest == null || al.TotalAvgError < alBest.TotalAvgError))
                    bBestAL = true;


                int uDir = 0;
                // Exactly maxUnsed unused points counts as enough, so the threshold is tightened.
                if (unsed > maxUnsed) uDir = 1;
                else uDir = -1;

                if (uDir > 0)
                    ErrorMin = (ErrorMin * 1 + ErrorMax) / 2; // Use more error
                else if (uDir < 0)
                    ErrorMax = (ErrorMin + ErrorMax * 1) / 2;


                if (bBestAL)
                {
                    alBest = al;
                    bestTotalAvgError = ctx.ErrorThreshold;
                    ctx.ALBestTotalAvgError = alBest.TotalAvgError;

                }
                else
                {
                    // Until some round meets the limit, the round with the lowest error is kept as
                    // a fallback.
                    if (alBest == null)
                    {       // Remember this one - it may be the best   
                        if (alTotalAvgBest == null || al.TotalAvgError < alTotalAvgBest.TotalAvgError)
                            alTotalAvgBest = al;
                    }


                }

                ctx.ResetSourceIndices();

            }


            if (alBest == null)
            {
                alBest = alTotalAvgBest;
                if (Observer != null && Observer.Level > 1)
                    Observer.WriteLine("use BestAL_Sec");
            }

            if (alBest == null)
                return null;

            //Set Unused to all to support (special) GenPointProcssing:NearPoints)
            if (alBest.Count == 0 && alBest.UnsedIndices == null)
                alBest.UnsedIndices = CIndexSet.NewRange(SourceData.Length);

            if (Observer != null && Observer.Level >= 1)
                Observer.WriteLine(string.Format("BestAL: {0}  Unused: {1:d3}  AvgErr: {2:e2} | {3} | ErrTh: {4:e2}"
                    , alBest.Count, alBest.UnsedIndices.Count, alBest.TotalAvgError, DbgString(alBest), bestTotalAvgError));

            return alBest;
        }

        /// <summary>
        /// Extracts models greedily: each FindRANSAC runs on the indices the previous model left
        /// over. Each result is placed by hit count, so the collection stays ordered by support.
        /// </summary>
        private CResultCollection<T> FindMultiRANSAC(ref CContextFindRANSAC ctx)
        {
            string dbgIndCntDelta = "";
            bool dbg = Observer != null && Observer.Level >= 10;

            CResultCollection<T> alCurr = new CResultCollection<T>();

            while (FindRANSAC(ref ctx))
            {
                /////
                var result = ctx.Working;
                var sourceIndices = ctx.SourceIndices;
                /////
                //Find place of result. 
                int iInsert = alCurr.FindIndicesInsertIndex(result.HitCount);

                // When the new result ranks ahead of existing ones, CollectIndices is given the
                // candidate set and the insert position, and the reprojection is recomputed over
                // the set it yields.
                if (iInsert != alCurr.Count)
                {
                    //Collect outliners
                    var si = CIndexSet.FromSorted(ctx.SourceIndices);
                    alCurr.CollectIndices(si, iInsert);
                    //
                    sourceIndices = si;
                    // MapIndices is not possible!!!
                    result.Update(ctx.Tr, SourceData, sourceIndices);
                }
                //////

                var (indicesGood, indicesBad) = result.CreateGoodBadErrorIndices(ctx.ResultErrorThreshold, sourceIndices);

                // Threshold holds the total error of the hits. Example: 50 spread over 25 hits
                // gives an average of 2.
                float avgError = result.Threshold / result.HitCount;
                alCurr.Insert(iInsert, indicesGood, result, avgError);

                iInsert += 1;

                // Results ranked below the new one are dropped, because their indices overlap it.
                if (alCurr.Count > iInsert)
                {
                    if (dbg)
                        dbgIndCntDelta += "<";


                    //Drop all wors results. Its is not possible to merg!
                    while (alCurr.Count > iInsert)
                    {
                        var lr = alCurr[alCurr.Count - 1];
                        alCurr.Remove(lr);

                        if (dbg)
                            dbgIndCntDelta += string.Format("-{0} ", lr.Indices.Count);
                    }

                    if (dbg)
                        dbgIndCntDelta += string.Format("+{0}> ", indicesGood.Count);
                }
                else
                {
                    if (dbg)
                        dbgIndCntDelta += string.Format("+{0} ", indicesGood.Count);
                }

                // The next search runs on this result's outliers. The loop stops when fewer than
                // MinDataPoints remain, or when FindRANSAC finds nothing.
                ctx.SourceIndices = indicesBad;
                alCurr.UnsedIndices = indicesBad;
                if (alCurr.UnsedIndices.Count < ctx.Config.MinDataPoints)
                    break;
            }

            // Turns the accumulated error into a mean per result.
            if (alCurr.Count > 1)
                alCurr.TotalAvgError /= alCurr.Count;

            if (alCurr.Count > 0 && Observer != null && Observer.Level >= 10)
            {
                bool bBest = alCurr.TotalAvgError < ctx.ALBestTotalAvgError;
                Observer.WriteLine(string.Format(" {0}  AL: {1}  Unused: {2:d3}  AvgErr: {3:e2} | {4} | ErrTh: {5:e2} | {6}"
                    , bBest ? "*" : " ", alCurr.Count, alCurr.UnsedIndices.Count, alCurr.TotalAvgError, DbgString(alCurr), ctx.ResultErrorThreshold, dbgIndCntDelta));
            }


            return alCurr;
        }

        private static string DbgString(CResultCollection<T> al)
        {
            string s = "";
            foreach (var r in al)
                s += string.Format("{0}  ", r.Indices.Count);


            return s;
        }


        /// <summary>
        /// Returns the standard RANSAC count log(1-P)/log(1-w^n). Example: P=0.999, w=0.4 and n=3
        /// give w^3=0.064, so log(0.001)/log(0.936) = 104.4, which becomes 104.
        /// </summary>
        public static int getK(float probability, float inliners, float selection, float size)
        {
            double inliersRatio = inliners / size;
            double p = 1 - Math.Pow(inliersRatio, selection);
            //Sometimes p becomes 1 because the data set is too small, which makes the K infinite. Empirically
            p = Math.Min(p, 0.99999999);
            // The lower clamp keeps the logarithm finite; with all inliers the count drops to 0.
            p = Math.Max(p, 0.00000001);

            return (int)(Math.Log(1d - probability) / Math.Log(p));
        }


        /// <summary>
        /// Returns false when no sampled model reaches MinDataPoints. On success, ctx.Working and
        /// ctx.Tr hold the best candidate.
        /// </summary>
        private bool FindRANSAC(ref CContextFindRANSAC ctx)
        {
            bool dbg = Observer != null && Observer.Level >= 20;
            bool dbg2 = Observer != null && Observer.Level >= 120;

            float errorThreshold = ctx.ErrorThreshold;

            int iSolveCnt = 0;

            //Best
            CReprojectState best = null;
            int iBestHitCount = 0;
            int iBestTestedHitCount = 0;
            float bestAvgError = float.MaxValue;
            float bestErrorThreshold = 0;

            // Samples are drawn from SourceSolveIndices when it is set, otherwise from
            // SourceIndices, or from all data when both are null.
            IList<int> crtIndices = (ctx.SourceSolveIndices != null) ? ctx.SourceSolveIndices : ctx.SourceIndices;
            int iDataSize = (crtIndices != null) ? crtIndices.Count : SourceData.Length;

            // The first estimate assumes 40% inliers. For 100 points and the affine kern of 3 this
            // gives 104 iterations.
            int forIters = getK(Confidence, iDataSize * 0.4f, ctx.Tr.DataSizeToSolve, iDataSize);

            if (dbg2)
                Observer.WriteLine($"FindRANSAC : #{iDataSize}  ErTh:{ctx.ErrorThreshold:e2}  MinErTh:{ctx.MinErrorThreshold:e2} | "
                    + (ctx.UseMAD ? "MAD " : "") + (ctx.SelectMaxLength ? "MxLn " : "") + (ctx.TrySecBest ? "TrySec " : "") + "  ");

            for (iSolveCnt = 0; iSolveCnt < forIters; iSolveCnt++)
            {
                // No further sample solves: the search ends with the best model found so far.
                if (!SolveNext(ctx.Tr, crtIndices))
                    break;

                // Errors are measured over SourceIndices, which can be wider than the set the
                // samples are drawn from.
                ctx.Working.Update(ctx.Tr, SourceData, ctx.SourceIndices);


                //
                if (ctx.UseMAD)
                {
                    // A false flag skips the sample. Otherwise the MAD threshold is clamped
                    // between MinErrorThreshold and ErrorThreshold.
                    var (me, b) = ctx.Working.MAD(ctx.ErrorThreshold, ctx.Config.MinDataPoints);
                    errorThreshold = me;
                    if (!b)
                        continue;

                    errorThreshold = Math.Min(errorThreshold, ctx.ErrorThreshold);
                    errorThreshold = Math.Max(errorThreshold, ctx.MinErrorThreshold);
                }

                ////Get AvgError of Data with error le ErrorThreshold and hit count
                var (hitCount, totalHitCountError) = ctx.Working.LessErrorInfo(errorThreshold);

                if (hitCount < ctx.Config.MinDataPoints)//too less data
                    continue;

                ////is it a better result?
                float avgError = totalHitCountError / hitCount;
                bool bBest;

                // The first candidate always counts as best. Under SelectMaxLength, more hits win
                // and ties go to the lower average; otherwise only the average counts.
                if (best == null)
                    bBest = true;
                else if (ctx.SelectMaxLength)
                    bBest = hitCount > iBestTestedHitCount || (hitCount == iBestTestedHitCount && avgError < bestAvgError);
                else
                    bBest = avgError < bestAvgError;

                if (bBest)
                    iBestTestedHitCount = hitCount;

                //Use more then 7/8 hits (good enought)                 
                int TestedHitCount;
                // Example: a best tested count of 80 gives 80*7/8 = 70, so a 72-hit candidate with
                // a lower average replaces the stored best.
                if (ctx.TrySecBest)
                    TestedHitCount = (iBestTestedHitCount * 7 / 8);
                else if (ctx.SelectMaxLength)
                    TestedHitCount = iBestTestedHitCount;
                else
                    TestedHitCount = 1;

                // The first clause lets any candidate that meets the required count replace a
                // stored best that falls short of it.
                if ((iBestHitCount < TestedHitCount) || (hitCount >= TestedHitCount && avgError < bestAvgError))
                {
                    bestAvgError = avgError;
                    iBestHitCount = hitCount;
                    bestErrorThreshold = errorThreshold;

                    if (best == null)
                        best = new CReprojectState();

                    ctx.Working.CopyTo(best);
                    // A snapshot is needed because later samples overwrite ctx.Tr.
                    best.SolveState = ctx.Tr.CreateSolveState();
                    // Threshold is reused to hold the total error of the hits, which the caller
                    // divides by HitCount.
                    best.Threshold = totalHitCountError;
                    best.HitCount = hitCount;


                    if (dbg2)
                        Observer.WriteLine($"  Candidate: #{hitCount}  AvgErr:{avgError:e2}  ErTh:{errorThreshold:e2}   ReqLp:{forIters}   L:{iSolveCnt}");

                }

                if (bBest)
                {
                    if (ctx.SelectMaxLength)
                    {
                        // Re-estimates the iteration count with the best hit share. Example: 60 of
                        // 100 points with a kern of 3 gives log(0.001)/log(0.784) = 28, plus 20
                        // makes 48. Only this path is capped by MaxKernSolveLoops.
                        forIters = getK(Confidence, iBestTestedHitCount, ctx.KernSize, ctx.Working.Errors.Length); //#N = Punkte  K = Selection                    
                        forIters += 20;
                        forIters = Math.Min(forIters, ctx.Config.MaxKernSolveLoops);
                    }
                    else if (bestAvgError < ctx.MinErrorThreshold)
                    {
                        // Without SelectMaxLength, the search stops early once the best average
                        // falls below MinErrorThreshold.
                        break;
                    }
                }
            }

            if (best == null)
                return false;

            if (dbg)
                Observer.WriteLine($"Select: #{best.HitCount}  AvgErr:{bestAvgError:e2}  ErTh:{bestErrorThreshold:e2} | Loops:{iSolveCnt}");

            // Restores the best snapshot into Working and the model, so the caller sees the winner
            // rather than the last sample.
            ctx.ResultErrorThreshold = bestErrorThreshold;
            best.CopyTo(ctx.Working);
            ctx.Tr.ApplySolveState(ctx.Working.SolveState);

            return true;
        }

        /// <summary>
        /// Optimize Result: test again all source data  over all models of results
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="results"></param>
        private void Optimize(ref CContextFindRANSAC ctx, CResultCollection<T> results)
        {
            if (results.Count < 2)//not usefull in single mode
                return;

            // The candidates are every point that is not in the unused set.
            var di = CIndexSet.NewRange(SourceData.Length);
            var allIndices = CIndexSet.Cut(di, results.UnsedIndices);

            // float.MaxValue marks a point that the model does not explain.
            float[,] errors = new float[SourceData.Length, results.Count];
            //fill error matrix, calc every error
            for (int i = 0; i < SourceData.Length; i++)
            {
                for (int r = 0; r < results.Count; r++)
                {
                    errors[i, r] = float.MaxValue;
                }
            }


            for (int r = 0; r < results.Count; r++)
            {
                var result = results[r];
                ctx.Tr.ApplySolveState(result.SolveState);

                ctx.Working.Update(ctx.Tr, SourceData, allIndices);


                for (int i = 0; i < allIndices.Count; i++)
                {
                    // Errors are indexed by position within allIndices. Only errors up to twice
                    // the result threshold count as a fit.
                    if (ctx.Working.Errors[i] <= ctx.ResultErrorThreshold * 2)
                        errors[allIndices[i], r] = ctx.Working.Errors[i];
                }
            }


            //clear
            for (int i = 0; i < results.Count; i++)
            {
                results[i].Indices.Clear();
                results[i].AvgError = 0;
            }

            results.TotalAvgError = 0;
            results.UnsedIndices.Clear();


            /////
            int avgDataCount = 0;

            for (int si = 0; si < SourceData.Length; si++)
            {
                //find mini                
                int ibest = 0;
                // On equal errors the lower result index wins.
                for (int ri = 1; ri < results.Count; ri++)
                {
                    if (errors[si, ri] < errors[si, ibest])
                        ibest = ri;
                }

                float e = errors[si, ibest];
                if (e < float.MaxValue)//distance*distance
                {
                    results[ibest].Indices.AddBack(si);

                    results[ibest].AvgError += e;
                    results.TotalAvgError += e;
                    avgDataCount++;
                }
                else
                    results.UnsedIndices.Add(si);

                //Fit data to result                
            }

            if (avgDataCount > 1)
                results.TotalAvgError /= avgDataCount;

            //remove results with too less data
            int r2 = results.Count;
            // Results left with fewer than MinDataPoints are removed; the others have their summed
            // error divided by their point count.
            while (--r2 >= 0)
            {
                if (results[r2].Indices.Count < ctx.Config.MinDataPoints)//too less data
                {
                    results.RemoveAt(r2);

                }
                else
                    results[r2].AvgError /= results[r2].Indices.Count;
            }
        }
    }
}
