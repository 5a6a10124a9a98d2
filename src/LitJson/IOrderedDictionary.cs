/*
 * Extends IDictionary with insertion, removal and access by index, so each entry also has a
 * position.
 */
using System.Collections;

namespace LitJson
{
	public interface IOrderedDictionary : IDictionary {

		IDictionaryEnumerator GetEnumerator ();
		void Insert      (int index, object key, object value);
		void RemoveAt    (int index);

		object this [int index] { get; set; }
	}
}
