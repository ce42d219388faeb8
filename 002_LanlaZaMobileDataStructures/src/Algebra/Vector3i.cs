/*
 * An immutable integer triple, set only through its constructor.
 */
namespace LanlaZa.Mobile.DataStructures.Algebra
{
	public struct Vector3i {
		public int X {get;}
		public int Y {get;}
		public int Z {get;}

		public Vector3i(int x, int y, int z) {
			X = x;
			Y = y;
			Z = z;
		}
	}
}
