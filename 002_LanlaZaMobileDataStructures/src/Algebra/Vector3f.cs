using System;

namespace LanlaZa.Mobile.DataStructures.Algebra
{
	/// <summary>
	/// A mutable 3D vector. A class, because facet normals are summed in place through list
	/// indexers; equality compares the coordinates, so equal points are found by <c>==</c>.
	/// </summary>
	[Serializable]
	public class Vector3f : IEquatable<Vector3f> {
		public float X {get;set;}
		public float Y {get;set;}
		public float Z {get;set;}

		public Vector3f() {}

		public Vector3f(float x, float y, float z) {
			X = x;
			Y = y;
			Z = z;
		}

		public static Vector3f operator +(Vector3f a, Vector3f b) {
			return new Vector3f(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
		}

		public static Vector3f operator -(Vector3f a, Vector3f b) {
			return new Vector3f(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
		}

		public static bool operator ==(Vector3f a, Vector3f b) {
			return ReferenceEquals(a, b) || (!ReferenceEquals(a, null) && a.Equals(b));
		}

		public static bool operator !=(Vector3f a, Vector3f b) {
			return !(a == b);
		}

		public bool Equals(Vector3f other) {
			return !ReferenceEquals(other, null) && X == other.X && Y == other.Y && Z == other.Z;
		}

		public override bool Equals(object obj) {
			return Equals(obj as Vector3f);
		}

		public override int GetHashCode() {
			return (X.GetHashCode() * 397 ^ Y.GetHashCode()) * 397 ^ Z.GetHashCode();
		}

		public Vector3f Cross(Vector3f v) {
			return new Vector3f(Y * v.Z - Z * v.Y, Z * v.X - X * v.Z, X * v.Y - Y * v.X);
		}

		/// <summary>
		/// Removes the component along <paramref name="direction"/>, which must be unit length.
		/// </summary>
		public Vector3f ProjectOrthogonal(Vector3f direction) {
			float dot = X * direction.X + Y * direction.Y + Z * direction.Z;
			return new Vector3f(X - dot * direction.X, Y - dot * direction.Y, Z - dot * direction.Z);
		}

		/// <summary>
		/// Returns a unit-length copy; a zero vector stays zero.
		/// </summary>
		public Vector3f Normalize() {
			Vector3f v = new Vector3f(X, Y, Z);
			v.NormalizeThis();
			return v;
		}

		/// <summary>
		/// Scales this vector to unit length in place; a zero vector stays zero.
		/// </summary>
		public void NormalizeThis() {
			double length = Math.Sqrt(X * X + Y * Y + Z * Z);
			if (length == 0) return;
			X = (float)(X / length);
			Y = (float)(Y / length);
			Z = (float)(Z / length);
		}
	}
}
