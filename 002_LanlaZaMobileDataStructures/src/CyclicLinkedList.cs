/*
 * Extension methods that walk a LinkedList as a ring: stepping past the last node wraps to First,
 * and stepping before the first wraps to Last.
 */
using System.Collections.Generic;

namespace LanlaZa.Mobile.DataStructures {
	public static class CyclicLinkedList {
		public static LinkedListNode<T> NextCyclic<T>(this LinkedListNode<T> node) {
			return node.Next ?? node.List.First;
		}
		
		public static LinkedListNode<T> PreviousCyclic<T>(this LinkedListNode<T> node) {
			return node.Previous ?? node.List.Last;
		}

		public static void Clear<T>(this LinkedList<T> list) {
			list.Clear();
		}
	}
}
