/*
 * Declares typed contracts for FormItemBase collections, enumerators and lists. IFormItemBaseList
 * extends IFormItemBaseCollection, and the enumerator stands alone. None of them inherit the
 * System.Collections interfaces, so foreach uses GetEnumerator by pattern.
 */
namespace Bratalin.Forms
{
	/// <summary>
	/// Typed counterparts of ICollection, IEnumerator and IList for FormItemBase elements.
	/// </summary>
	public interface IFormItemBaseCollection
	{
		int Count { get; }
		bool IsSynchronized { get; }
		object SyncRoot { get; }
		void CopyTo(FormItemBase[] array, int arrayIndex);
		IFormItemBaseEnumerator GetEnumerator();
	}

	public interface IFormItemBaseEnumerator
	{
		FormItemBase Current { get; }
		bool MoveNext();
		void Reset();
	}

	public interface IFormItemBaseList : IFormItemBaseCollection
	{
		bool IsFixedSize { get; }
		bool IsReadOnly { get; }
		FormItemBase this[int index] { get; set; }

		/// <summary>
		/// Add returns an int, following IList.Add, which returns the index of the added item.
		/// </summary>
		int Add(FormItemBase value);
		void Clear();
		bool Contains(FormItemBase value);
		int IndexOf(FormItemBase value);
		void Insert(int index, FormItemBase value);
		void Remove(FormItemBase value);
		void RemoveAt(int index);
	}
}
