using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

namespace dortelor.tech {

	/// <summary>
	/// Debugger view showing the items of a collection.
	/// </summary>
	internal sealed class hhCollectionDebuggerView<T> {
		
		private readonly ICollection<T> c;
	
		public hhCollectionDebuggerView( ICollection<T> col ) {
			c = col;
		}

		[ DebuggerBrowsable(DebuggerBrowsableState.RootHidden) ]
		public T[] Items {
			get {
				// Copies the items into a fresh array sized to the current count, so the debugger
				// shows a snapshot.
				T[] a = new T[ c.Count ];
				c.CopyTo( a, 0 );
				return a;
			}
		}

	}

	/// <summary>
	/// Debugger view showing the key/value pairs of a collection.
	/// </summary>
	internal sealed class hhCollectionDebuggerView< T, U > {
		
		private readonly ICollection< KeyValuePair< T, U > > c;
	
		public hhCollectionDebuggerView( ICollection< KeyValuePair< T, U > > col ) {
			c = col;
		}

		/// <summary>
		/// RootHidden shows the pairs directly under the dictionary instead of under an Items node.
		/// </summary>
		[ DebuggerBrowsable(DebuggerBrowsableState.RootHidden) ]
		public KeyValuePair< T, U >[] Items {
			get {
				KeyValuePair< T, U >[] a = new KeyValuePair< T, U >[ c.Count ];
				c.CopyTo( a, 0 );
				return a;
			}
		}

	}

	/// <summary>
	/// Carries the missing key so handlers can read it without parsing the message.
	/// </summary>
	public class hhKeyNotFoundException< TKey > : KeyNotFoundException {
	
		public TKey Key {
			get;
			private set;
		}

		/// <summary>
		/// Instance initialiser.
		/// </summary>
		public hhKeyNotFoundException( TKey key, KeyNotFoundException ex )
		: base( "Key='" + key.ToString() + "'.  " + ex.Message, ex.InnerException ) {
			// Only the base message and the inner exception are passed on, so the original
			// exception itself is not chained.
			this.Key = key;
		}

	}

	/// <summary>
	/// Carries the key that was refused so handlers can read it without parsing the message.
	/// </summary>
	public class hhArgumentException< TKey > : ArgumentException {
	
		public TKey Key {
			get;
			private set;
		}

		/// <summary>
		/// Instance initialiser.
		/// </summary>
		public hhArgumentException( TKey key, ArgumentException ex )
		: base( "Key='" + key + "'.  " + ex.Message, ex.InnerException ) {
			this.Key = key;
		}

	}

	/// <summary>
	/// Lookups that fall back to a default instead of throwing.
	/// </summary>
	public static class hhDictionaryExtensions {

		/// <summary>
		/// Returns the value for key, or defaultValue when the key is absent.
		/// </summary>
		public static TVal get< TKey, TVal >( this IDictionary< TKey, TVal > dictionary, TKey key, TVal defaultValue ) {
			TVal value;
			return dictionary.TryGetValue( key, out value ) ? value : defaultValue;
		}

	}

	/// <summary>
	/// Dictionary whose errors report the offending key.
	/// </summary>
	[ DebuggerDisplay( "Count = {Count}" ) ]
	[ DebuggerTypeProxy( typeof( hhCollectionDebuggerView< , > ) ) ]
	public class hhDictionary< TKey, TVal > : Dictionary< TKey, TVal > {

		/// <summary>
		/// Instance initialiser.
		/// </summary>
		public hhDictionary() {
		}

		/// <summary>
		/// Gets or sets the entry with the specified key.
		/// The difference to the base indexer is that this one throws 'hhKeyNotFoundException',
		/// while the base class throws 'KeyNotFoundException'.
		/// </summary>
		public new TVal this[ TKey key ] {
			// Hides the base indexer only when the static type is hhDictionary; through Dictionary
			// or IDictionary the plain KeyNotFoundException is thrown.
			get {
				try {
					return base[ key ];
				}
				catch ( KeyNotFoundException ex ) {
				    // key.ToString() is called while building the message, so a null key would
				    // fail at this point.
				    throw new hhKeyNotFoundException< TKey >( key, ex );
				}
			}
			set {
				base[ key ] = value;
			}
		}

		/// <summary>
		/// Throws 'hhArgumentException', if the specified key was already present.
		/// </summary>
		public new void Add( TKey key, TVal value ) {
			// Like the indexer, this is hidden rather than overridden, so calls through a base
			// reference bypass the wrapping.
			try {
				base.Add( key, value );
			}
			catch ( ArgumentException ex ) {
				// Also catches ArgumentNullException, which derives from ArgumentException, so a
				// null key is reported here too.
				throw new hhArgumentException< TKey >( key, ex );
			}
		}

	}

	/// <summary>
	/// Sorted dictionary whose errors report the offending key.
	/// </summary>
	[ DebuggerDisplay( "Count = {Count}" ) ]
	[ DebuggerTypeProxy( typeof( hhCollectionDebuggerView< , > ) ) ]
	public class hhSortedDictionary< TKey, TVal > : SortedDictionary< TKey, TVal > {

		/// <summary>
		/// Instance initialiser.
		/// </summary>
		public hhSortedDictionary() {
		}

		/// <summary>
		/// Gets or sets the entry with the specified key.
		/// The difference to the base indexer is that this one throws 'hhKeyNotFoundException',
		/// while the base class throws 'KeyNotFoundException'.
		/// </summary>
		public new TVal this[ TKey key ] {
			get {
				try {
					return base[ key ];
				}
				catch ( KeyNotFoundException ex ) {
				    // Lookups that go through a base-typed reference still throw the plain
				    // exception.
				    throw new hhKeyNotFoundException< TKey >( key, ex );
				}
			}
			set {
				base[ key ] = value;
			}
		}

		/// <summary>
		/// Throws 'hhArgumentException', if the specified key was already present.
		/// </summary>
		public new void Add( TKey key, TVal value ) {
			try {
				base.Add( key, value );
			}
			catch ( ArgumentException ex ) {
				// Duplicate keys under the sorted dictionary's comparer are reported with the key
				// passed in.
				throw new hhArgumentException< TKey >( key, ex );
			}
		}

	}

}
