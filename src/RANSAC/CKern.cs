/*
 * Holds the index sample used by one RANSAC attempt, plus a configuration struct whose unset
 * numeric fields can be filled in from defaults.
 */
using System.Collections.Generic;

namespace melveLia.Math3D.RANSAC
{
	/// <summary>
	/// Ransac sample data struct.
	/// Contains filtered data for current solver
	/// </summary>
	public struct CKern
	{
		/// <summary>
		/// Positions into the data set, which CKernSelector.Next fills with distinct values below
		/// the data size. The array length is the sample size that Next reads.
		/// </summary>
		public int[] Indices;

		//-------------------------------------------------------------------------------
		public CKern(int indicesCount) {
			Indices=new int[indicesCount];
		}
		//-------------------------------------------------------------------------------
		public void MapIndices(IList<int> mapIndices) {
			for (int i = 0; i < Indices.Length; i++) {
				int index = Indices[i];
				// Replaces each index by the entry it points to in mapIndices, turning positions
				// within a subset into positions in a larger list. Every index must be below
				// mapIndices.Count. For example, Indices {0,2} with map {5,7,9} becomes {5,9}.
				Indices[i] = mapIndices[index];
			}
		}
		//-------------------------------------------------------------------------------
	}

    /// <summary>
    /// Ransac configuration parameters.
    /// </summary>
    public struct CConfigParam
    {
        public int OptimizeIterations;
        public float MaxError;
        public float MinError;
        public float InlinerRatio;

        public int MaxKernSolveLoops;
        public int MinDataPoints;

        public bool UseMAD;
        public bool SelectMaxLength;
		public bool TrySecBest; // with bounce min length

        public bool b0;
		//--------------------------------------------
		public static CConfigParam Useable(CConfigParam? p, CConfigParam defaults) {
			// A null argument starts from an all-zero struct, so every numeric field falls back to
			// defaults. The bool fields are never taken from defaults; they keep the given values,
			// or false when the argument is null. A MaxError of 0 becomes 0.5 when Default is
			// passed.
			CConfigParam result = p ?? new CConfigParam();
			if (result.OptimizeIterations <= 0) { result.OptimizeIterations = defaults.OptimizeIterations; }
			if (result.InlinerRatio <= 0) { result.InlinerRatio = defaults.InlinerRatio; }
			if (result.MaxKernSolveLoops <= 0) { result.MaxKernSolveLoops = defaults.MaxKernSolveLoops; }
			if (result.MinDataPoints <= 0) { result.MinDataPoints = defaults.MinDataPoints; }
			if (result.MaxError <= 0) { result.MaxError = defaults.MaxError; }
			if (result.MinError <= 0) { result.MinError = defaults.MinError; }
			return result;
		}
		//--------------------------------------------
		public static readonly CConfigParam Default = new CConfigParam() {
			OptimizeIterations = 24,
			MaxError = 0.5f,
			MinError = 1.0e-9f,
			InlinerRatio = 0.67f,

            SelectMaxLength=true,
			MaxKernSolveLoops = 1000, // higher values means better result, but much higher cpu-use, too
            MinDataPoints=10 // lower: more junky estimations.				
        };
		//--------------------------------------------
    }
}
