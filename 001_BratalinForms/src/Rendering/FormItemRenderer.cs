/*
 * Draws one form item onto a Win32 device context and converts rectangles between form units and
 * DC units for it, using a drawer picked from a static table by the item's ItemType. The static
 * constructor fills that table with four drawers keyed "FIELD", "LINE", "RECTANGLE" and "TEXT",
 * and every public method looks up its drawer there. Render first converts the item's rectangle
 * with that drawer and tests it against the DC's clip box, so only items that overlap the visible
 * region reach the drawer's own Render. The table is a private ordered map that keeps keys and
 * values in two parallel arrays in insertion order, searches them linearly, and counts changes in
 * a version field so its enumerators can detect a map that changed under them. Read-only key and
 * value views, their enumerators, a locking wrapper and a set of typed collection interfaces
 * complete the map.
 */
using System;
using System.Collections;
using System.Drawing;

using Bratalin.Forms.Rendering;
using Bratalin.Forms.Win32;

namespace Bratalin.Forms.Rendering
{
    /// <summary>
    /// Renders a form item to the supplied DC.
    /// </summary>
    public class FormItemRenderer
    {
        /// <summary>
        /// Shared by every call to this class; the static constructor below fills it, and the
        /// static methods here only read it.
        /// </summary>
        private static FormItemRendererMap m_oRenderers;

        /// <summary>
        /// The runtime runs this once, before any static member of the class is first used, so
        /// every Render and conversion call finds the four drawers already registered. If one of
        /// the drawer constructors threw, the class would fail to initialize and each later use
        /// would throw TypeInitializationException.
        /// </summary>
        static FormItemRenderer()
        {
            // The default constructor leaves room for 16 entries, more than the four registered
            // here, so none of these Adds has to grow the arrays.
            m_oRenderers = new FormItemRendererMap();
            // Add does not look for an existing key; registering a type a second time would append
            // an entry that lookups never reach, because IndexOfKey returns the first match.
            m_oRenderers.Add("FIELD", new FormItemRenderer_Field());
            m_oRenderers.Add("LINE", new FormItemRenderer_Line());
            m_oRenderers.Add("RECTANGLE", new FormItemRenderer_Rectangle());
            m_oRenderers.Add("TEXT", new FormItemRenderer_Text());
        }

