/*
 * A mutable pair of float coordinates, copied by value.
 */
namespace LanlaZa.Mobile.DataStructures.Algebra
{
	public struct Vector2f {
		public float X {get;set;}
		public float Y {get;set;}
	}
}
