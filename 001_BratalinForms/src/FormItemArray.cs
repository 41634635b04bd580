/*
 * Keeps a growable, typed list of FormItemBase items in an array whose first m_count slots hold
 * the items and whose other slots stay null. Add, Insert and the AddRange overloads grow the array
 * through EnsureCapacity and the Capacity setter, and every call that changes contents or order
 * increments m_version. Enumerator copies that version when created and throws once the two
 * differ. The static ReadOnly, Synchronized and Unique methods wrap an existing list in a nested
 * subclass that forwards calls to it, adding a NotSupportedException, a lock on the shared
 * SyncRoot, or a duplicate check.
 */
using System;
using System.Collections;
namespace Bratalin.Forms
{
    #region Helper Classes

    #region FormItemArray

    /// <summary>
    /// Implements the list and collection interfaces through one set of virtual members. The
    /// untyped IList members cast and forward to them, so the wrapper subclasses only need to
    /// override the typed versions.
    /// </summary>
    [Serializable]
    public class FormItemArray : IFormItemBaseList, IFormItemBaseCollection, IList, ICollection, IEnumerable, ICloneable
    {
        #region Private Contructors

        /// <summary>
        /// Used only by the wrapper subclasses through the Tag argument. It allocates no array, so
        /// a wrapper's own m_array stays null and m_count stays zero, and its data is reached only
        /// through the members it overrides to forward to the wrapped list.
        /// </summary>
        private FormItemArray( Tag tag ) {}

        #endregion

        #region Public Contructors

        /// <summary>
        /// Starts with _defaultCapacity (16) empty slots, so the first 16 Adds need no
        /// reallocation.
        /// </summary>
        public FormItemArray()
        {
            m_array = new FormItemBase[_defaultCapacity];
        }

        /// <summary>
        /// A capacity of zero is accepted and gives an empty backing array; the first Add then
        /// grows it to _defaultCapacity through EnsureCapacity.
        /// </summary>
        public FormItemArray( int capacity )
        {
            if( capacity < 0 )
                throw new ArgumentOutOfRangeException(
                    "capacity", capacity, "Argument cannot be negative."
                );
            m_array = new FormItemBase[capacity];
        }

        /// <summary>
        /// Sizes the array to exactly the source's Count before copying, so AddRange never needs to
        /// grow it. An empty source gives a zero-length array.
        /// </summary>
        public FormItemArray( FormItemArray collection )
        {
            if( collection == null )
                throw new ArgumentNullException( "collection" );
            m_array = new FormItemBase[collection.Count];
            AddRange( collection );
        }

        /// <summary>
        /// The array's items are copied into a new backing array of the same length, so later
        /// changes to the argument array do not show in this list.
        /// </summary>
        public FormItemArray( FormItemBase[] array )
        {
            if( array == null )
                throw new ArgumentNullException( "array" );
            m_array = new FormItemBase[array.Length];
            AddRange( array );
        }

        #endregion

        #region Protected Properties

