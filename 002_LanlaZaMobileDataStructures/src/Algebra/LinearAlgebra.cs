using System;
using System.Collections.Generic;
using LanlaZa.Mobile.DataStructures.ThreeD;


namespace LanlaZa.Mobile.DataStructures.Algebra
{
	
	public class LinearAlgebraBasic {
		public const double EpsilonDouble = 1e-14;
		public const double EpsilonSingle = 1e-8;
		public const double EpsilonSingleWeak = 1e-6; //a medium acceptable limit, since floating point limit is 1e-6, so 1e-09 would actually be barely possible
		
		public const double EpsilonDoubleWeak = 1e-11;
		public const double EpsilonDoubleThird = 1e-21;
		public const double EpsilonSingleThird = 1e-12;
	}
	
	public static class LinearAlgebraLib {
		
		public static double Dot(List<double> v0, List<double> v1) {
			if (v0.Count != v1.Count) {
				throw new System.Exception("Vectors not same size");
			}
			
			double dp = 0.0;
			for (int i=0; i<v0.Count; i++) {
				dp +=  (v0[i] * v1[i]);
			}
			
			return dp;
		}
		
		
		/// <summary>
		/// Zeros the component with the smallest magnitude and swaps and negates the other two,
		/// which keeps the result away from zero for any nonzero input. For example, (1,2,3) gives
		/// (0,-3,2). The result is not normalized.
		/// </summary>
		public static Vector3f MakeOrthogonalVector(Vector3f v) {
			Vector3f orth = new Vector3f();
			
			if (Math.Abs(v.X) < Math.Abs(v.Y) && Math.Abs(v.X) < Math.Abs(v.Z)) {
				orth.X = 0;
				orth.Y = -v.Z;
				orth.Z = v.Y;
			} else if (Math.Abs(v.Y) < Math.Abs(v.Z)) {
				orth.X = -v.Z;
				orth.Y = 0;
				orth.Z = v.X;
			} else {
				orth.X = -v.Y;
				orth.Y = v.X;
				orth.Z = 0;
			}
			return orth;
		}
		
		
	}
	
	
	public class Matrix3x3f {
		public float E00 {get;set;}
		public float E10 {get;set;}
		public float E20 {get;set;}
		public float E01 {get;set;}
		public float E11 {get;set;}
		public float E21 {get;set;}
		public float E02 {get;set;}
		public float E12 {get;set;}
		public float E22 {get;set;}
		
		public Matrix3x3f() {}
		
		/// <summary>
		/// Rodrigues rotation about axis by angle in radians. The axis must be unit length for the
		/// result to be a rotation.
		/// </summary>
		public Matrix3x3f(Vector3f axis, double angle) {
			double s = Math.Sin(angle);
			double c = Math.Cos(angle);
			double r = 1-c;
			E00 = (float)(axis.X * axis.X * r + c);
			E01 = (float)(axis.X * axis.Y * r - axis.Z * s);
			E02 = (float)(axis.X * axis.Z * r + axis.Y * s);
			E10 = (float)(axis.X * axis.Y * r + axis.Z * s);
			E11 = (float)(axis.Y * axis.Y * r + c);
			E12 = (float)(axis.Y * axis.Z * r - axis.X * s);
			E20 = (float)(axis.X * axis.Z * r - axis.Y * s);
			E21 = (float)(axis.Y * axis.Z * r + axis.X * s);
			E22 = (float)(axis.Z * axis.Z * r + c);
		}
		
		public Vector3f Transform(Vector3f v) {
			return new Vector3f(E00 * v.X + E01 * v.Y + E02 * v.Z,
			                     E10 * v.X + E11 * v.Y + E12 * v.Z,
			                     E20 * v.X + E21 * v.Y + E22 * v.Z);
		}
		
	}
	
	[Serializable]
	public class MatrixAffine4x4f {
		// Left-right
		public float E00 {get;set;}
		public float E10 {get;set;}
		public float E20 {get;set;}

