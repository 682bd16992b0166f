/*
 * Checks Matrix4 composition under Append and Prepend, inversion, point transforms, parsing, and
 * the row and column views. It also checks shifted operations, the row-vector type, skew and
 * projection helpers, Euler-angle decomposition and the 2D layouts. Matrix4ModifierComponent is
 * checked with its anchor and change events. RotZ90 builds a fresh 90° Z turn so every use starts
 * from the same matrix.
 */
using System;
using System.Collections.Generic;
using melveLia.Math3D;
using Xunit;
using static melveLia.Math3D.Tests.TestHelpers;

namespace melveLia.Math3D.Tests
{
	public class MatrixTests
	{
		const float HalfPi = (float)(Math.PI / 2);

		static Matrix4 RotZ90()
		{
			var r = Matrix4.Identity;
			r.RotationZ(HalfPi);
			return r;
		}

		// Compose, invert, transform, transpose and serialize a 4x4 matrix.
		[Fact]
		public void Matrix4_ComposeInvertTransformAndParse()
		{
			var m = Matrix4.Identity;
			m.Translate(1, 2, 3, Matrix4Order.Append);
			m.RotationZ(HalfPi, Matrix4Order.Append);
			m.Scale(2, Matrix4Order.Append);
			// T·Rz(90°)·S(2): (1,0,0) → (2,0,0) → (0,2,0) → (1,4,3)
			Near(new Point3D(1, 4, 3), m.TransformPoint(new Point3D(1, 0, 0)));
			Near(new Point3D(1, 0, 0), m.Inverse() * new Point3D(1, 4, 3));
			Near(Matrix4.Identity, m * m.Inverse());
			// Transposing moves the X translation from [0,3] to [3,0].
			Assert.Equal(m[0, 3], m.Transpose()[3, 0]);

			var pts = new[] { new Point3D(1, 0, 0), new Point3D(0, 0, 1) };
			m.TransformPoints(pts);
			// The points change in place: (0,0,1) scales to (0,0,2), the turn leaves it, and the
			// translation gives (1,2,5).
			Near(new Point3D(1, 2, 5), pts[1]);

			// The string form parses back within 1e-5, and a malformed string makes TryParse
			// return false.
			Assert.True(Matrix4.TryParse(m.ToString(), out var parsed));
			Near(m, parsed, 1e-5f);
			Assert.False(Matrix4.TryParse("1; x", out _));

			m.Rows[3] = new Point4D(0, 0, 1, 0);
			// Writing a row through Rows changes the matrix itself. Column 3 now holds the
			// translation (1,2,3) and the new w of 0.
			Assert.Equal(new Point4D(1, 2, 3, 0), m.Columns[3]);
		}

		[Fact]
		public void Matrix4Order_AppendActsOnPointsFirst_PrependLast()
		{
			var t = Matrix4.TranslationMatrix(1, 0, 0);
			var a = RotZ90();
			a.Multiply(t, Matrix4Order.Append);       // R·T: translate, then rotate
			Near(new Point3D(0, 1, 0), a.TransformPoint(Point3D.Origin));
			var p = RotZ90();
			p.Multiply(t, Matrix4Order.Prepend);      // T·R: rotate, then translate
			Near(new Point3D(1, 0, 0), p.TransformPoint(Point3D.Origin));

			var s = Matrix4.ScaleMatrix(2);
			s.Translate(1, 0, 0, Matrix4Order.Append);   // offset along the scaled axes
			Assert.Equal(2f, s.TX);
			s = Matrix4.ScaleMatrix(2);
			s.Translate(1, 0, 0, Matrix4Order.Prepend);
			Assert.Equal(1f, s.TX);
			s.Scale(3, Matrix4Order.Prepend);            // scales the translation too
			// The new S(3)·(T·S) multiplies the stored TX of 1 by 3.
			Assert.Equal(3f, s.TX);
		}

