/*
 * Unit checks of the library's collections, each test building its own instance: a reversible
 * random sequence stepped forward and then back, a fixed-capacity queue and deque driven past
 * their wrap point, and a key-value cache whose applied change sets merge into its data and call
 * the subscribers registered for the keys they change.
 */
using System.Collections.Generic;
using Telreto;
using Xunit;

namespace ProjectD.Tests
{
	public class CollectionsTests
	{
		[Fact]
		public void ReversibleRandomWalksBackWithPrev()
		{
			var random = new ReversibleRandom(12345);
			var forward = new List<ulong> { random.Current };
			for (int i = 0; i < 5; ++i)
				forward.Add(random.Next());

			// After five Next calls the current value is forward[5]; each Prev yields the value
			// one step earlier, forward[4] down to forward[0], the value first read after seeding
			// with 12345.
			for (int i = 4; i >= 0; --i)
				Assert.Equal(forward[i], random.Prev());
		}

		[Fact]
		public void CircularQueueKeepsOrderAcrossTheWrap()
		{
			var queue = new CircularQueue<int>(4);
			for (int i = 1; i <= 3; ++i)
				queue.Enqueue(i);
			// A capacity of 4 is full at three items, so one slot stays unused; the deque below
			// keeps the same rule.
			Assert.True(queue.IsFull);
			Assert.Equal(1, queue.Dequeue());
			Assert.Equal(2, queue.Dequeue());

			// Two dequeues have freed the front, so these two enqueues wrap past the end of the
			// storage.
			queue.Enqueue(4);
			queue.Enqueue(5);
			Assert.Equal(3, queue.Count);
			// Index -1 reads the newest item; with three items held, index 3 is out of range and
			// gives false.
			Assert.True(queue.TryPeekAt(-1, out var last));
			Assert.Equal(5, last);
			Assert.False(queue.TryPeekAt(3, out _));
			Assert.Equal(new[] { 3, 4, 5 }, new[] { queue.Dequeue(), queue.Dequeue(), queue.Dequeue() });
			Assert.True(queue.IsEmpty);
		}

		[Fact]
		public void CircularDequeFillsBothEndsToCapacityLessOne()
		{
			var deque = new CircularDeque<string>(4);
			Assert.True(deque.TryPushBack("b"));
			Assert.True(deque.TryPushFront("a"));
			Assert.True(deque.TryPushBack("c"));
			// Pushes at either end count against the same three usable slots, so this fourth push
			// fails.
			Assert.False(deque.TryPushFront("z"));
			Assert.Equal(3, deque.Count);
			Assert.Equal("a", deque.Front);
			Assert.Equal("c", deque.Back);
			Assert.Equal("b", deque.Find(s => s == "b"));

			Assert.True(deque.TryPopBack(out var back));
			Assert.Equal("c", back);
			Assert.True(deque.TryPopFront(out var front));
			Assert.Equal("a", front);
			Assert.True(deque.TryPopFront(out _));
			Assert.False(deque.TryPopBack(out _));
		}

		[Fact]
		public void MemoryKeyValueCacheMergesAndNotifiesSubscribersInOrder()
		{
			var cache = new MemoryKeyValueCache();
			cache.Apply(new Dictionary<string, object> {
				{ "bag", new Dictionary<string, object> { { "a", 1L }, { "b", 2L } } },
				{ "gold", 5L },
			});

			var calls = new List<string>();
			Dictionary<string, object> seenPrevious = null;
			var previousBag = new List<string>();
			cache.Register(2, (previous, changed) => {
				calls.Add("late:" + string.Join(",", changed.Keys));
				if (previous["bag"] is Dictionary<string, object> bagBefore)
					previousBag = new List<string>(new SortedSet<string>(bagBefore.Keys));
			}, "bag", "gold");
			// Registered after the bag subscriber but with 1 rather than 2, it is called first
			// when gold changes; watching only gold, it is not called for the bag change.
			cache.Register(1, (previous, changed) => { calls.Add("early"); seenPrevious = new Dictionary<string, object>(previous); }, "gold");

			// A nested directive merges into the bag; "__del__" drops a key of it. The subscribers'
			// previous bag is the bag as it was.
			cache.Apply(new Dictionary<string, object> {
				{ "bag", new Dictionary<string, object> {
					{ "__update__", new Dictionary<string, object> { { "c", 3L } } },
					{ "__del__", new List<object> { "a" } },
				} },
			});
			var bag = cache.GetData<Dictionary<string, object>>("bag");
			Assert.Equal(new[] { "b", "c" }, new SortedSet<string>(bag.Keys));
			Assert.Equal(new[] { "late:bag" }, calls);
			Assert.Equal(new[] { "a", "b" }, previousBag);

			// A top-level "__update__" replaces the value and marks the key changed.
			calls.Clear();
			cache.Apply(new Dictionary<string, object> {
				{ "__update__", new Dictionary<string, object> { { "gold", 9L } } },
			});
			Assert.Equal(new[] { "early", "late:gold" }, calls);
			Assert.Equal(5L, seenPrevious["gold"]);
			Assert.Equal(9L, (long)cache._GetCur()["gold"]);

			// A nested dictionary without a directive replaces the old one wholesale.
			cache.Apply(new Dictionary<string, object> { { "bag", new Dictionary<string, object> { { "x", 1L } } } });
			Assert.Equal(new[] { "x" }, cache.GetData<Dictionary<string, object>>("bag").Keys);
		}
	}
}
