/*
 * Indexer that reads and writes whole columns of the wrapped Matrix4.
 */
namespace melveLia.Math3D
{
	public class Matrix4Column4Collection
	{
		private Matrix4 M;
		public Matrix4Column4Collection(Matrix4 m) {
			M = m;
		}

		public Point4D this[int column] {
			get {
				return M.GetColumn(column);
			}
			set {
				M.SetColumn(column, value);
			}
		}
	}
}