        /// <summary>
        /// Lets AddRange(FormItemArray) copy straight from another list's storage. The wrappers
        /// override it to return the wrapped list's array, so adding a wrapper's contents copies
        /// the real items rather than the wrapper's unused null array.
        /// </summary>
        protected virtual FormItemBase[] InnerArray
        {
            get { return m_array; }
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Length of the backing array, which is at least Count. Setting it reallocates and copies
        /// the first Count items.
        /// </summary>
        public virtual int Capacity
        {
            get { return m_array.Length; }
            set
            {
                // Setting the current length is a no-op and keeps the same array instance.
                if( value == m_array.Length )
                    return;
                if( value < m_count )
                    throw new ArgumentOutOfRangeException(
                        "Capacity", value, "Value cannot be less than Count."
                    );
                // Only reachable when Count is zero, because smaller values than Count were
                // rejected above. Zero allocates _defaultCapacity slots rather than an empty
                // array, so TrimToSize on an empty list leaves 16 slots.
                if( value == 0 )
                {
                    m_array = new FormItemBase[_defaultCapacity];
                    return;
                }
                FormItemBase[] destinationArray = new FormItemBase[value];
                // Only the used range is copied; slots past m_count are null anyway.
                Array.Copy( m_array, destinationArray, m_count );
                m_array = destinationArray;
            }
        }

        public virtual int Count
        {
            get { return m_count; }
        }

        public virtual bool IsFixedSize
        {
            get { return false; }
        }

        public virtual bool IsReadOnly
        {
            get { return false; }
        }

        public virtual bool IsSynchronized
        {
            get { return false; }
        }

        public virtual bool IsUnique
        {
            get { return false; }
        }

        /// <summary>
        /// Reading and writing are both limited to 0 through Count - 1, so this indexer can replace
        /// items but never append. Writes increment m_version, which invalidates any open
        /// enumerator even when the new value equals the old one.
        /// </summary>
        public virtual FormItemBase this[ int index ]
        {
            get
            {
                this.ValidateIndex( index );
                return m_array[index];
            }
            set
            {
                this.ValidateIndex( index );
                ++m_version;
                m_array[index] = value;
            }
        }

        /// <summary>
        /// The cast throws InvalidCastException for a value that is not a FormItemBase; null passes
        /// the cast and is stored.
        /// </summary>
        object IList.this[ int index ]
        {
            get { return this[index]; }
            set { this[index] = (FormItemBase)value; }
        }

        /// <summary>
        /// The list itself is the lock object. SyncList locks on this value, so code that locks on
        /// the SyncRoot of a plain list excludes the synchronized wrapper's calls too.
        /// </summary>
        public virtual object SyncRoot
        {
            get { return this; }
        }

        #endregion

        #region Fields

        /// <summary>
        /// Starting size for new lists and the size EnsureCapacity uses when the array is empty.
        /// </summary>
        private const int _defaultCapacity = 16;
        /// <summary>
        /// Backing storage; its first m_count slots hold the items.
        /// </summary>
        private FormItemBase[] m_array;
        /// <summary>
        /// Number of items in use, always between zero and m_array.Length.
        /// </summary>
        private int m_count = 0;
        /// <summary>
        /// Change counter compared by Enumerator. It is not serialized, so a deserialized list
        /// starts again at zero.
        /// </summary>
        [NonSerialized] private int m_version = 0;

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns the index the item was stored at, which is the Count before the call. Growth
        /// happens only when every slot is full.
        /// </summary>
        public virtual int Add( FormItemBase value )
        {
            if( m_count == m_array.Length )
                EnsureCapacity( m_count + 1 );
            ++m_version;
            m_array[m_count] = value;
            // Post-increment returns the old count as the new item's index; with three items the
            // new one goes to slot 3 and Count becomes 4.
            return m_count++;
        }

        int IList.Add( object value )
        {
            return this.Add( (FormItemBase)value );
        }

        /// <summary>
        /// Grows once to fit the whole range, then copies in one step. An empty source returns
        /// early and does not change m_version.
        /// </summary>
        public virtual void AddRange( FormItemArray collection )
        {
            if( collection == null )
                throw new ArgumentNullException( "collection" );
            if( collection.Count == 0 )
                return;
            if( m_count + collection.Count > m_array.Length )
                EnsureCapacity( m_count + collection.Count );
            ++m_version;
            // Reads the source through InnerArray so wrapper lists supply their wrapped storage;
            // only the source's first Count slots are copied.
            Array.Copy(
                collection.InnerArray, 0, m_array, m_count, collection.Count
            );
            m_count += collection.Count;
        }

        /// <summary>
        /// Same steps as the FormItemArray overload, with the argument's Length as the count. Null
        /// elements in the array are copied as they are.
        /// </summary>
        public virtual void AddRange( FormItemBase[] array )
        {
            if( array == null )
                throw new ArgumentNullException( "array" );
            if( array.Length == 0 )
                return;
            if( m_count + array.Length > m_array.Length )
                EnsureCapacity( m_count + array.Length );
            ++m_version;
            Array.Copy( array, 0, m_array, m_count, array.Length );
            m_count += array.Length;
        }

        /// <summary>
        /// Searches only the used range with the default comparison, so the items must already be
        /// sorted by it. When the value is not found, Array.BinarySearch returns the bitwise
        /// complement of the index where it would belong, which is negative.
        /// </summary>
        public virtual int BinarySearch( FormItemBase value )
        {
            return Array.BinarySearch( m_array, 0, m_count, value );
        }

        /// <summary>
        /// Nulls the used slots so the list no longer refers to removed items, and keeps the
        /// current capacity. An already empty list returns early without changing m_version.
        /// </summary>
        public virtual void Clear()
        {
            if( m_count == 0 )
                return;
            ++m_version;
            Array.Clear( m_array, 0, m_count );
            m_count = 0;
        }

        /// <summary>
        /// Produces a new list whose capacity equals this list's Count and whose slots hold the
        /// same item references. An empty list clones to one with a zero-length array.
        /// </summary>
        public virtual object Clone()
        {
            FormItemArray clone = new FormItemArray( m_count );
            Array.Copy( m_array, 0, clone.m_array, 0, m_count );
            clone.m_count = m_count;
            // Copying the version means the clone starts with the same counter value; enumerators
            // still bind to the instance they were created from.
            clone.m_version = m_version;
            return clone;
        }

        /// <summary>
        /// Not virtual; it reaches wrapper behaviour through the virtual IndexOf.
        /// </summary>
        public bool Contains( FormItemBase value )
        {
            return this.IndexOf( value ) >= 0;
        }

        bool IList.Contains( object value )
        {
            return this.Contains( (FormItemBase)value );
        }

        /// <summary>
        /// CheckTargetArray runs first so no partial copy happens into an array too short for all
        /// items.
        /// </summary>
        public virtual void CopyTo( FormItemBase[] array )
        {
            this.CheckTargetArray( array, 0 );
            Array.Copy( m_array, array, m_count );
        }

        public virtual void CopyTo( FormItemBase[] array, int arrayIndex )
        {
            this.CheckTargetArray( array, arrayIndex );
            Array.Copy( m_array, 0, array, arrayIndex, m_count );
        }

        /// <summary>
        /// Runs the target checks, then the cast throws InvalidCastException for an array whose
        /// type cannot be cast to FormItemBase[].
        /// </summary>
        void ICollection.CopyTo( Array array, int arrayIndex )
        {
            this.CheckTargetArray( array, arrayIndex );
            this.CopyTo( (FormItemBase[])array, arrayIndex );
        }

        /// <summary>
        /// Each enumerator records the current m_version and fails after any later change made
        /// through the list's own methods.
        /// </summary>
        public virtual IFormItemBaseEnumerator GetEnumerator()
        {
            return new Enumerator( this );
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return (IEnumerator)this.GetEnumerator();
        }

        /// <summary>
        /// Searches only the used range, using Equals through Array.IndexOf, and returns -1 when
        /// absent.
        /// </summary>
        public virtual int IndexOf( FormItemBase value )
        {
            return Array.IndexOf( m_array, value, 0, m_count );
        }

        int IList.IndexOf( object value )
        {
            return this.IndexOf( (FormItemBase)value );
        }

        /// <summary>
        /// Index may equal Count, which appends. Growth happens before the shift so there is always
        /// one free slot after the used range.
        /// </summary>
        public virtual void Insert( int index, FormItemBase value )
        {
            if( index < 0 )
                throw new ArgumentOutOfRangeException(
                    "index", index, "Argument cannot be negative."
                );
            if( index > m_count )
                throw new ArgumentOutOfRangeException(
                    "index", index, "Argument cannot exceed Count."
                );
            if( m_count == m_array.Length )
                EnsureCapacity( m_count + 1 );
            ++m_version;
            // Moves the tail one slot right to open a gap; with Count 3 and index 1, items at 1
            // and 2 move to 2 and 3. At index == Count nothing moves.
            if( index < m_count )
                Array.Copy(
                    m_array, index, m_array, index + 1, m_count - index
                );
            m_array[index] = value;
            ++m_count;
        }

        void IList.Insert( int index, object value )
        {
            this.Insert( index, (FormItemBase)value );
        }

        /// <summary>
        /// The wrapper keeps a reference to the list, not a copy, so later changes made through the
        /// original list show through it.
        /// </summary>
        public static FormItemArray ReadOnly( FormItemArray collection )
        {
            if( collection == null )
                throw new ArgumentNullException( "collection" );
            return new ReadOnlyList( collection );
        }

        /// <summary>
        /// Removes only the first item equal to the value; an absent value leaves the list and
        /// m_version unchanged.
        /// </summary>
        public virtual void Remove( FormItemBase value )
        {
            int index = this.IndexOf( value );
            if( index < 0 )
                return;
            this.RemoveAt( index );
        }

        void IList.Remove( object value )
        {
            this.Remove( (FormItemBase)value );
        }

        /// <summary>
        /// Shifts the tail left over the removed slot, then nulls the slot freed at the end.
        /// </summary>
        public virtual void RemoveAt( int index )
        {
            this.ValidateIndex( index );
            ++m_version;
            // Decrements m_count inside the test. With Count 5 and index 1, 1 < 4 holds, Count
            // becomes 4, and the three items at 2 through 4 move to 1 through 3; for the last
            // index (4) the test fails and nothing moves.
            if( index < m_count-- - 1 )
                Array.Copy(
                    m_array, index + 1, m_array, index, m_count - index
                );
            m_array[m_count] = null;
        }

        /// <summary>
        /// Index and count must describe a range inside the used items; a zero count passes
        /// validation and then returns without changing m_version.
        /// </summary>
        public virtual void RemoveRange( int index, int count )
        {
            if( index < 0 )
                throw new ArgumentOutOfRangeException(
                    "index", index, "Argument cannot be negative."
                );
            if( count < 0 )
                throw new ArgumentOutOfRangeException(
                    "count", count, "Argument cannot be negative."
                );
            if( index + count > m_count )
                throw new ArgumentException(
                    "Arguments denote invalid range of elements."
                );
            if( count == 0 )
                return;
            ++m_version;
            m_count -= count;
            // With Count 6, index 1 and count 2, Count becomes 4 and the three items at 3 through
            // 5 move to 1 through 3; Array.Clear then nulls slots 4 and 5.
            if( index < m_count )
                Array.Copy(
                    m_array, index + count, m_array, index, m_count - index
                );
            Array.Clear( m_array, m_count, count );
        }

        /// <summary>
        /// Reverses only the used range; zero or one item returns without changing m_version.
        /// </summary>
        public virtual void Reverse()
        {
            if( m_count <= 1 )
                return;
            ++m_version;
            Array.Reverse( m_array, 0, m_count );
        }

        /// <summary>
        /// Range rules match RemoveRange. A range of zero or one item returns before m_version
        /// changes, since reversing it changes nothing.
        /// </summary>
        public virtual void Reverse( int index, int count )
        {
            if( index < 0 )
                throw new ArgumentOutOfRangeException(
                    "index", index, "Argument cannot be negative."
                );
            if( count < 0 )
                throw new ArgumentOutOfRangeException(
                    "count", count, "Argument cannot be negative."
                );
            if( index + count > m_count )
                throw new ArgumentException(
                    "Arguments denote invalid range of elements."
                );
            if( count <= 1 || m_count <= 1 )
                return;
            ++m_version;
            Array.Reverse( m_array, index, count );
        }

        /// <summary>
        /// Uses each item's default comparison; Array.Sort throws InvalidOperationException when
        /// the items cannot be compared.
        /// </summary>
        public virtual void Sort()
        {
            if( m_count <= 1 )
                return;
            ++m_version;
            Array.Sort( m_array, 0, m_count );
        }

        /// <summary>
        /// Passing a null comparer makes Array.Sort fall back to the default comparison.
        /// </summary>
        public virtual void Sort( IComparer comparer )
        {
            if( m_count <= 1 )
                return;
            ++m_version;
            Array.Sort( m_array, 0, m_count, comparer );
        }

        /// <summary>
        /// Validates the range the same way RemoveRange does, then sorts only that slice; items
        /// outside it keep their positions.
        /// </summary>
        public virtual void Sort( int index, int count, IComparer comparer )
        {
            if( index < 0 )
                throw new ArgumentOutOfRangeException(
                    "index", index, "Argument cannot be negative."
                );
            if( count < 0 )
                throw new ArgumentOutOfRangeException(
                    "count", count, "Argument cannot be negative."
                );
            if( index + count > m_count )
                throw new ArgumentException(
                    "Arguments denote invalid range of elements."
                );
            if( count <= 1 || m_count <= 1 )
                return;
            ++m_version;
            Array.Sort( m_array, index, count, comparer );
        }

        /// <summary>
        /// Every call on the wrapper that reaches the list locks on the list's SyncRoot, so other
        /// code locking the same object is excluded for the duration of each single call.
        /// </summary>
        public static FormItemArray Synchronized( FormItemArray collection )
        {
            if( collection == null )
                throw new ArgumentNullException( "collection" );
            return new SyncList( collection );
        }

        /// <summary>
        /// Always returns a new array exactly Count long, independent of the backing array.
        /// </summary>
        public virtual FormItemBase[] ToArray()
        {
            FormItemBase[] destinationArray = new FormItemBase[m_count];
            Array.Copy( m_array, destinationArray, m_count );
            return destinationArray;
        }

        /// <summary>
        /// Shrinks the backing array to Count through the Capacity setter; an empty list ends up
        /// with _defaultCapacity slots, not zero.
        /// </summary>
        public virtual void TrimToSize()
        {
            this.Capacity = m_count;
        }

        /// <summary>
        /// Rejects a list that already holds duplicates before wrapping it. The scan works
        /// backwards: for items a, b, a, index 2 finds the first a at 0, and 0 &lt; 2 throws.
        /// </summary>
        public static FormItemArray Unique( FormItemArray collection )
        {
            if( collection == null )
                throw new ArgumentNullException( "collection" );
            // Stops at index 1 because the first item has nothing before it to duplicate.
            for( int index = collection.Count - 1; index > 0; --index )
                if( collection.IndexOf( collection[index] ) < index )
                    throw new ArgumentException(
                        "Argument cannot contain duplicate elements.",
                        "collection"
                    );
            return new UniqueList( collection );
        }

        #endregion

        #region Private Types

        /// <summary>
        /// Only exists so the private constructor has a signature distinct from the public ones.
        /// </summary>
        private enum Tag
        {
            Default = 0
        }

        #endregion

        #region ReadOnly class

        /// <summary>
        /// Answers reads from the wrapped list and throws NotSupportedException from every
        /// overridden member that would change contents, order or capacity.
        /// </summary>
        [Serializable]
        private sealed class ReadOnlyList : FormItemArray
        {
            internal ReadOnlyList( FormItemArray collection )
                : base( Bratalin.Forms.FormItemArray.Tag.Default )
            {
                m_collection = collection;
            }

            /// <summary>
            /// Returning the wrapped array lets AddRange on another list copy this wrapper's items.
            /// </summary>
            protected override FormItemBase[] InnerArray
            {
                get { return m_collection.InnerArray; }
            }

            /// <summary>
            /// Reading gives the wrapped list's capacity; setting it is refused like any other
            /// change.
            /// </summary>
            public override int Capacity
            {
                get { return m_collection.Capacity; }
                set
                {
                    throw new NotSupportedException(
                        "Read-only collections cannot be modified."
                    );
                }
            }

            public override int Count
            {
                get { return m_collection.Count; }
            }

            public override bool IsFixedSize
            {
                get { return true; }
            }

            public override bool IsReadOnly
            {
                get { return true; }
            }

            public override bool IsSynchronized
            {
                get { return m_collection.IsSynchronized; }
            }

            public override bool IsUnique
            {
                get { return m_collection.IsUnique; }
            }

            /// <summary>
            /// Indexing goes to the wrapped list's indexer, which applies its own index validation.
            /// </summary>
            public override FormItemBase this[ int index ]
            {
                get { return m_collection[index]; }
                set
                {
                    throw new NotSupportedException(
                        "Read-only collections cannot be modified."
                    );
                }
            }

            public override object SyncRoot
            {
                get { return m_collection.SyncRoot; }
            }

            private FormItemArray m_collection;

            public override int Add( FormItemBase value )
            {
                throw new NotSupportedException(
                    "Read-only collections cannot be modified."
                );
            }

            public override void AddRange( FormItemArray collection )
            {
                throw new NotSupportedException(
                    "Read-only collections cannot be modified."
                );
            }

            public override void AddRange( FormItemBase[] array )
            {
                throw new NotSupportedException(
                    "Read-only collections cannot be modified."
                );
            }

            public override int BinarySearch( FormItemBase value )
            {
                return m_collection.BinarySearch( value );
            }

            public override void Clear()
            {
                throw new NotSupportedException(
                    "Read-only collections cannot be modified."
                );
            }

            /// <summary>
            /// Clones the wrapped list and wraps the clone again, so the copy is read-only and
            /// independent of the original.
            /// </summary>
            public override object Clone()
            {
                return new ReadOnlyList( (FormItemArray)m_collection.Clone() );
            }

            public override void CopyTo( FormItemBase[] array )
            {
                m_collection.CopyTo( array );
            }

            public override void CopyTo( FormItemBase[] array, int arrayIndex )
            {
                m_collection.CopyTo( array, arrayIndex );
            }

            /// <summary>
            /// Returns the wrapped list's enumerator, so its version check follows changes made
            /// through the original list.
            /// </summary>
            public override IFormItemBaseEnumerator GetEnumerator()
            {
                return m_collection.GetEnumerator();
            }

            public override int IndexOf( FormItemBase value )
            {
                return m_collection.IndexOf( value );
            }

            public override void Insert( int index, FormItemBase value )
            {
                throw new NotSupportedException(
                    "Read-only collections cannot be modified."
                );
            }

            public override void Remove( FormItemBase value )
            {
                throw new NotSupportedException(
                    "Read-only collections cannot be modified."
                );
            }

            public override void RemoveAt( int index )
            {
                throw new NotSupportedException(
                    "Read-only collections cannot be modified."
                );
            }

            public override void RemoveRange( int index, int count )
            {
                throw new NotSupportedException(
                    "Read-only collections cannot be modified."
                );
            }

            public override void Reverse()
            {
                throw new NotSupportedException(
                    "Read-only collections cannot be modified."
                );
            }

            public override void Reverse( int index, int count )
            {
                throw new NotSupportedException(
                    "Read-only collections cannot be modified."
                );
            }

            public override void Sort()
            {
                throw new NotSupportedException(
                    "Read-only collections cannot be modified."
                );
            }

            public override void Sort( IComparer comparer )
            {
                throw new NotSupportedException(
                    "Read-only collections cannot be modified."
                );
            }

            public override void Sort(
                int index, int count, IComparer comparer
            )
            {
                throw new NotSupportedException(
                    "Read-only collections cannot be modified."
                );
            }

            public override FormItemBase[] ToArray()
            {
                return m_collection.ToArray();
            }

            public override void TrimToSize()
            {
                throw new NotSupportedException(
                    "Read-only collections cannot be modified."
                );
            }
        }

        #endregion

        #region SyncList class

        /// <summary>
        /// Holds the wrapped list and its SyncRoot; every forwarding call that reads or changes
        /// data runs inside lock on that root.
        /// </summary>
        [Serializable]
        private sealed class SyncList : FormItemArray
        {
            internal SyncList( FormItemArray collection )
                : base( Bratalin.Forms.FormItemArray.Tag.Default )
            {
                // Taking the wrapped list's SyncRoot means nested wrappers all end up sharing the
                // lock of the innermost plain list.
                m_root = collection.SyncRoot;
                m_collection = collection;
            }

            protected override FormItemBase[] InnerArray
            {
                get
                {
                    // The lock covers only fetching the array reference; code that then reads from
                    // the array does so outside the lock.
                    lock( m_root )
                        return m_collection.InnerArray;
                }
            }

            public override int Capacity
            {
                get
                {
                    lock( m_root )
                        return m_collection.Capacity;
                }
                set
                {
                    lock( m_root )
                        m_collection.Capacity = value;
                }
            }

            public override int Count
            {
                get
                {
                    lock( m_root )
                        return m_collection.Count;
                }
            }

            /// <summary>
            /// The flag properties read the wrapped list without locking.
            /// </summary>
            public override bool IsFixedSize
            {
                get { return m_collection.IsFixedSize; }
            }

            public override bool IsReadOnly
            {
                get { return m_collection.IsReadOnly; }
            }

            public override bool IsSynchronized
            {
                get { return true; }
            }

            public override bool IsUnique
            {
                get { return m_collection.IsUnique; }
            }

            public override FormItemBase this[ int index ]
            {
                get
                {
                    lock( m_root )
                        return m_collection[index];
                }
                set
                {
                    lock( m_root )
                        m_collection[index] = value;
                }
            }

            public override object SyncRoot
            {
                get { return m_root; }
            }

            private FormItemArray m_collection;
            private object m_root;

            public override int Add( FormItemBase value )
            {
                lock( m_root )
                    return m_collection.Add( value );
            }

            public override void AddRange( FormItemArray collection )
            {
                lock( m_root )
                    m_collection.AddRange( collection );
            }

            public override void AddRange( FormItemBase[] array )
            {
                lock( m_root )
                    m_collection.AddRange( array );
            }

            public override int BinarySearch( FormItemBase value )
            {
                lock( m_root )
                    return m_collection.BinarySearch( value );
            }

            public override void Clear()
            {
                lock( m_root )
                    m_collection.Clear();
            }

            public override object Clone()
            {
                // The clone is taken under the lock and wrapped in a new SyncList, which locks on
                // the clone's own root, not this one.
                lock( m_root )
                    return new SyncList( (FormItemArray)m_collection.Clone() );
            }

            public override void CopyTo( FormItemBase[] array )
            {
                lock( m_root )
                    m_collection.CopyTo( array );
            }

            public override void CopyTo( FormItemBase[] array, int arrayIndex )
            {
                lock( m_root )
                    m_collection.CopyTo( array, arrayIndex );
            }

            /// <summary>
            /// Only creating the enumerator is locked. Iteration afterwards runs unlocked and fails
            /// with InvalidOperationException if another thread changes the list meanwhile.
            /// </summary>
            public override IFormItemBaseEnumerator GetEnumerator()
            {
                lock( m_root )
                    return m_collection.GetEnumerator();
            }

            public override int IndexOf( FormItemBase value )
            {
                lock( m_root )
                    return m_collection.IndexOf( value );
            }

            public override void Insert( int index, FormItemBase value )
            {
                lock( m_root )
                    m_collection.Insert( index, value );
            }

            public override void Remove( FormItemBase value )
            {
                lock( m_root )
                    m_collection.Remove( value );
            }

            public override void RemoveAt( int index )
            {
                lock( m_root )
                    m_collection.RemoveAt( index );
            }

            public override void RemoveRange( int index, int count )
            {
                lock( m_root )
                    m_collection.RemoveRange( index, count );
            }

            public override void Reverse()
            {
                lock( m_root )
                    m_collection.Reverse();
            }

            public override void Reverse( int index, int count )
            {
                lock( m_root )
                    m_collection.Reverse( index, count );
            }

            public override void Sort()
            {
                lock( m_root )
                    m_collection.Sort();
            }

            public override void Sort( IComparer comparer )
            {
                lock( m_root )
                    m_collection.Sort( comparer );
            }

            public override void Sort(
                int index, int count, IComparer comparer
            )
            {
                lock( m_root )
                    m_collection.Sort( index, count, comparer );
            }

            public override FormItemBase[] ToArray()
            {
                lock( m_root )
                    return m_collection.ToArray();
            }

            public override void TrimToSize()
            {
                lock( m_root )
                    m_collection.TrimToSize();
            }
        }

        #endregion

        #region UniqueList class

        /// <summary>
        /// Forwards to the wrapped list but rejects any Add, Insert, AddRange or indexer write that
        /// would put a second equal item in it. Removing, sorting and reversing cannot create
        /// duplicates, so they forward unchecked. Changes made directly on the wrapped list bypass
        /// these checks.
        /// </summary>
        [Serializable]
        private sealed class UniqueList : FormItemArray
        {
            internal UniqueList( FormItemArray collection )
                : base( Bratalin.Forms.FormItemArray.Tag.Default )
            {
                m_collection = collection;
            }

            protected override FormItemBase[] InnerArray
            {
                get { return m_collection.InnerArray; }
            }

            /// <summary>
            /// Capacity can still be changed, since it does not affect which items are present.
            /// </summary>
            public override int Capacity
            {
                get { return m_collection.Capacity; }
                set { m_collection.Capacity = value; }
            }

            public override int Count
            {
                get { return m_collection.Count; }
            }

            public override bool IsFixedSize
            {
                get { return m_collection.IsFixedSize; }
            }

            public override bool IsReadOnly
            {
                get { return m_collection.IsReadOnly; }
            }

            public override bool IsSynchronized
            {
                get { return m_collection.IsSynchronized; }
            }

            public override bool IsUnique
            {
                get { return true; }
            }

            public override FormItemBase this[ int index ]
            {
                get { return m_collection[index]; }
                set
                {
                    // Allows writing a value back at the index where it already sits, but rejects
                    // it when an equal item exists at any other index.
                    this.CheckUnique( index, value );
                    m_collection[index] = value;
                }
            }

            public override object SyncRoot
            {
                get { return m_collection.SyncRoot; }
            }

            private FormItemArray m_collection;

            public override int Add( FormItemBase value )
            {
                this.CheckUnique( value );
                return m_collection.Add( value );
            }

            public override void AddRange( FormItemArray collection )
            {
                // All items are checked before any is added, so a rejected range leaves the list
                // unchanged. An item equal to an earlier one of the range is rejected too.
                for( int index = 0; index < collection.Count; ++index )
                {
                    this.CheckUnique( collection[index] );
                    if( collection.IndexOf( collection[index] ) < index )
                        throw new NotSupportedException(
                            "Unique collections cannot contain duplicate elements."
                        );
                }
                m_collection.AddRange( collection );
            }

            public override void AddRange( FormItemBase[] array )
            {
                // Array.IndexOf scans the whole argument array, so an item equal to an earlier one
                // at position index returns a smaller index and is rejected.
                for( int index = 0; index < array.Length; ++index )
                {
                    this.CheckUnique( array[index] );
                    if( Array.IndexOf( array, array[index] ) < index )
                        throw new NotSupportedException(
                            "Unique collections cannot contain duplicate elements."
                        );
                }
                m_collection.AddRange( array );
            }

            public override int BinarySearch( FormItemBase value )
            {
                return m_collection.BinarySearch( value );
            }

            public override void Clear()
            {
                m_collection.Clear();
            }

            public override object Clone()
            {
                return new UniqueList( (FormItemArray)m_collection.Clone() );
            }

            public override void CopyTo( FormItemBase[] array )
            {
                m_collection.CopyTo( array );
            }

            public override void CopyTo( FormItemBase[] array, int arrayIndex )
            {
                m_collection.CopyTo( array, arrayIndex );
            }

            public override IFormItemBaseEnumerator GetEnumerator()
            {
                return m_collection.GetEnumerator();
            }

            public override int IndexOf( FormItemBase value )
            {
                return m_collection.IndexOf( value );
            }

            /// <summary>
            /// Checks against the current items only; the wrapped Insert then applies its own index
            /// validation.
            /// </summary>
            public override void Insert( int index, FormItemBase value )
            {
                this.CheckUnique( value );
                m_collection.Insert( index, value );
            }

            /// <summary>
            /// No check is needed here, since removing items cannot create duplicates.
            /// </summary>
            public override void Remove( FormItemBase value )
            {
                m_collection.Remove( value );
            }

            public override void RemoveAt( int index )
            {
                m_collection.RemoveAt( index );
            }

            public override void RemoveRange( int index, int count )
            {
                m_collection.RemoveRange( index, count );
            }

            public override void Reverse()
            {
                m_collection.Reverse();
            }

            public override void Reverse( int index, int count )
            {
                m_collection.Reverse( index, count );
            }

            public override void Sort()
            {
                m_collection.Sort();
            }

            public override void Sort( IComparer comparer )
            {
                m_collection.Sort( comparer );
            }

            public override void Sort(
                int index, int count, IComparer comparer
            )
            {
                m_collection.Sort( index, count, comparer );
            }

            public override FormItemBase[] ToArray()
            {
                return m_collection.ToArray();
            }

            public override void TrimToSize()
            {
                m_collection.TrimToSize();
            }

            /// <summary>
            /// Used for additions: any equal item already in the list is a conflict. Equality is
            /// whatever IndexOf uses, which is Equals.
            /// </summary>
            private void CheckUnique( FormItemBase value )
            {
                if( this.IndexOf( value ) >= 0 )
                    throw new NotSupportedException(
                        "Unique collections cannot contain duplicate elements."
                    );
            }

            /// <summary>
            /// Used for replacement: a match at the slot being overwritten does not count as a
            /// duplicate.
            /// </summary>
            private void CheckUnique( int index, FormItemBase value )
            {
                int existingIndex = this.IndexOf( value );
                if( existingIndex >= 0 && existingIndex != index )
                    throw new NotSupportedException(
                        "Unique collections cannot contain duplicate elements."
                    );
            }
        }

        #endregion

        #region Enumerator class

        /// <summary>
        /// Walks the list by index, starting before the first item. It rechecks the list's version
        /// on MoveNext, Reset and Current, so any change made after creation makes the next of
        /// these calls throw.
        /// </summary>
        [Serializable]
        private sealed class Enumerator : IFormItemBaseEnumerator, IEnumerator
        {
            #region IEnumerator Members

            public FormItemBase Current
            {
                get
                {
                    // Current is valid only after MoveNext has returned true; before that, or
                    // after MoveNext has returned false, the index check throws.
                    m_collection.CheckEnumIndex( m_index );
                    m_collection.CheckEnumVersion( m_version );
                    return m_collection[m_index];
                }
            }

            object IEnumerator.Current
            {
                get { return this.Current; }
            }

            /// <summary>
            /// Advances first and then compares with the live Count, so for a list of two items the
            /// calls return true, true, then false.
            /// </summary>
            public bool MoveNext()
            {
                m_collection.CheckEnumVersion( m_version );
                return ++m_index < m_collection.Count;
            }

            /// <summary>
            /// Reset also throws once the list has changed, so a stale enumerator cannot be reused.
            /// </summary>
            public void Reset()
            {
                m_collection.CheckEnumVersion( m_version );
                m_index = -1;
            }

            #endregion

            #region Fields

            private readonly FormItemArray m_collection;
            /// <summary>
            /// Captured once at creation; it is readonly, so a stale enumerator stays invalid even
            /// after Reset.
            /// </summary>
            private readonly int m_version;
            /// <summary>
            /// -1 means positioned before the first item.
            /// </summary>
            private int m_index;

            #endregion

            internal Enumerator( FormItemArray collection )
            {
                m_collection = collection;
                m_version = collection.m_version;
                m_index = -1;
            }
        }

        #endregion

        #region Helper methods

        /// <summary>
        /// Uses m_count of the list instance the enumerator was created on.
        /// </summary>
        private void CheckEnumIndex( int index )
        {
            if( index < 0 || index >= m_count )
                throw new InvalidOperationException(
                    "Enumerator is not on a collection element."
                );
        }

        private void CheckEnumVersion( int version )
        {
            if( version != m_version )
                throw new InvalidOperationException(
                    "Enumerator invalidated by modification to collection."
                );
        }

        /// <summary>
        /// Checks all conditions before any copy so a failing call leaves the target untouched.
        /// </summary>
        private void CheckTargetArray( Array array, int arrayIndex )
        {
            if( array == null )
                throw new ArgumentNullException( "array" );
            if( array.Rank > 1 )
                throw new ArgumentException(
                    "Argument cannot be multidimensional.", "array"
                );
            if( arrayIndex < 0 )
                throw new ArgumentOutOfRangeException(
                    "arrayIndex", arrayIndex, "Argument cannot be negative."
                );
            // The start position must lie inside the target, so a zero-length target is rejected
            // even when the list has no items.
            if( arrayIndex >= array.Length )
                throw new ArgumentException(
                    "Argument must be less than array length.", "arrayIndex"
                );
            // With Count 5, a target of length 8 accepts arrayIndex up to 3; at 4 only four slots
            // remain and the call throws.
            if( m_count > array.Length - arrayIndex )
                throw new ArgumentException(
                    "Argument section must be large enough for collection.",
                    "array"
                );
        }

        /// <summary>
        /// Doubles the current length, or uses _defaultCapacity for an empty array, and takes the
        /// requested minimum when that is larger. With length 16 and 10 items, adding 40 needs 50;
        /// doubling gives 32, so 50 is used.
        /// </summary>
        private void EnsureCapacity( int minimum )
        {
            int capacity = m_array.Length == 0
                               ? _defaultCapacity
                               : m_array.Length * 2;
            if( capacity < minimum )
                capacity = minimum;
            // Goes through the Capacity setter, which copies the used items into the new array.
            this.Capacity = capacity;
        }

        /// <summary>
        /// Accepts only 0 through Count - 1, so indexing cannot reach the unused slots past Count.
        /// </summary>
        private void ValidateIndex( int index )
        {
            if( index < 0 )
                throw new ArgumentOutOfRangeException(
                    "index", index, "Argument cannot be negative."
                );
            if( index >= m_count )
                throw new ArgumentOutOfRangeException(
                    "index", index, "Argument must be less than Count."
                );
        }

        #endregion
    }

    #endregion

    #endregion
}
