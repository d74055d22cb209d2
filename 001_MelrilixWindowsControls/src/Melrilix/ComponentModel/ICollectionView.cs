using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;

namespace Melrilix.ComponentModel
{
	/// <summary>
	/// Provides basic information about collection views.
	/// </summary>
	[SuppressMessage("Microsoft.Naming", "CA1710:IdentifiersShouldHaveCorrectSuffix", Justification = "ICollectionView is the right name.")]
	public interface ICollectionView<T> : ICollectionView, IEnumerable<T>
	{
		/// <summary>
		/// Returns the value at the current position.
		/// </summary>
		new T CurrentItem { get; }

		/// <summary>
		/// Gets or sets a callback used to determine if an item is suitable for inclusion in the view.
		/// </summary>
		new Predicate<T> Filter { get; set; }

		/// <summary>
		/// Returns a read-only list of the current Groups.
		/// </summary>
		new ReadOnlyObservableCollection<T> Groups { get; }

		/// <summary>
		/// Gets the underlying (source) collection.
		/// </summary>
		new IEnumerable<T> SourceCollection { get; }
	}
}
