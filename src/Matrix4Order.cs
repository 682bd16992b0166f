/*
 * Two choices, Append or Prepend, for ordering Matrix4 operations.
 */
namespace melveLia.Math3D {
	public enum Matrix4Order {
		Append,
		Prepend
	}
}