		[Fact]
		public void ShiftedOperation_KeepsTheShiftPointFixed()
		{
			// Both overloads turn about (1,0,0), which therefore stays fixed.
			var byPoint = Matrix4.ShiftedOperation(RotZ90(), new Point3D(1, 0, 0));
			var byMatrix = Matrix4.ShiftedOperation(RotZ90(), Matrix4.TranslationMatrix(1, 0, 0));
			Near(new Point3D(1, 0, 0), byPoint.TransformPoint(new Point3D(1, 0, 0)));
			Near(byPoint, byMatrix);
		}

		[Fact]
		public void TransposePoint4D_OperatorsUseW()
		{
			var m = Matrix4.Identity;
			m[3, 0] = 2;
			// x = 1·1 + 4·m[3,0] = 1 + 8 = 9. The other components pass through the identity.
			var row = new TransposePoint4D(1, 2, 3, 4) * m;   // pᵀ·M
			Assert.Equal(new Point4D(9, 2, 3, 4), new Point4D(row));
			// Column 0 of m is (1,0,0,2), so [0,3] = 1·4 and [3,3] = 2·4.
			var outer = m * new TransposePoint4D(1, 2, 3, 4);  // column 0 of M times pᵀ
			Assert.Equal(4f, outer[0, 3]);
			Assert.Equal(8f, outer[3, 3]);
			// Row 3 of m is (2,0,0,1), so w = 2·1 + 3 = 5.
			Assert.Equal(new Point4D(1, 2, 3, 5), m * new Point4D(1, 2, 3, 3));

			// With value equality a HashSet finds a separately built equal instance, and comparing
			// with null gives false for == and true for !=.
			Assert.Contains(new TransposePoint4D(1, 2, 3, 4), new HashSet<TransposePoint4D> { new TransposePoint4D(1, 2, 3, 4) });
			Assert.False(row == null);
			Assert.True(row != null);
		}

		[Fact]
		public void SkewMatrix_SkewsEachAxisByTheNext()
		{
			// With every component 1, y gains 2 and z gains 3, and x, with factor 0, stays 1.
			Near(new Point3D(1, 3, 4), Matrix4.SkewMatrix(0, 2, 3).TransformPoint(new Point3D(1, 1, 1)));
		}

		[Fact]
		public void NegateZAxis_IsSMS()
		{
			var proj = new Matrix4(1, 0, 0, 0, 0, 1, 0, 0, 0, 0, -1.2f, -2.2f, 0, 0, -1, 0);
			// w = −z = 2, so x = 0.3 / 2. z = (−1.2·−2 − 2.2) / 2 = 0.1.
			Near(new Point3D(0.15f, 0.1f, 0.1f), proj.TransformPoint(new Point3D(0.3f, 0.2f, -2)));
			// Negating z before and after the projection flips z in and out: input z = 2 acts like
			// −2 and the output is −0.1.
			Near(new Point3D(0.15f, 0.1f, -0.1f), proj.NegateZAxis().TransformPoint(new Point3D(0.3f, 0.2f, 2)));
		}

		[Fact]
		public void DecomposeAngles_InvertTheirProducts()
		{
			float a = 0.3f, b = -0.5f, c = 1.1f;
			var zyx = Matrix4.Identity;
			// Each decomposition must return (a, b, c) for the product made by its own call order:
			// Z, Y, X here and X, Y, Z below.
			zyx.RotationZ(c); zyx.RotationY(b); zyx.RotationX(a);
			Near(new Point3D(a, b, c), zyx.DecomposeAnglesZYX);
			var xyz = Matrix4.Identity;
			xyz.RotationX(a); xyz.RotationY(b); xyz.RotationZ(c);
			Near(new Point3D(a, b, c), xyz.DecomposeAnglesXYZ);
			// 57.2957795 is degrees per radian.
			Near(new Point3D(a, b, c) * 57.2957795f, xyz.DecomposeAnglesXYZ_DEG, 1e-2f);

			var q = Quaternion.FromEulerAngles(a, b, c);
			Near(new Point3D(a, b, c), q.ToRotationMatrix4().EulerAngles);
		}

