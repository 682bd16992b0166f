/*
 * Element container whose CopyTo copies chosen indices into another container.
 */
using System.Collections.Generic;
namespace melveLia.Math3D.RANSAC {
	public interface IData<T> {
		int Length { get; }
		void CopyTo (IData<T> tar, System.Collections.Generic.IList<int> indices);
	}
}