		// Up-down
		public float E01 {get;set;}
		public float E11 {get;set;}
		public float E21 {get;set;}

		// Backoffice-towards
		public float E02 {get;set;}
		public float E12 {get;set;}
		public float E22 {get;set;}

		// Translation
		public float E03 {get;set;}
		public float E13 {get;set;}
		public float E23 {get;set;}

		public MatrixAffine4x4f() {}

		public static MatrixAffine4x4f Identity {
			get {
				return new MatrixAffine4x4f(new Vector3f(1,0,0), new Vector3f(0,1,0), new Vector3f(0,0,1), new Vector3f(0,0,0));
			}
		}

		public MatrixAffine4x4f(Vector3f col0, Vector3f col1, Vector3f col2, Vector3f offset) {
			E00 = col0.X;
			E10 = col0.Y;
			E20 = col0.Z;

			E01 = col1.X;
			E11 = col1.Y;
			E21 = col1.Z;

			E02 = col2.X;
			E12 = col2.Y;
			E22 = col2.Z;

			E03 = offset.X;
			E13 = offset.Y;
			E23 = offset.Z;
		}

		public MatrixAffine4x4f(Matrix3x3f lin, Vector3f translation) {
			SetupAffineTransformationMatrix(lin, translation);
		}

		private void SetupAffineTransformationMatrix(Matrix3x3f lin, Vector3f translation) {
			E00 = lin.E00; E01 = lin.E01; E02 = lin.E02;
			E10 = lin.E10; E11 = lin.E11; E12 = lin.E12;
			E20 = lin.E20; E21 = lin.E21; E22 = lin.E22;

			E03 = translation.X;
			E13 = translation.Y;
			E23 = translation.Z;
		}

		/// <summary>
		/// Rotation about a line through axisPoint: the offset p - R·p keeps the points on that
		/// line fixed.
		/// </summary>
		public MatrixAffine4x4f(Vector3f axisPoint, Vector3f axisDirection, double angle) {
			// Rotation
			Matrix3x3f linearPart = new Matrix3x3f(axisDirection, angle);

			// Compute translation part of affine transformation
			Vector3f transformedAxisPoint = linearPart.Transform(axisPoint);
			Vector3f distancePoint = axisPoint - transformedAxisPoint;

			SetupAffineTransformationMatrix(linearPart, distancePoint);
		}

		public Vector3f TransformAffine(Vector3f v) {
			return new Vector3f(E00 * v.X + E01 * v.Y + E02 * v.Z + E03,
			                    E10 * v.X + E11 * v.Y + E12 * v.Z + E13,
			                    E20 * v.X + E21 * v.Y + E22 * v.Z + E23);
		}

		/// <summary>
		/// Ignores the translation; use it for directions and normals.
		/// </summary>
		public Vector3f TransformLinear(Vector3f v) {
			return new Vector3f(E00 * v.X + E01 * v.Y + E02 * v.Z,
			                    E10 * v.X + E11 * v.Y + E12 * v.Z,
			                    E20 * v.X + E21 * v.Y + E22 * v.Z);
		}

		/// <summary>
		/// Uses the cofactors of the 3x3 part and t' = -R⁻¹·t. A singular matrix gives a zero
		/// determinant, so its inverse is infinite and the entries become Inf or NaN without an
		/// exception.
		/// </summary>
		public MatrixAffine4x4f Invert() {
			MatrixAffine4x4f m = new MatrixAffine4x4f();
			double det = Det();
			det = 1 / det;
			m.E00 = (float)(det * (E11 * E22 - E12 * E21));
			m.E01 = (float)(det * (E21 * E02 - E01 * E22));
			m.E02 = (float)(det * (E01 * E12 - E02 * E11));
			m.E10 = (float)(det * (E12 * E20 - E10 * E22));
			m.E11 = (float)(det * (E00 * E22 - E02 * E20));
			m.E12 = (float)(det * (E02 * E10 - E12 * E00));
			m.E20 = (float)(det * (E10 * E21 - E11 * E20));
			m.E21 = (float)(det * (E20 * E01 - E21 * E00));
			m.E22 = (float)(det * (E00 * E11 - E01 * E10));
			m.E03 = -m.E00 * E03 - m.E01 * E13 - m.E02 * E23;
			m.E13 = -m.E10 * E03 - m.E11 * E13 - m.E12 * E23;
			m.E23 = -m.E20 * E03 - m.E21 * E13 - m.E22 * E23;
			return m;
		}

