/*
 * Wraps a typed list in WPF's ListCollectionView and exposes the base's current item, filter,
 * groups, source and enumeration as T by casting what the base returns.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Data;

namespace Melrilix.ComponentModel
{
	/// <summary>A typed view over a list, with WPF's current-item, filter and grouping.</summary>
	public class CollectionView<T> : ListCollectionView, ICollectionView<T>
	{
		private Predicate<T> fFilter;

		public CollectionView(IList<T> list) : base((IList)list)
		{
		}

		/// <summary>
		/// Gives default(T) when there is no current item or when the current item is not a T.
		/// </summary>
		public new T CurrentItem => base.CurrentItem is T item ? item : default(T);

		public new Predicate<T> Filter
		{
			get { return fFilter; }
			set
			{
				fFilter = value;
				// A null value clears the base filter; otherwise each object is cast to T before
				// the typed predicate sees it.
				base.Filter = value == null ? (Predicate<object>)null : item => value((T)item);
			}
		}

		public new ReadOnlyObservableCollection<T> Groups =>
			new ReadOnlyObservableCollection<T>(new ObservableCollection<T>((base.Groups ?? Enumerable.Empty<object>()).OfType<T>()));

		public new IEnumerable<T> SourceCollection => (IEnumerable<T>)base.SourceCollection;

		IEnumerator<T> IEnumerable<T>.GetEnumerator()
		{
			foreach (object item in (IEnumerable)this)
				yield return (T)item;
		}
	}
}
