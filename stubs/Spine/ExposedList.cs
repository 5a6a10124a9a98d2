// Stand-in for spine-csharp's Spine.ExposedList<T> (Spine runtime 2.x-3.0): the list type that
// SkeletonData.Animations hands out. The project only enumerates it.
using System.Collections;
using System.Collections.Generic;

namespace Spine
{
	public class ExposedList<T> : IEnumerable<T>
	{
		private readonly List<T> _items = new List<T>();

		internal void Add(T item)
		{
			_items.Add(item);
		}

		public IEnumerator<T> GetEnumerator()
		{
			return _items.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
