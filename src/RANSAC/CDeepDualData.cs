using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace melveLia.Math3D.RANSAC
{
    /// <summary>
    /// a list of source, target pair points.
    /// Its internal data forms as follow,
    /// Source: PA[deep][index]
    /// Target: PB[deep][index]
    /// </summary>
    public class CDeepDualData<T> : IData<T>
    {
        /// <summary>
        /// Each element holds one depth level as a (source, target) pair of lists; both lists at
        /// every depth are expected to have the same count.
        /// </summary>
        public IList<Tuple<IList<T>, IList<T>>> DeepP;

        public CDeepDualData() { }
        public CDeepDualData(int deep) {
            // Only the outer array is allocated here, so every depth slot stays null until it is
            // assigned through the indexer.
            DeepP = new Tuple<IList<T>, IList<T>>[deep];
        }


        public int Length
        {
            get
            {
                if (DeepP == null || DeepP.Count == 0) return 0;
                // Length is read from the source list of depth 0 alone, so it assumes every depth
                // has the same length.
                return DeepP[0].Item1.Count;
            }
        }

        public int Deep
        {
            get
            {
                if (DeepP == null) return 0;
                return DeepP.Count;
            }
        }

        /// <summary>
        /// deepIndex 0 is the shallowest pair of array.
        /// laterItem of tuple means target, formIndex means source.
        /// </summary>
        /// <param name="deepIndex">[0...Deep-1]</param>
        /// <returns></returns>
        public (IList<T> FormPoints, IList<T> TargetPoints) this[int deepIndex] {
            get
            {
                var o = DeepP[deepIndex];
                return (o.Item1, o.Item2);
            }
            set
            {
                // Assigning through the indexer replaces the whole tuple and keeps the given lists
                // by reference.
                DeepP[deepIndex] = new Tuple<IList<T>, IList<T>>(value.Item1, value.Item2);
            }
        }

        /// <summary>
        /// * The receiver's (tar) arrays are reallocated when its depth or length differ.
        /// </summary>
        /// <param name="tar"></param>
        /// <param name="indices">mapping from original value indices to depth indices [0..Length-1]</param>
        public void CopyTo(IData<T> tar, IList<int> indices)
        {
            // The receiver must be a CDeepDualData<T>, otherwise the cast throws
            // InvalidCastException.
            var deepTar = (CDeepDualData<T>)tar;

            var length = this.Length;
            var tarLength = indices.Count;

            var deep = this.Deep;
            // The receiver's arrays are reused only when its depth and length both match.
            // Otherwise all depths are reallocated and the old lists are dropped.
            if (deepTar.Deep != deep || tar.Length != tarLength) {
                deepTar.DeepP = new Tuple<IList<T>, IList<T>>[deep];
                for (var i = 0; i < deep; i++) {
                    deepTar.DeepP[i] = new Tuple<IList<T>, IList<T>>(new T[tarLength], new T[tarLength]);
                }
            }
            
            for (var d = 0; d < deep; d++) {
                var thisD = DeepP[d];
                var tarD = deepTar.DeepP[d];
                for (var i = 0; i < tarLength; i++) {
                    // Each entry of indices is a source position and must be within [0..Length-1].
                    // Duplicate entries copy the same point into several slots.
                    var index = indices[i];
                    tarD.Item1[i] = thisD.Item1[index];
                    tarD.Item2[i] = thisD.Item2[index];
                }
            }
        }
    }

    /// <summary>
    /// A aggregated value of Point
    /// </summary>
    public class CDualDataPoint2D : CDualData<Point2D>
    {
        public CDualDataPoint2D() { }
    }
    public class CSingleDataPoint3D : CSingleData<Point3D>
    {
        public CSingleDataPoint3D() { }
    }
    public class CDualDataPoint3D : CDualData<Point3D>
    {
        public CDualDataPoint3D() { }
    }

    public class CDeepDualDataPoint2D : CDeepDualData<Point2D>
    {
        public CDeepDualDataPoint2D() { }
    }
}