		[Fact]
		public void Transform3x3AndAffine_Use2DLayout()
		{
			var h = Matrix4.Matrix2x3(0, -1, 5, 1, 0, 7);   // 90° turn plus (5,7)
			Near(new Point2D(5, 8), h.Transform3x3Point(new Point2D(1, 0)));
			Near(new Point2D(5, 8), h.TransformAffinePoint2D(new Point2D(1, 0)));
			var list = new List<Point3D> { new Point3D(1, 0, 9) };
			// Only X and Y go through the 3x3 map, and Z keeps 9.
			h.Transform3x3Points(list);
			Near(new Point3D(5, 8, 9), list[0]);

			h[2, 0] = 1;   // w = x + 1 gives a perspective divide in the 3x3 form only
			// w = 1 + 1 = 2 halves (5, 8).
			Near(new Point2D(2.5f, 4), h.Transform3x3Point(new Point2D(1, 0)));
			Near(new Point2D(5, 8), h.TransformAffinePoint2D(new Point2D(1, 0)));
			// The plain 3x3 product on (x, y, z) with no divide: (1,0,0) picks column 0, which is
			// (0, 1, 1).
			Near(new Point3D(0, 1, 1), h.Transform3x3AffinePoint3D(new Point3D(1, 0, 0)));
		}

		[Fact]
		public void Inverse_OfSingularMatrix_Throws()
		{
			// A zero Y scale leaves the matrix singular, and Inverse throws the plain Exception
			// type.
			Assert.Throws<Exception>(() => Matrix4.ScaleMatrix(1, 0, 1).Inverse());
		}

		// Edit a transform through the component, rotating about its anchor.
		[Fact]
		public void ModifierComponent_EditsAboutAnchorAndNotifies()
		{
			var c = new Matrix4ModifierComponent();
			int changes = 0, angleChanges = 0;
			c.MatrixChanged += (s, e) => changes++;
			c.EulerAnglesChanged += (s, e) => angleChanges++;

			c.RotationAnchor = new Point3D(1, 0, 0);
			c.Translation3D = new Point3D(5, 0, 0);
			c.EulerAngles = new Point3D(0, 0, HalfPi);
			Near(new Point3D(5, 0, 0), c.Translation3D);
			Near(new Point2D(5, 0), c.Translation2D);
			// The anchor turns in place, then moves by the translation.
			Near(new Point3D(6, 0, 0), c.Matrix.TransformPoint(new Point3D(1, 0, 0)));
			Near(new Point3D(0, 0, 90), c.EulerAnglesDeg, 1e-2f);
			// Each of the three setters above raised MatrixChanged once, and only the angle setter
			// raised EulerAnglesChanged.
			Assert.Equal(3, changes);
			Assert.Equal(1, angleChanges);

			c.Translation3D = c.Translation3D;   // unchanged: no event
			c.DisableNotify();
			c.TranslationZ = 2;
			c.EnableNotify();
			c.BeginInit();
			c.Scale3D = new Point3D(1, 1, 2);
			c.EndInit();
			// Neither the unchanged value, the change made with notification off, nor the change
			// inside BeginInit/EndInit raised MatrixChanged.
			Assert.Equal(3, changes);
			Assert.Equal(2f, c.TranslationZ);

			c.SetMatrix(Matrix4.Identity);
			c.MultiplyMatrix(RotZ90(), Matrix4Order.Prepend);
			Near(new Point3D(1, 0, 0), c.Matrix.TransformPoint(new Point3D(1, 0, 0)));
			c.SetMatrix(Matrix4.Identity);
			c.MultiplyMatrix(RotZ90(), Matrix4Order.Append);
			// (1,0,0) stays fixed in either order, whereas a bare turn about the origin would move
			// it to (0,1,0).
			Near(new Point3D(1, 0, 0), c.Matrix.TransformPoint(new Point3D(1, 0, 0)));
			// The two SetMatrix calls and the two MultiplyMatrix calls each raised one event.
			Assert.Equal(7, changes);
		}
	}
}
