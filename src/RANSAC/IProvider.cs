/*
 * Makes data containers and models for one element type T.
 */
namespace melveLia.Math3D.RANSAC {
	public interface IProvider<T> {
		int DataSizeToSolve { get; }

		IData<T> NewIData ();
		IModel<T> NewITransfer ();
	}
}
