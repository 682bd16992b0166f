/*
 * Indexer that reads and writes whole rows of the wrapped Matrix4.
 */
namespace melveLia.Math3D
{
	public class Matrix4Row4Collection
	{
		private Matrix4 M;
		public Matrix4Row4Collection(Matrix4 m) {
			M = m;
		}

		public Point4D this[int row] {
			get {
				return M.GetRow(row);
			}
			set {
				M.SetRow(row, value);
			}
		}
	}
}