		/// <summary>
		/// The zeros and ones are the implicit bottom row (0,0,0,1), so this reduces to the
		/// determinant of the 3x3 part.
		/// </summary>
		public double Det() {
			return	E00 * ( E11 * (E22 *1 - E23 *0) - E12 * (E21 *1 - E23 *0) + E13 * (E21 *0 - E22 *0)) -
				E01 * ( E10 * (E22 *1 - E23 *0) - E12 * (E20 *1 - E23 *0) + E13 * (E20 *0 - E22 *0)) +
				E02 * ( E10 * (E21 *1 - E23 *0) - E11 * (E20 *1 - E23 *0) + E13 * (E20 *0 - E21 *0)) -
				E03 * ( E10 * (E21 *0 - E22 *0) - E11 * (E20 *0 - E22 *0) + E12 * (E20 *0 - E21 *0));
		}
	}
	
	public class SimpleGeometry {
		public static FacetModel ConstructTube(
			List<Vector3f> pts, 
			List<double> radii, 
			int slices)
		{
			if (pts.Count < 2) {
				throw new System.Exception("ConstructTube must receive at least two points");
			}
			if (pts.Count != radii.Count) {
				throw new System.Exception("ConstructTube must receive an equal number of points and radii");
			}
			
			// compute normals at each point

			// set longitudinal axis direction. duplicate points not allowed.
			List<Vector3f> axisDir = new List<Vector3f>();
			int i = 0;
			// A run of equal points shares one axis direction. Inner points take the average of
			// the incoming and outgoing directions, so the tube bends smoothly at joints.
			while (i < pts.Count) {
				//jump duplicate points
				int j = i + 1;
				while (j < pts.Count && pts[j] == pts[j-1]) j++;
				
				if ( i == 0 ) {
					if (j == pts.Count) {
						throw new System.Exception("ConstructTube: all section points must not be equal");
					}
					Vector3f d = (pts[j] - pts[j-1]).Normalize();
					for (int k = i; k < j; k++) axisDir.Add(d);
				} else if ( j == pts.Count ) {
					Vector3f d = (pts[i] - pts[i - 1]).Normalize();
					for (int k = i; k < j; k++) axisDir.Add(d);
				} else {
					Vector3f d = ((pts[i] - pts[i - 1]).Normalize() + (pts[j] - pts[j - 1]).Normalize()).Normalize();
					for (int k = i; k < j; k++) axisDir.Add(d);
				}

				i = j;
			}
			
			// orthonormal frames along the curve
			List<Vector3f> crossDir = new List<Vector3f>();
			// first frame perpendicular to the first axis
			crossDir.Add( LinearAlgebraLib.MakeOrthogonalVector(axisDir[0]).Normalize()  );
			// next frames perpendicular to is preceding, and with an axis of direction the current one.
			for (i = 1; i < pts.Count; i++) {
				// Each frame is the previous cross direction projected to be perpendicular to the
				// new axis, which avoids twisting between rings. An axis turning by 180 degrees
				// would make the projection zero.
				crossDir.Add( crossDir[i - 1].ProjectOrthogonal(axisDir[i]).Normalize() );
			}
			
			// create vertices and facets
			FacetModel tube = new FacetModel(0,0);
			List<int> vOld = new List<int>();
			List<int> vNew = new List<int>();
			for (i = 0; i < pts.Count - 1; i++) {
				Vector3f pt = pts[i]; 		double rad = radii[i];
				Vector3f pt2 = pts[i + 1]; double rad2 = radii[i + 1];
				
				// remove 0 radius circles
				if (rad < LinearAlgebraBasic.EpsilonDoubleWeak && rad2 < LinearAlgebraBasic.EpsilonDoubleWeak) {
					// don't even build the vertices at these points
					vNew.Clear();
				} else {
					if (vOld.Count == 0)
						vOld = CreateVertexCircle(tube, pt,  axisDir[i],     crossDir[i],     rad,  slices);
					vNew = CreateVertexCircle(tube, pt2, axisDir[i + 1], crossDir[i + 1], rad2, slices);
					
					// A single-vertex end closes the tube as a cone fan instead of a band of
					// quads.
					if (vOld.Count == 1) { // a point, produce a whole cone
						for (int j = 0; j < slices; j++) {
							tube.FacetCreate(vNew[j], vOld[0], vNew[(j+1) % slices]);
						}
					} else if (vNew.Count == 1) {
						for (int j = 0; j < slices; j++) {
							tube.FacetCreate(vNew[0], vOld[j], vOld[(j+1) % slices]);
						}
					} else {
						// Each quad between two rings is split into two triangles; the modulo
						// wraps the last slice back to vertex 0.
						for (int j = 0; j < slices; j++) {
							tube.FacetCreate(vNew[j], vOld[j], vOld[(j+1) % slices]);
							tube.FacetCreate(vNew[j], vOld[(j+1) % slices], vNew[(j+1) % slices]);
						}
					}
				}
				
				vOld = vNew;
			}
			
			return tube;
		}