        /// <summary>
        /// Renders the supplied item.
        /// </summary>
        /// <param name="p_hDC">The DC to render to.</param>
        public static void Render(FormItemBase p_oItem, IntPtr p_hDC, int p_iOrigX, int p_iOrigY, int p_iZoom, int p_iFormPPIX, int p_iFormPPIY, string p_sText)
        {
            // Every exception raised inside, by the clip query, the unit conversion or the drawer
            // itself, is caught below and written to the console, so a failure on one item never
            // propagates to the caller.
            try
            {
                // The item is converted with this DC's PPI, for the clip test as for drawing.
                Scaling.SetPPI(p_hDC);

                // The clip box comes back in rect as left, top, right and bottom edges of the
                // region the DC currently allows drawing into.
                RECT rect;
                GDI.GetClipBox(p_hDC, out rect);

                // RECT holds edges while Rectangle wants a size: a clip box from (10, 20) to (110,
                // 70) becomes X 10, Y 20, width 100, height 50.
                System.Drawing.Rectangle dcClipBox = new System.Drawing.Rectangle(rect.Left, rect.Top, rect.Right - rect.Left, rect.Bottom - rect.Top);
                // The item's rectangle is converted by the drawer registered for its type, with
                // the same origin, zoom and form PPI that are later handed to that drawer's
                // Render.
                System.Drawing.Rectangle itemRectangle = FormUnitsToDCUnits(p_oItem, p_iOrigX, p_iOrigY, p_iZoom, p_iFormPPIX, p_iFormPPIY);
                // IntersectsWith needs a real overlap, since its comparisons are strict: against
                // the clip box above, an item starting at X 110 only touches the right edge and is
                // skipped without being drawn.
                if (!dcClipBox.IntersectsWith(itemRectangle)) return;

                // The lookup uses ItemType as an exact, case-sensitive key. An unregistered type
                // makes GetByKey return null, and the conversion above then throws a
                // NullReferenceException, which the catch below swallows, so the item is silently
                // not drawn. A null ItemType makes IndexOfKey throw ArgumentNullException, also
                // swallowed here.
                m_oRenderers.GetByKey(p_oItem.ItemType).Render(p_oItem, p_hDC, p_iOrigX, p_iOrigY, p_iZoom, p_iFormPPIX, p_iFormPPIY, p_sText);
            }
            catch (Exception ex)
            {
                // The full exception text goes to standard output; nothing else tells the caller
                // that this item was not drawn.
                Console.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// Overload for items drawn without extra text; it forwards an empty string as p_sText and
        /// so shares the clip test and the exception handling above.
        /// </summary>
        public static void Render(FormItemBase p_oItem, IntPtr p_hDC, int p_iOrigX, int p_iOrigY, int p_iZoom, int p_iFormPPIX, int p_iFormPPIY)
        {
            Render(p_oItem, p_hDC, p_iOrigX, p_iOrigY, p_iZoom, p_iFormPPIX, p_iFormPPIY, "");
        }

        /// <summary>
        /// Converts form units to dc units for the supplied item.
        /// </summary>
        /// <param name="p_oItem">Item to convert.</param>
        /// <param name="p_iOrigX">X origin.</param>
        /// <param name="p_iOrigY">Y origin.</param>
        /// <param name="p_iZoom">Zoom.</param>
        /// <param name="p_iFormPPIX">Form X PPI.</param>
        /// <param name="p_iFormPPIY">Form Y PPI.</param>
        /// <returns>A converted Rectangle.</returns>
        public static System.Drawing.Rectangle FormUnitsToDCUnits(FormItemBase p_oItem, int p_iOrigX, int p_iOrigY, int p_iZoom, int p_iFormPPIX, int p_iFormPPIY)
        {
            // There is no try/catch here, unlike Render. An unregistered ItemType gives a null
            // drawer and throws a NullReferenceException to the caller.
            return m_oRenderers.GetByKey(p_oItem.ItemType).FormUnitsToDCUnits(p_oItem.Rectangle, p_iOrigX, p_iOrigY, p_iZoom, p_iFormPPIX, p_iFormPPIY);
        }

        /// <summary>
        /// Converts DC units to form units for the supplied item.
        /// </summary>
        /// <param name="p_oItem">Item to convert.</param>
        /// <param name="p_oDCRect">Rectangle in DC units.</param>
        /// <param name="p_iOrigX">X origin.</param>
        /// <param name="p_iOrigY">Y origin.</param>
        /// <param name="p_iZoom">Zoom.</param>
        /// <param name="p_iFormPPIX">Form X PPI.</param>
        /// <param name="p_iFormPPIY">Form Y PPI.</param>
        /// <returns>A converted rectangle.</returns>
        public static System.Drawing.Rectangle DCUnitsToFormUnits(FormItemBase p_oItem, System.Drawing.Rectangle p_oDCRect, int p_iOrigX, int p_iOrigY, int p_iZoom, int p_iFormPPIX, int p_iFormPPIY)
        {
            // Same lookup as FormUnitsToDCUnits and equally uncaught: a null ItemType throws
            // ArgumentNullException from IndexOfKey, and an unregistered type gives a null drawer
            // and a NullReferenceException.
            return m_oRenderers.GetByKey(p_oItem.ItemType).DCUnitsToFormUnits(p_oDCRect, p_iOrigX, p_iOrigY, p_iZoom, p_iFormPPIX, p_iFormPPIY);
        }

        /// <summary>
        /// Key/value pair used as the element type of the map's typed list members. The constructor
        /// rejects a null key, but the default value of the struct still carries a null key and a
        /// null value.
        /// </summary>
        [Serializable]
        private struct stringFormItemRendererEntry
        {
            private string _key;
            private FormItemRendererBase _value;

            /// <summary>
            /// Only the key is checked; a null value is stored as given, and GetByKey later returns
            /// that null exactly as it does for a key that is missing.
            /// </summary>
            public stringFormItemRendererEntry(string key, FormItemRendererBase value)
            {
                if (key == null)
                    throw new ArgumentNullException("key");
                _key = key;
                _value = value;
            }

            public string Key
            {
                get
                {
                    return _key;
                }
                // Keeps the constructor's no-null rule. Because the struct is a value type,
                // setting Key on an entry read from the map changes only that copy, never the
                // map's arrays.
                set
                {
                    if (value == null)
                        throw new ArgumentNullException("value");
                    _key = value;
                }
            }

            public FormItemRendererBase Value
            {
                get
                {
                    return _value;
                }
                set
                {
                    _value = value;
                }
            }

            /// <summary>
            /// A null key or value in the DictionaryEntry is skipped rather than assigned, leaving
            /// that field null; a non-null key that is not a string, or a value that is not a
            /// FormItemRendererBase, throws InvalidCastException.
            /// </summary>
            public static implicit operator stringFormItemRendererEntry(DictionaryEntry entry)
            {
                stringFormItemRendererEntry pair = new stringFormItemRendererEntry();
                if (entry.Key != null)
                    pair.Key = (string)entry.Key;
                if (entry.Value != null)
                    pair.Value = (FormItemRendererBase)entry.Value;
                return pair;
            }

            /// <summary>
            /// Reverse conversion used by the non-generic IList and IDictionaryEnumerator members;
            /// a null key is simply left unset, so the DictionaryEntry ends up with a null key as
            /// well.
            /// </summary>
            public static implicit operator DictionaryEntry(stringFormItemRendererEntry pair)
            {
                DictionaryEntry entry = new DictionaryEntry();
                if (pair.Key != null)
                    entry.Key = pair.Key;
                entry.Value = pair.Value;
                return entry;
            }
        }

        /// <summary>
        /// Ordered map behind the drawer table: slot i of _keys belongs to slot i of _values, and
        /// only the first _count slots are in use. Keys need not be unique and lookups scan
        /// linearly from slot 0. The methods that add, remove, move or overwrite entries bump
        /// _version, which the enumerators compare against their own snapshot.
        /// </summary>
        [Serializable]
        private class FormItemRendererMap :
            IstringFormItemRendererBaseList, IstringFormItemRendererBaseCollection,
            IList, ICollection, IEnumerable, ICloneable
        {
            /// <summary>
            /// Exists only to give the private constructor below a signature of its own, which
            /// SyncList selects with Tag.Default.
            /// </summary>
            private enum Tag
            {
                Default = 0
            }

            /// <summary>
            /// Length given to both arrays by the default constructor, by EnsureCapacity when the
            /// arrays have length zero, and by the Capacity setter when it is asked for 0.
            /// </summary>
            private const int _defaultCapacity = 16;
            private string[] _keys;
            private FormItemRendererBase[] _values;
            /// <summary>
            /// Number of live entries and also the index of the next free slot; slots from here up
            /// to the array length are unused.
            /// </summary>
            private int _count = 0;
            /// <summary>
            /// Snapshot source for all three enumerator kinds. Being NonSerialized, it starts again
            /// at 0 in a deserialized map.
            /// </summary>
            [NonSerialized]
            private int _version = 0;
            /// <summary>
            /// Both views are created on first request by GetKeyList and GetValueList and the same
            /// instance is returned on every later call.
            /// </summary>
            private KeyList _keyList;
            private ValueList _valueList;

            /// <summary>
            /// Builds a map with no arrays at all, for SyncList, whose overridden members forward
            /// to the wrapped map instead of using storage of their own.
            /// </summary>
            private FormItemRendererMap(Tag tag)
            { }

            public FormItemRendererMap()
            {
                _keys = new string[_defaultCapacity];
                _values = new FormItemRendererBase[_defaultCapacity];
            }

            /// <summary>
            /// Capacity 0 is accepted and gives zero-length arrays; the first Add then grows them
            /// to _defaultCapacity through EnsureCapacity.
            /// </summary>
            public FormItemRendererMap(int capacity)
            {
                if (capacity < 0)
                    throw new ArgumentOutOfRangeException("capacity",
                        capacity, "Argument cannot be negative.");
                _keys = new string[capacity];
                _values = new FormItemRendererBase[capacity];
            }

            /// <summary>
            /// The arrays are sized to exactly the source's Count and filled in the source's order
            /// through AddRange; the drawer objects themselves are shared with the source, not
            /// duplicated.
            /// </summary>
            public FormItemRendererMap(FormItemRendererMap collection)
            {
                if (collection == null)
                    throw new ArgumentNullException("collection");
                _keys = new string[collection.Count];
                _values = new FormItemRendererBase[collection.Count];
                AddRange(collection);
            }

            /// <summary>
            /// Entries are taken in array order; their keys are not checked for null or duplicates
            /// on this path.
            /// </summary>
            public FormItemRendererMap(stringFormItemRendererEntry[] array)
            {
                if (array == null)
                    throw new ArgumentNullException("array");
                _keys = new string[array.Length];
                _values = new FormItemRendererBase[array.Length];
                AddRange(array);
            }

            /// <summary>
            /// The raw backing arrays, longer than Count whenever spare slots exist. AddRange reads
            /// another map through these, and they are virtual so that SyncList can return the
            /// wrapped map's arrays.
            /// </summary>
            protected virtual string[] InnerKeys
            {
                get
                {
                    return _keys;
                }
            }

            protected virtual FormItemRendererBase[] InnerValues
            {
                get
                {
                    return _values;
                }
            }

            /// <summary>
            /// Resizing copies the first _count entries into new arrays of the requested length and
            /// throws for a value below Count; with 3 entries in 16 slots, setting 4 leaves arrays
            /// of length 4 holding the same 3 entries. Asking for the current length returns at
            /// once without copying.
            /// </summary>
            public virtual int Capacity
            {
                get
                {
                    return _keys.Length;
                }
                set
                {
                    if (value == _keys.Length)
                        return;
                    if (value < _count)
                        throw new ArgumentOutOfRangeException("Capacity",
                            value, "Value cannot be less than Count.");
                    if (value == 0)
                    {
                        _keys = new string[_defaultCapacity];
                        _values = new FormItemRendererBase[_defaultCapacity];
                        return;
                    }
                    string[] newKeys = new string[value];
                    FormItemRendererBase[] newValues = new FormItemRendererBase[value];
                    Array.Copy(_keys, 0, newKeys, 0, _count);
                    Array.Copy(_values, 0, newValues, 0, _count);
                    _keys = newKeys;
                    _values = newValues;
                }
            }

            public virtual int Count
            {
                get
                {
                    return _count;
                }
            }

            /// <summary>
            /// The map grows on demand, allows writes and takes no locks of its own; Synchronized
            /// returns a wrapper that does the locking.
            /// </summary>
            public virtual bool IsFixedSize
            {
                get
                {
                    return false;
                }
            }

            public virtual bool IsReadOnly
            {
                get
                {
                    return false;
                }
            }

            public virtual bool IsSynchronized
            {
                get
                {
                    return false;
                }
            }

            /// <summary>
            /// Reads build a fresh entry from the two arrays, so changing the returned struct does
            /// not touch the map. Writes replace both key and value at that slot in place and
            /// invalidate open enumerators.
            /// </summary>
            public virtual stringFormItemRendererEntry this[int index]
            {
                get
                {
                    ValidateIndex(index);
                    return new stringFormItemRendererEntry(_keys[index], _values[index]);
                }
                set
                {
                    ValidateIndex(index);
                    _version++;
                    _keys[index] = value.Key;
                    _values[index] = value.Value;
                }
            }

            /// <summary>
            /// Non-generic access trades in DictionaryEntry values: the getter boxes one, and the
            /// setter accepts only a boxed DictionaryEntry, which it converts to the typed entry.
            /// </summary>
            object IList.this[int index]
            {
                get
                {
                    return (DictionaryEntry)this[index];
                }
                set
                {
                    this[index] = (stringFormItemRendererEntry)(DictionaryEntry)value;
                }
            }

            /// <summary>
            /// Returns the same cached, read-only KeyList as GetKeyList, typed as the smaller
            /// collection interface.
            /// </summary>
            public virtual IstringCollection Keys
            {
                get
                {
                    return GetKeyList();
                }
            }

            /// <summary>
            /// The map itself is the lock object, so a SyncList built over this map and any code
            /// that locks SyncRoot share a single monitor.
            /// </summary>
            public virtual object SyncRoot
            {
                get
                {
                    return this;
                }
            }

            public virtual IFormItemRendererBaseCollection Values
            {
                get
                {
                    return GetValueList();
                }
            }

            /// <summary>
            /// Appends at the end without looking for an existing key. When the arrays are full
            /// they grow first, for example from 16 to 32 slots on the seventeenth Add.
            /// </summary>
            public virtual int Add(stringFormItemRendererEntry entry)
            {
                if (_count == _keys.Length)
                    EnsureCapacity(_count + 1);
                _version++;
                _keys[_count] = entry.Key;
                _values[_count] = entry.Value;
                // Post-increment returns the old count, which is the slot the new entry was
                // written to.
                return _count++;
            }

            /// <summary>
            /// Adds only an early null-key check in front of Add(entry); the entry constructor
            /// would reject a null key as well.
            /// </summary>
            public int Add(string key, FormItemRendererBase value)
            {
                if (key == null)
                    throw new ArgumentNullException("key");
                return Add(new stringFormItemRendererEntry(key, value));
            }

            /// <summary>
            /// The object must be a boxed stringFormItemRendererEntry. Unboxing applies no
            /// user-defined conversion, so a boxed DictionaryEntry or any other type throws
            /// InvalidCastException here.
            /// </summary>
            int IList.Add(object entry)
            {
                return Add((stringFormItemRendererEntry)entry);
            }

            /// <summary>
            /// Copies the source's first Count slots straight from its backing arrays, one block
            /// per array, after growing this map at most once. With 4 entries in 16 slots and a
            /// source of 40, the required 44 exceeds the doubled 32, so EnsureCapacity allocates
            /// exactly 44.
            /// </summary>
            public virtual void AddRange(FormItemRendererMap collection)
            {
                if (collection == null)
                    throw new ArgumentNullException("collection");
                if (collection.Count == 0)
                    return;
                if (_count + collection.Count > _keys.Length)
                    EnsureCapacity(_count + collection.Count);
                _version++;
                Array.Copy(collection.InnerKeys, 0, _keys, _count, collection.Count);
                Array.Copy(collection.InnerValues, 0, _values, _count, collection.Count);
                _count += collection.Count;
            }

            /// <summary>
            /// Entries are copied one at a time in array order; _count advances together with i, so
            /// inside the loop it always names the next free slot.
            /// </summary>
            public virtual void AddRange(stringFormItemRendererEntry[] array)
            {
                if (array == null)
                    throw new ArgumentNullException("array");
                if (array.Length == 0)
                    return;
                if (_count + array.Length > _keys.Length)
                    EnsureCapacity(_count + array.Length);
                _version++;
                for (int i = 0; i < array.Length; i++, _count++)
                {
                    _keys[_count] = array[i].Key;
                    _values[_count] = array[i].Value;
                }
            }

            /// <summary>
            /// Nulls only the used slots, releasing their references while keeping the array
            /// length. An already empty map is left as it is, with its version unchanged, so open
            /// enumerators stay valid.
            /// </summary>
            public virtual void Clear()
            {
                if (_count == 0)
                    return;
                _version++;
                Array.Clear(_keys, 0, _count);
                Array.Clear(_values, 0, _count);
                _count = 0;
            }

            /// <summary>
            /// Shallow copy: new arrays sized exactly to Count hold the same key strings and drawer
            /// objects. The version number is copied, but each enumerator stays bound to the map it
            /// was created from.
            /// </summary>
            public virtual object Clone()
            {
                FormItemRendererMap collection = new FormItemRendererMap(_count);
                Array.Copy(_keys, 0, collection._keys, 0, _count);
                Array.Copy(_values, 0, collection._values, 0, _count);
                collection._count = _count;
                collection._version = _version;
                return collection;
            }

            /// <summary>
            /// True only when a single stored entry matches both key and drawer; see IndexOf.
            /// </summary>
            public bool Contains(stringFormItemRendererEntry entry)
            {
                return IndexOf(entry) >= 0;
            }

            bool IList.Contains(object entry)
            {
                return Contains((stringFormItemRendererEntry)entry);
            }

            /// <summary>
            /// A null key throws ArgumentNullException from IndexOfKey instead of returning false.
            /// </summary>
            public bool ContainsKey(string key)
            {
                return IndexOfKey(key) >= 0;
            }

            /// <summary>
            /// null is a valid argument and reports whether any used slot holds no drawer.
            /// </summary>
            public bool ContainsValue(FormItemRendererBase value)
            {
                return IndexOfValue(value) >= 0;
            }

            /// <summary>
            /// Writes new entry structs built from the arrays, so the target receives copies that
            /// are independent of the map.
            /// </summary>
            public virtual void CopyTo(stringFormItemRendererEntry[] array, int arrayIndex)
            {
                CheckTargetArray(array, arrayIndex);
                for (int i = 0; i < _count; i++)
                    array[arrayIndex + i] = new stringFormItemRendererEntry(_keys[i], _values[i]);
            }

            /// <summary>
            /// The target must be a stringFormItemRendererEntry[]; any other single-dimension array
            /// passes the shared checks and then throws InvalidCastException on the cast.
            /// </summary>
            void ICollection.CopyTo(Array array, int arrayIndex)
            {
                CheckTargetArray(array, arrayIndex);
                CopyTo((stringFormItemRendererEntry[])array, arrayIndex);
            }

            /// <summary>
            /// Order-sensitive comparison: the same two entries stored in opposite orders compare
            /// unequal. Keys compare by string value and drawers with the == operator of
            /// FormItemRendererBase. The parameter is typed as FormItemRendererMap, so calls made
            /// through object.Equals do not reach this method.
            /// </summary>
            public virtual bool Equals(FormItemRendererMap collection)
            {
                if (collection == null || _count != collection.Count)
                    return false;
                for (int i = 0; i < _count; i++)
                    if (_keys[i] != collection.InnerKeys[i] ||
                        _values[i] != collection.InnerValues[i])
                        return false;
                return true;
            }

            /// <summary>
            /// The index must lie in 0..Count-1; spare slots past Count throw even though the
            /// arrays are longer.
            /// </summary>
            public virtual FormItemRendererBase GetByIndex(int index)
            {
                ValidateIndex(index);
                return _values[index];
            }

            /// <summary>
            /// Returns the drawer of the first entry with this key, or null when there is none, so
            /// a stored null drawer and a missing key look the same. A null key throws instead of
            /// returning null.
            /// </summary>
            public virtual FormItemRendererBase GetByKey(string key)
            {
                int i = IndexOfKey(key);
                return i >= 0 ? _values[i] : null;
            }

            /// <summary>
            /// Yields entries in slot order and throws InvalidOperationException as soon as any
            /// method that bumps _version has run on the map.
            /// </summary>
            public virtual IstringFormItemRendererBaseEnumerator GetEnumerator()
            {
                return new Enumerator(this);
            }

            /// <summary>
            /// Enumerator implements IEnumerator, so the cast succeeds; through this path Current
            /// yields boxed DictionaryEntry values.
            /// </summary>
            IEnumerator IEnumerable.GetEnumerator()
            {
                return (IEnumerator)GetEnumerator();
            }

            public virtual string GetKey(int index)
            {
                ValidateIndex(index);
                return _keys[index];
            }

            /// <summary>
            /// Creates the KeyList on first use and reuses it afterwards. The view reads through
            /// this map on every access, so it reflects changes made after it was handed out.
            /// </summary>
            public virtual IstringList GetKeyList()
            {
                if (_keyList == null)
                    _keyList = new KeyList(this);
                return _keyList;
            }

            public virtual IFormItemRendererBaseList GetValueList()
            {
                if (_valueList == null)
                    _valueList = new ValueList(this);
                return _valueList;
            }

            /// <summary>
            /// Linear scan from slot 0 that needs both parts to match: the key by string value and
            /// the drawer with ==, so an entry holding a different drawer under the same key is not
            /// found.
            /// </summary>
            public virtual int IndexOf(stringFormItemRendererEntry entry)
            {
                for (int i = 0; i < _count; i++)
                    if (entry.Key == _keys[i] && entry.Value == _values[i])
                        return i;
                return -1;
            }

            int IList.IndexOf(object entry)
            {
                return IndexOf((stringFormItemRendererEntry)entry);
            }

            /// <summary>
            /// Array.IndexOf compares with the string's own Equals, which is ordinal, and searches
            /// only the used slots 0..Count-1, never the spare capacity.
            /// </summary>
            public virtual int IndexOfKey(string key)
            {
                if (key == null)
                    throw new ArgumentNullException("key");
                return Array.IndexOf(_keys, key, 0, _count);
            }

            /// <summary>
            /// A null argument is allowed and finds the first used slot that holds no drawer.
            /// </summary>
            public virtual int IndexOfValue(FormItemRendererBase value)
            {
                return Array.IndexOf(_values, value, 0, _count);
            }

            /// <summary>
            /// index may equal Count, which appends; any lower index first shifts the entries from
            /// index onward one slot right. With entries A, B, C and index 1, the result is A, new,
            /// B, C.
            /// </summary>
            public virtual void Insert(int index, stringFormItemRendererEntry entry)
            {
                if (index < 0)
                    throw new ArgumentOutOfRangeException("index",
                        index, "Argument cannot be negative.");
                if (index > _count)
                    throw new ArgumentOutOfRangeException("index",
                        index, "Argument cannot exceed Count.");
                if (_count == _keys.Length)
                    EnsureCapacity(_count + 1);
                _version++;
                if (index < _count)
                {
                    Array.Copy(_keys, index, _keys, index + 1, _count - index);
                    Array.Copy(_values, index, _values, index + 1, _count - index);
                }
                _keys[index] = entry.Key;
                _values[index] = entry.Value;
                _count++;
            }

            void IList.Insert(int index, object entry)
            {
                Insert(index, (stringFormItemRendererEntry)entry);
            }

            /// <summary>
            /// Removes only the first entry matching both key and drawer; an entry that is not
            /// found is ignored without error.
            /// </summary>
            public virtual void Remove(stringFormItemRendererEntry entry)
            {
                int index = IndexOf(entry);
                if (index >= 0)
                    RemoveAt(index);
            }

            void IList.Remove(object entry)
            {
                Remove((stringFormItemRendererEntry)entry);
            }

            public virtual void RemoveAt(int index)
            {
                ValidateIndex(index);
                _version++;
                // The pre-decrement makes _count the new size before the shift. Removing index 1
                // of 5 entries sets _count to 4, moves the 3 entries at 2..4 down to 1..3, and
                // then clears slot 4, which still holds a stale copy of the last entry.
                if (index < --_count)
                {
                    Array.Copy(_keys, index + 1, _keys, index, _count - index);
                    Array.Copy(_values, index + 1, _values, index, _count - index);
                }
                _keys[_count] = null;
                _values[_count] = null;
            }

            /// <summary>
            /// Replaces only the drawer; the key at that slot is left unchanged.
            /// </summary>
            public virtual void SetByIndex(int index, FormItemRendererBase value)
            {
                ValidateIndex(index);
                _version++;
                _values[index] = value;
            }

            /// <summary>
            /// Replaces the drawer of the first entry with this key and returns its index, or
            /// appends a new entry through Add when the key is absent; a null key throws
            /// ArgumentNullException from IndexOfKey.
            /// </summary>
            public virtual int SetByKey(string key, FormItemRendererBase value)
            {
                int i = IndexOfKey(key);
                if (i >= 0)
                {
                    _values[i] = value;
                    return i;
                }
                else
                    return Add(key, value);
            }

            /// <summary>
            /// Wraps the map in a SyncList that locks the original's SyncRoot around each
            /// overridden member. The original can still be used directly, and only code that goes
            /// through the wrapper or locks SyncRoot itself is serialized with it.
            /// </summary>
            public static FormItemRendererMap Synchronized(FormItemRendererMap collection)
            {
                if (collection == null)
                    throw new ArgumentNullException("collection");
                return new SyncList(collection);
            }

            /// <summary>
            /// Allocates exactly Count entries and fills them in slot order through CopyTo.
            /// </summary>
            public virtual stringFormItemRendererEntry[] ToArray()
            {
                stringFormItemRendererEntry[] array = new stringFormItemRendererEntry[_count];
                CopyTo(array, 0);
                return array;
            }

            /// <summary>
            /// Shrinks the arrays to Count through the Capacity setter, which copies the live
            /// entries into the new arrays.
            /// </summary>
            public virtual void TrimToSize()
            {
                Capacity = _count;
            }

            /// <summary>
            /// Guards Current, Key and Value of the enumerators: an index of -1 before the first
            /// MoveNext, or equal to Count after the last one, throws InvalidOperationException.
            /// </summary>
            private void CheckEnumIndex(int index)
            {
                if (index < 0 || index >= _count)
                    throw new InvalidOperationException(
                        "Enumerator is not on a collection element.");
            }

            /// <summary>
            /// A mismatch between an enumerator's snapshot and the current _version means a change
            /// was made after that enumerator was created.
            /// </summary>
            private void CheckEnumVersion(int version)
            {
                if (version != _version)
                    throw new InvalidOperationException(
                        "Enumerator invalidated by modification to collection.");
            }

            /// <summary>
            /// Shared by this map's CopyTo and by both views. The last check needs room for all
            /// Count entries from arrayIndex on: 3 entries fit into a length-5 array from index 2
            /// but throw from index 3.
            /// </summary>
            private void CheckTargetArray(Array array, int arrayIndex)
            {
                if (array == null)
                    throw new ArgumentNullException("array");
                if (array.Rank > 1)
                    throw new ArgumentException(
                        "Argument cannot be multidimensional.", "array");
                if (arrayIndex < 0)
                    throw new ArgumentOutOfRangeException("arrayIndex",
                        arrayIndex, "Argument cannot be negative.");
                if (arrayIndex >= array.Length)
                    throw new ArgumentException(
                        "Argument must be less than array length.", "arrayIndex");
                if (_count > array.Length - arrayIndex)
                    throw new ArgumentException(
                        "Argument section must be large enough for collection.", "array");
            }

            /// <summary>
            /// Doubles the current length, or starts at _defaultCapacity when the arrays are empty,
            /// and uses minimum instead whenever doubling would still fall short.
            /// </summary>
            private void EnsureCapacity(int minimum)
            {
                int newCapacity = _keys.Length == 0 ? _defaultCapacity : _keys.Length * 2;
                if (newCapacity < minimum)
                    newCapacity = minimum;
                Capacity = newCapacity;
            }

            /// <summary>
            /// Checks against Count rather than the array length, so spare slots can never be read
            /// or written by index.
            /// </summary>
            private void ValidateIndex(int index)
            {
                if (index < 0)
                    throw new ArgumentOutOfRangeException("index",
                        index, "Argument cannot be negative.");
                if (index >= _count)
                    throw new ArgumentOutOfRangeException("index",
                        index, "Argument must be less than Count.");
            }

            /// <summary>
            /// Typed dictionary-style enumerator. It holds the map itself rather than a copy and
            /// records _version at creation, so any later change makes its next access throw.
            /// </summary>
            [Serializable]
            private sealed class Enumerator :
                IstringFormItemRendererBaseEnumerator, IDictionaryEnumerator, IEnumerator
            {
                private readonly FormItemRendererMap _collection;
                private readonly int _version;
                private int _index;

                internal Enumerator(FormItemRendererMap collection)
                {
                    _collection = collection;
                    _version = collection._version;
                    _index = -1;
                }

                /// <summary>
                /// Same value and same checks as Entry.
                /// </summary>
                public stringFormItemRendererEntry Current
                {
                    get
                    {
                        return Entry;
                    }
                }

                /// <summary>
                /// Non-generic callers such as foreach over IEnumerable receive boxed
                /// DictionaryEntry values from here.
                /// </summary>
                object IEnumerator.Current
                {
                    get
                    {
                        return (DictionaryEntry)Entry;
                    }
                }

                /// <summary>
                /// The position check runs before the version check, so reading past the end
                /// reports a position error even when the map has also changed.
                /// </summary>
                public stringFormItemRendererEntry Entry
                {
                    get
                    {
                        _collection.CheckEnumIndex(_index);
                        _collection.CheckEnumVersion(_version);
                        return new stringFormItemRendererEntry(
                            _collection._keys[_index], _collection._values[_index]);
                    }
                }

                DictionaryEntry IDictionaryEnumerator.Entry
                {
                    get
                    {
                        return (DictionaryEntry)Entry;
                    }
                }

                /// <summary>
                /// Reads the key slot directly after the same two checks, without building an
                /// entry.
                /// </summary>
                public string Key
                {
                    get
                    {
                        _collection.CheckEnumIndex(_index);
                        _collection.CheckEnumVersion(_version);
                        return _collection._keys[_index];
                    }
                }

                object IDictionaryEnumerator.Key
                {
                    get
                    {
                        return Key;
                    }
                }

                public FormItemRendererBase Value
                {
                    get
                    {
                        _collection.CheckEnumIndex(_index);
                        _collection.CheckEnumVersion(_version);
                        return _collection._values[_index];
                    }
                }

                object IDictionaryEnumerator.Value
                {
                    get
                    {
                        return Value;
                    }
                }

                /// <summary>
                /// The version check comes first, so a changed map throws here too. Otherwise the
                /// index advances and the result is false once it reaches Count; further calls keep
                /// advancing it and keep returning false.
                /// </summary>
                public bool MoveNext()
                {
                    _collection.CheckEnumVersion(_version);
                    return ++_index < _collection.Count;
                }

                /// <summary>
                /// A changed map throws here instead of restarting, so a reset enumerator stays
                /// bound to the version it was created with.
                /// </summary>
                public void Reset()
                {
                    _collection.CheckEnumVersion(_version);
                    _index = -1;
                }
            }

            /// <summary>
            /// Read-only list view of the map's keys. It stores the map rather than a copy, so
            /// Count, indexing and searches always see its current state, and every method that
            /// would change the list throws NotSupportedException.
            /// </summary>
            [Serializable]
            private sealed class KeyList : IstringList, IstringCollection, IList, ICollection, IEnumerable
            {
                private FormItemRendererMap _collection;

                internal KeyList(FormItemRendererMap collection)
                {
                    _collection = collection;
                }

                public int Count
                {
                    get
                    {
                        return _collection.Count;
                    }
                }

                public bool IsReadOnly
                {
                    get
                    {
                        return true;
                    }
                }

                /// <summary>
                /// Reports a fixed size even though the underlying map can grow, because this view
                /// itself cannot add or remove entries.
                /// </summary>
                public bool IsFixedSize
                {
                    get
                    {
                        return true;
                    }
                }

                public bool IsSynchronized
                {
                    get
                    {
                        return _collection.IsSynchronized;
                    }
                }

                /// <summary>
                /// Reads go through GetKey, so the index is checked against the map's Count.
                /// </summary>
                public string this[int index]
                {
                    get
                    {
                        return _collection.GetKey(index);
                    }
                    set
                    {
                        throw new NotSupportedException(
                            "Read-only collections cannot be modified.");
                    }
                }

                object IList.this[int index]
                {
                    get
                    {
                        return this[index];
                    }
                    set
                    {
                        throw new NotSupportedException(
                            "Read-only collections cannot be modified.");
                    }
                }

                public object SyncRoot
                {
                    get
                    {
                        return _collection.SyncRoot;
                    }
                }

                public int Add(string key)
                {
                    throw new NotSupportedException(
                        "Read-only collections cannot be modified.");
                }

                int IList.Add(object key)
                {
                    throw new NotSupportedException(
                        "Read-only collections cannot be modified.");
                }

                public void Clear()
                {
                    throw new NotSupportedException(
                        "Read-only collections cannot be modified.");
                }

                /// <summary>
                /// Delegates to ContainsKey, so a null key throws ArgumentNullException rather than
                /// returning false.
                /// </summary>
                public bool Contains(string key)
                {
                    return _collection.ContainsKey(key);
                }

                bool IList.Contains(object key)
                {
                    return Contains((string)key);
                }

                /// <summary>
                /// Copies the used key slots straight from the map's array after the shared target
                /// checks.
                /// </summary>
                public void CopyTo(string[] array, int arrayIndex)
                {
                    _collection.CheckTargetArray(array, arrayIndex);
                    Array.Copy(_collection._keys, 0, array, arrayIndex, _collection.Count);
                }

                /// <summary>
                /// The target must be a string[]; other element types fail on the cast after the
                /// checks.
                /// </summary>
                void ICollection.CopyTo(Array array, int arrayIndex)
                {
                    _collection.CheckTargetArray(array, arrayIndex);
                    CopyTo((string[])array, arrayIndex);
                }

                /// <summary>
                /// Each call returns a new KeyEnumerator bound to the map's current version.
                /// </summary>
                public IstringEnumerator GetEnumerator()
                {
                    return new KeyEnumerator(_collection);
                }

                IEnumerator IEnumerable.GetEnumerator()
                {
                    return (IEnumerator)GetEnumerator();
                }

                public int IndexOf(string key)
                {
                    return _collection.IndexOfKey(key);
                }

                int IList.IndexOf(object key)
                {
                    return IndexOf((string)key);
                }

                public void Insert(int index, string key)
                {
                    throw new NotSupportedException(
                        "Read-only collections cannot be modified.");
                }

                void IList.Insert(int index, object key)
                {
                    throw new NotSupportedException(
                        "Read-only collections cannot be modified.");
                }

                public void Remove(string key)
                {
                    throw new NotSupportedException(
                        "Read-only collections cannot be modified.");
                }

                void IList.Remove(object key)
                {
                    throw new NotSupportedException(
                        "Read-only collections cannot be modified.");
                }

                public void RemoveAt(int index)
                {
                    throw new NotSupportedException(
                        "Read-only collections cannot be modified.");
                }
            }

            /// <summary>
            /// Works like Enumerator but yields key strings only, with the same snapshot and
            /// position checks.
            /// </summary>
            [Serializable]
            private sealed class KeyEnumerator : IstringEnumerator, IEnumerator
            {
                private readonly FormItemRendererMap _collection;
                private readonly int _version;
                private int _index;

                internal KeyEnumerator(FormItemRendererMap collection)
                {
                    _collection = collection;
                    _version = collection._version;
                    _index = -1;
                }

                /// <summary>
                /// Throws before the first MoveNext, past the end, and after any change that bumped
                /// the map's version.
                /// </summary>
                public string Current
                {
                    get
                    {
                        _collection.CheckEnumIndex(_index);
                        _collection.CheckEnumVersion(_version);
                        return _collection._keys[_index];
                    }
                }

                object IEnumerator.Current
                {
                    get
                    {
                        return Current;
                    }
                }

                /// <summary>
                /// Fails on a changed map before it advances, then reports whether the new index is
                /// still below Count.
                /// </summary>
                public bool MoveNext()
                {
                    _collection.CheckEnumVersion(_version);
                    return ++_index < _collection.Count;
                }

                public void Reset()
                {
                    _collection.CheckEnumVersion(_version);
                    _index = -1;
                }
            }

            /// <summary>
            /// Read-only view of the drawers, built like KeyList: it reads through the map on every
            /// access and throws NotSupportedException from each mutator.
            /// </summary>
            [Serializable]
            private sealed class ValueList : IFormItemRendererBaseList, IFormItemRendererBaseCollection, IList, ICollection, IEnumerable
            {
                private FormItemRendererMap _collection;

                internal ValueList(FormItemRendererMap collection)
                {
                    _collection = collection;
                }

                public int Count
                {
                    get
                    {
                        return _collection.Count;
                    }
                }

                public bool IsReadOnly
                {
                    get
                    {
                        return true;
                    }
                }

                public bool IsFixedSize
                {
                    get
                    {
                        return true;
                    }
                }

                public bool IsSynchronized
                {
                    get
                    {
                        return _collection.IsSynchronized;
                    }
                }

                /// <summary>
                /// Reads go through GetByIndex, so the index is checked against the map's Count.
                /// </summary>
                public FormItemRendererBase this[int index]
                {
                    get
                    {
                        return _collection.GetByIndex(index);
                    }
                    set
                    {
                        throw new NotSupportedException(
                            "Read-only collections cannot be modified.");
                    }
                }

                object IList.this[int index]
                {
                    get
                    {
                        return this[index];
                    }
                    set
                    {
                        throw new NotSupportedException(
                            "Read-only collections cannot be modified.");
                    }
                }

                public object SyncRoot
                {
                    get
                    {
                        return _collection.SyncRoot;
                    }
                }

                public int Add(FormItemRendererBase value)
                {
                    throw new NotSupportedException(
                        "Read-only collections cannot be modified.");
                }

                int IList.Add(object value)
                {
                    throw new NotSupportedException(
                        "Read-only collections cannot be modified.");
                }

                public void Clear()
                {
                    throw new NotSupportedException(
                        "Read-only collections cannot be modified.");
                }

                /// <summary>
                /// Unlike KeyList.Contains, null is accepted and matches a stored null drawer.
                /// </summary>
                public bool Contains(FormItemRendererBase value)
                {
                    return _collection.ContainsValue(value);
                }

                bool IList.Contains(object value)
                {
                    return Contains((FormItemRendererBase)value);
                }

                /// <summary>
                /// Copies the used value slots straight from the map's array after the shared
                /// target checks.
                /// </summary>
                public void CopyTo(FormItemRendererBase[] array, int arrayIndex)
                {
                    _collection.CheckTargetArray(array, arrayIndex);
                    Array.Copy(_collection._values, 0, array, arrayIndex, _collection.Count);
                }

                /// <summary>
                /// The target must be a FormItemRendererBase[]; other element types fail on the
                /// cast after the checks.
                /// </summary>
                void ICollection.CopyTo(Array array, int arrayIndex)
                {
                    _collection.CheckTargetArray(array, arrayIndex);
                    CopyTo((FormItemRendererBase[])array, arrayIndex);
                }

                public IFormItemRendererBaseEnumerator GetEnumerator()
                {
                    return new ValueEnumerator(_collection);
                }

                IEnumerator IEnumerable.GetEnumerator()
                {
                    return (IEnumerator)GetEnumerator();
                }

                public int IndexOf(FormItemRendererBase value)
                {
                    return _collection.IndexOfValue(value);
                }

                int IList.IndexOf(object value)
                {
                    return IndexOf((FormItemRendererBase)value);
                }

                public void Insert(int index, FormItemRendererBase value)
                {
                    throw new NotSupportedException(
                        "Read-only collections cannot be modified.");
                }

                void IList.Insert(int index, object value)
                {
                    throw new NotSupportedException(
                        "Read-only collections cannot be modified.");
                }

                public void Remove(FormItemRendererBase value)
                {
                    throw new NotSupportedException(
                        "Read-only collections cannot be modified.");
                }

                void IList.Remove(object value)
                {
                    throw new NotSupportedException(
                        "Read-only collections cannot be modified.");
                }

                public void RemoveAt(int index)
                {
                    throw new NotSupportedException(
                        "Read-only collections cannot be modified.");
                }
            }

            /// <summary>
            /// Works like KeyEnumerator but yields drawers, with the same snapshot and position
            /// checks.
            /// </summary>
            [Serializable]
            private sealed class ValueEnumerator : IFormItemRendererBaseEnumerator, IEnumerator
            {
                private readonly FormItemRendererMap _collection;
                private readonly int _version;
                private int _index;

                internal ValueEnumerator(FormItemRendererMap collection)
                {
                    _collection = collection;
                    _version = collection._version;
                    _index = -1;
                }

                public FormItemRendererBase Current
                {
                    get
                    {
                        _collection.CheckEnumIndex(_index);
                        _collection.CheckEnumVersion(_version);
                        return _collection._values[_index];
                    }
                }

                object IEnumerator.Current
                {
                    get
                    {
                        return Current;
                    }
                }

                public bool MoveNext()
                {
                    _collection.CheckEnumVersion(_version);
                    return ++_index < _collection.Count;
                }

                public void Reset()
                {
                    _collection.CheckEnumVersion(_version);
                    _index = -1;
                }
            }

            /// <summary>
            /// Locking wrapper returned by Synchronized. Being a subclass, it can be passed
            /// wherever a FormItemRendererMap is expected, yet it owns no arrays: each override
            /// locks the shared root and forwards to the wrapped map. Members that are not
            /// overridden, such as ContainsKey or Add(key, value), reach the wrapped map through
            /// the overridden members they call.
            /// </summary>
            [Serializable]
            private sealed class SyncList : FormItemRendererMap
            {
                private FormItemRendererMap _collection;
                private object _root;

                /// <summary>
                /// The Tag constructor skips allocating arrays. The lock object is the wrapped
                /// map's SyncRoot, which is that map itself or, for a wrapper of a wrapper, the
                /// innermost map.
                /// </summary>
                internal SyncList(FormItemRendererMap collection) : base(Tag.Default)
                {
                    _collection = collection;
                    _root = collection.SyncRoot;
                }

                /// <summary>
                /// Returns the wrapped map's own arrays; the lock covers only fetching the
                /// reference, not any later read from it, as done by AddRange.
                /// </summary>
                protected override string[] InnerKeys
                {
                    get
                    {
                        lock (_root)
                        {
                            return _collection.InnerKeys;
                        }
                    }
                }

                protected override FormItemRendererBase[] InnerValues
                {
                    get
                    {
                        lock (_root)
                        {
                            return _collection.InnerValues;
                        }
                    }
                }

                public override int Capacity
                {
                    get
                    {
                        lock (_root)
                        {
                            return _collection.Capacity;
                        }
                    }
                }

                public override int Count
                {
                    get
                    {
                        lock (_root)
                        {
                            return _collection.Count;
                        }
                    }
                }

                /// <summary>
                /// Forwarded without the lock, since the value comes from the wrapped map's fixed
                /// answer.
                /// </summary>
                public override bool IsFixedSize
                {
                    get
                    {
                        return _collection.IsFixedSize;
                    }
                }

                public override bool IsReadOnly
                {
                    get
                    {
                        return _collection.IsReadOnly;
                    }
                }

                /// <summary>
                /// The wrapper reports true while the wrapped map still reports false for itself.
                /// </summary>
                public override bool IsSynchronized
                {
                    get
                    {
                        return true;
                    }
                }

                /// <summary>
                /// Both reading and writing an entry by index run under the shared lock, including
                /// the wrapped map's index check.
                /// </summary>
                public override stringFormItemRendererEntry this[int index]
                {
                    get
                    {
                        lock (_root)
                        {
                            return _collection[index];
                        }
                    }
                    set
                    {
                        lock (_root)
                        {
                            _collection[index] = value;
                        }
                    }
                }

                /// <summary>
                /// The view returned is the wrapped map's own KeyList, which takes no lock when it
                /// is used later; Values below behaves the same.
                /// </summary>
                public override IstringCollection Keys
                {
                    get
                    {
                        lock (_root)
                        {
                            return _collection.Keys;
                        }
                    }
                }

                /// <summary>
                /// Returns the shared lock object, so locking the wrapper's SyncRoot blocks the
                /// same monitor that its members use.
                /// </summary>
                public override object SyncRoot
                {
                    get
                    {
                        return _root;
                    }
                }

                public override IFormItemRendererBaseCollection Values
                {
                    get
                    {
                        lock (_root)
                        {
                            return _collection.Values;
                        }
                    }
                }

                /// <summary>
                /// Writes run under the lock and bump the wrapped map's version, so enumerators
                /// from either the wrapper or the wrapped map fail after a write through either
                /// one.
                /// </summary>
                public override int Add(stringFormItemRendererEntry entry)
                {
                    lock (_root)
                    {
                        return _collection.Add(entry);
                    }
                }

                public override void AddRange(FormItemRendererMap collection)
                {
                    lock (_root)
                    {
                        _collection.AddRange(collection);
                    }
                }

                public override void AddRange(stringFormItemRendererEntry[] array)
                {
                    lock (_root)
                    {
                        _collection.AddRange(array);
                    }
                }

                public override void Clear()
                {
                    lock (_root)
                    {
                        _collection.Clear();
                    }
                }

                /// <summary>
                /// The clone wraps a shallow copy of the wrapped map, and since that copy is its
                /// own SyncRoot, the clone locks a different object than this wrapper.
                /// </summary>
                public override object Clone()
                {
                    lock (_root)
                    {
                        return new SyncList((FormItemRendererMap)_collection.Clone());
                    }
                }

                public override void CopyTo(stringFormItemRendererEntry[] array, int index)
                {
                    lock (_root)
                    {
                        _collection.CopyTo(array, index);
                    }
                }

                /// <summary>
                /// Only the wrapped map is read under the lock; the argument is read without taking
                /// its own lock.
                /// </summary>
                public override bool Equals(FormItemRendererMap collection)
                {
                    lock (_root)
                    {
                        return _collection.Equals(collection);
                    }
                }

                public override FormItemRendererBase GetByIndex(int index)
                {
                    lock (_root)
                    {
                        return _collection.GetByIndex(index);
                    }
                }

                public override FormItemRendererBase GetByKey(string key)
                {
                    lock (_root)
                    {
                        return _collection.GetByKey(key);
                    }
                }

                /// <summary>
                /// Only creating the enumerator is locked. A caller iterating while other threads
                /// write must hold SyncRoot for the whole loop.
                /// </summary>
                public override IstringFormItemRendererBaseEnumerator GetEnumerator()
                {
                    lock (_root)
                    {
                        return _collection.GetEnumerator();
                    }
                }

                public override string GetKey(int index)
                {
                    lock (_root)
                    {
                        return _collection.GetKey(index);
                    }
                }

                public override IstringList GetKeyList()
                {
                    lock (_root)
                    {
                        return _collection.GetKeyList();
                    }
                }

                public override IFormItemRendererBaseList GetValueList()
                {
                    lock (_root)
                    {
                        return _collection.GetValueList();
                    }
                }

                public override int IndexOf(stringFormItemRendererEntry entry)
                {
                    lock (_root)
                    {
                        return _collection.IndexOf(entry);
                    }
                }

                public override int IndexOfKey(string key)
                {
                    lock (_root)
                    {
                        return _collection.IndexOfKey(key);
                    }
                }

                public override int IndexOfValue(FormItemRendererBase value)
                {
                    lock (_root)
                    {
                        return _collection.IndexOfValue(value);
                    }
                }

                public override void Insert(int index, stringFormItemRendererEntry entry)
                {
                    lock (_root)
                    {
                        _collection.Insert(index, entry);
                    }
                }

                public override void Remove(stringFormItemRendererEntry entry)
                {
                    lock (_root)
                    {
                        _collection.Remove(entry);
                    }
                }

                public override void RemoveAt(int index)
                {
                    lock (_root)
                    {
                        _collection.RemoveAt(index);
                    }
                }

                public override void SetByIndex(int index, FormItemRendererBase value)
                {
                    lock (_root)
                    {
                        _collection.SetByIndex(index, value);
                    }
                }

                /// <summary>
                /// Lookup and the replace-or-append decision run under one lock, so two threads
                /// setting the same missing key through the wrapper cannot both append it.
                /// </summary>
                public override int SetByKey(string key, FormItemRendererBase value)
                {
                    lock (_root)
                    {
                        return _collection.SetByKey(key, value);
                    }
                }

                public override stringFormItemRendererEntry[] ToArray()
                {
                    lock (_root)
                    {
                        return _collection.ToArray();
                    }
                }

                public override void TrimToSize()
                {
                    lock (_root)
                    {
                        _collection.TrimToSize();
                    }
                }
            }
        }

        /// <summary>
        /// Typed counterpart of ICollection for the string keys; KeyList implements it and the
        /// map's Keys property returns it.
        /// </summary>
        private interface IstringCollection
        {
            int Count { get; }
            bool IsSynchronized { get; }
            object SyncRoot { get; }
            void CopyTo(string[] array, int arrayIndex);
            IstringEnumerator GetEnumerator();
        }

        /// <summary>
        /// String-typed enumerator contract, implemented by KeyEnumerator.
        /// </summary>
        private interface IstringEnumerator
        {
            string Current { get; }
            bool MoveNext();
            void Reset();
        }

        /// <summary>
        /// Typed counterpart of ICollection for key/value entries, implemented by the map itself.
        /// </summary>
        private interface IstringFormItemRendererBaseCollection
        {
            int Count { get; }
            bool IsSynchronized { get; }
            object SyncRoot { get; }
            void CopyTo(stringFormItemRendererEntry[] array, int arrayIndex);
            IstringFormItemRendererBaseEnumerator GetEnumerator();
        }

        /// <summary>
        /// Typed collection of drawers, the type returned by the map's Values property.
        /// </summary>
        private interface IFormItemRendererBaseCollection
        {
            int Count { get; }
            bool IsSynchronized { get; }
            object SyncRoot { get; }
            void CopyTo(FormItemRendererBase[] array, int arrayIndex);
            IFormItemRendererBaseEnumerator GetEnumerator();
        }

        /// <summary>
        /// Typed list contract for keys; KeyList meets its mutating members by throwing
        /// NotSupportedException.
        /// </summary>
        private interface IstringList : IstringCollection
        {
            bool IsFixedSize { get; }
            bool IsReadOnly { get; }
            string this[int index] { get; set; }
            int Add(string value);
            void Clear();
            bool Contains(string value);
            int IndexOf(string value);
            void Insert(int index, string value);
            void Remove(string value);
            void RemoveAt(int index);
        }

        /// <summary>
        /// Typed counterpart of IList for entries, implemented by the map, whose public list
        /// members follow it.
        /// </summary>
        private interface IstringFormItemRendererBaseList :
            IstringFormItemRendererBaseCollection
        {
            bool IsFixedSize { get; }
            bool IsReadOnly { get; }
            stringFormItemRendererEntry this[int index] { get; set; }
            int Add(stringFormItemRendererEntry entry);
            void Clear();
            bool Contains(stringFormItemRendererEntry entry);
            int IndexOf(stringFormItemRendererEntry entry);
            void Insert(int index, stringFormItemRendererEntry entry);
            void Remove(stringFormItemRendererEntry entry);
            void RemoveAt(int index);
        }

        /// <summary>
        /// Dictionary-shaped contract keyed by string with drawer values, adding an indexer by key
        /// plus Keys and Values.
        /// </summary>
        private interface IstringFormItemRendererBaseDictionary :
            IstringFormItemRendererBaseCollection
        {
            bool IsFixedSize { get; }
            bool IsReadOnly { get; }
            FormItemRendererBase this[string key] { get; set; }
            IstringCollection Keys { get; }
            IFormItemRendererBaseCollection Values { get; }
            void Add(string key, FormItemRendererBase value);
            void Clear();
            bool Contains(string key);
            void Remove(string key);
        }

        /// <summary>
        /// Typed enumerator contract combining the shapes of IEnumerator and IDictionaryEnumerator;
        /// Enumerator implements it.
        /// </summary>
        private interface IstringFormItemRendererBaseEnumerator
        {
            stringFormItemRendererEntry Current { get; }
            stringFormItemRendererEntry Entry { get; }
            string Key { get; }
            FormItemRendererBase Value { get; }
            bool MoveNext();
            void Reset();
        }

        /// <summary>
        /// Typed drawer enumerator contract, implemented by ValueEnumerator.
        /// </summary>
        private interface IFormItemRendererBaseEnumerator
        {
            FormItemRendererBase Current { get; }
            bool MoveNext();
            void Reset();
        }

        /// <summary>
        /// Typed list contract for drawers; ValueList implements it read-only.
        /// </summary>
        private interface IFormItemRendererBaseList : IFormItemRendererBaseCollection
        {
            bool IsFixedSize { get; }
            bool IsReadOnly { get; }
            FormItemRendererBase this[int index] { get; set; }
            int Add(FormItemRendererBase value);
            void Clear();
            bool Contains(FormItemRendererBase value);
            int IndexOf(FormItemRendererBase value);
            void Insert(int index, FormItemRendererBase value);
            void Remove(FormItemRendererBase value);
            void RemoveAt(int index);
        }
    }
}
