using System;
using System.Collections.Generic;

namespace melveLia.Math3D.RANSAC
{
    //-----------------------------------------------------------------------------------------
    // CKernSelector
    //-----------------------------------------------------------------------------------------
    /// <summary>
    /// Kern Selector for Ransac
    /// Create Kerns for filtering data passed to Ransac Solver
    /// Ransac-Master-Class
    /// </summary>
    public class CKernSelector
	{
		/// <summary>
		/// Random object for causal samples
		/// </summary>
		Random Rnd = new Random();

		/// <summary>
		/// Selects the next random kern with kern.Indices.Count indices in the range 0...dataSize-1. Returns false, if
		/// dataSize is smaller than kern.Indices.Count.
		/// </summary>
		/// <param name="kern"></param>
		/// <param name="dataSize"></param>
		/// <returns></returns>
		public bool Next(ref CKern kern, int dataSize)
		{
			// The sample size is the length of the kern's array. The array is filled in place.
			int count = kern.Indices.Length;
			// Returning false leaves Indices untouched.
			if (dataSize < count) {
				// We can't make a kern with less elements
				return false;
			}
			int i,j;
			// With exactly enough data the kern is 0..count-1, in order and without randomness.
			if (dataSize == count) {
				// Req.these all kern-parts in use -> take all indexes
				for (i = 0; i < count; i++) {
					kern.Indices[i] = i;
				}
				return true;
			}

			// Normal use: Pull some part of of data-object count: get items out
			for (i = 0; i < count; /*nope*/) {
				// Select one extra random index
				int current = Rnd.Next(dataSize);
				// Rnd.Next(dataSize) yields 0..dataSize-1. A duplicate is drawn again in the same
				// slot. This always ends because dataSize > count here, but tries grow as count
				// nears dataSize.
				kern.Indices[i] = current;

				// Makes sure not to have two identical indices in the sample kern
				for (j = 0; j < i; ++j) {
					// Breaking leaves j < i, so i does not advance and this slot is drawn again.
					if (kern.Indices[j] == current) {
						break;
					}
				}
				// We reached the end of 'j', so the sample index was unique
				if (j >= i) {
					// Increase kern index count to get another sample
					++i;
				}
			}
			return true;
		}
		//-------------------------------------------------------------------------------
	}

	/// <summary>
	/// Data containers. Single or Dual data
	/// </summary>
	public class CSingleData<T>: IData<T>
    {
		//-------------------------------------------------------------------------------
        public IList<T> P;
		//-------------------------------------------------------------------------------
		public int Length { get {
				// A null P counts as empty.
				return (P == null) ? 0 : P.Count;
		} }
		//-------------------------------------------------------------------------------
		public void CopyTo(IData<T> tar, IList<int> indices) {
			// tar must be a CSingleData<T>, or the cast throws InvalidCastException.
			CSingleData<T> this_tar = (CSingleData<T>)tar;

			int indicesLen = indices.Count;

			// Target storage is kept when its size matches and is overwritten in place. Otherwise
			// a new array replaces it.
			if ((this_tar.P == null) || (this_tar.P.Count != indicesLen)) {
				this_tar.P = new T[indicesLen];
			}

			for (int i = 0; i < indicesLen; ++i) {
				int index = indices[i];
				// Every index must be below Length.
				this_tar.P[i] = P[index];
			}
		}
		//-------------------------------------------------------------------------------
	}
	//-------------------------------------------------------------------------------
	public class CDualData<T> : IData<T>
    {
		//-------------------------------------------------------------------------------
        public IList<T> PA;
        public IList<T> PB;
		//-------------------------------------------------------------------------------
		public int Length { get {
            // Only PA is counted. PB is expected to have the same length.
            return (PA == null) ? 0 : PA.Count;
        } }
        /// <summary>
        /// Returns the two list references, not copies.
        /// </summary>
        public (IList<T>, IList<T>) P { get {
            return (PA, PB);
        } }
		//-------------------------------------------------------------------------------
		public void CopyTo(IData<T> tar, IList<int> indices) {
			CDualData<T> this_tar = (CDualData<T>)tar;

			int indicesLen = indices.Count;
			// Only PA's size is checked, and both arrays are replaced together.
			if ((this_tar.PA == null) || (this_tar.PA.Count != indicesLen)) {
				this_tar.PA = new T[indicesLen];
				this_tar.PB = new T[indicesLen];
			}

			for (int i = 0; i < indicesLen; ++i) {
				int index = indices[i];
				this_tar.PA[i] = PA[index];
				this_tar.PB[i] = PB[index];
			}
		}
	}
	//-------------------------------------------------------------------------------
}