		/**
		 * Constructs a cylinder from start to stop of given radius with given number of slices.
		 */
		public static FacetModel ConstructCylinder(Vector3f ptStart, Vector3f ptEnd, double radius, int slices, bool closeEnds) {
			if (closeEnds)
				return ConstructTube(new List<Vector3f>{ptStart, ptStart, ptEnd, ptEnd}, new List<double>{0, radius, radius, 0}, slices);
			else
				return ConstructTube(new List<Vector3f>{ptStart, ptEnd}, new List<double>{radius, radius}, slices);
		}

		/**
	 * Creates a circle of vertices in this model and returns the indices in a List
	 * Creation starts at startDir and goes in counterclockwise order when surface is viewed from the direction 
	 * of the normal vector
	 * 
	 * If the radius is practically zero, a single vertex at the center is created instead.
	 * 
	 * @param ptCenter
	 *            center of circle
	 * @param normal
	 *            vector
	 * @param startDir
	 *            direction of the first vertex from the center
	 * @return
	 */
		public static List<int> CreateVertexCircle(FacetModel model, Vector3f ptCenter, Vector3f normal, Vector3f startDir, double radius, int slices) {
			List<int> vertices = new List<int>();

			// if the radius is really small, so small that a point basically is the circle,
			// then we only produce a single point here.
			if (radius < LinearAlgebraBasic.EpsilonDoubleWeak) {
				int id = model.VertexCreate(new Vector3f(ptCenter.X, ptCenter.Y, ptCenter.Z));
				vertices.Add(id);
				return vertices; 
			}

			// startDir and normal must be unit length and perpendicular so that the frame is
			// orthonormal and the circle keeps its radius.
			Vector3f tanDir = normal.Cross(startDir);

			MatrixAffine4x4f rot = new MatrixAffine4x4f(startDir, tanDir, normal, ptCenter);

			for (int i=0; i < slices; i++) {
				double angle = 2 * Math.PI * i/slices;
				Vector3f p = rot.TransformAffine(new Vector3f((float)(radius * Math.Cos(angle)), (float)(radius * Math.Sin(angle)), 0));
				int id = model.VertexCreate(p);
				vertices.Add(id);
			}
			return vertices;
		}
		
		// just not implemented jet
		public static FacetModel ConstructSphere(Vector3f endPoint, double radii, int slices) {
			return null;
		}
	}
}
