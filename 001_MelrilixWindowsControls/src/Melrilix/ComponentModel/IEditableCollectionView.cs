using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Melrilix.ComponentModel
{
	/// <summary>
	/// Represents a collection view that supports basic collection editing operations.
	/// </summary>
	[SuppressMessage("Microsoft.Naming", "CA1710:IdentifiersShouldHaveCorrectSuffix", Justification = "IEditableCollectionView is the right name.")]
	public interface IEditableCollectionView<T> : IEditableCollectionView
	{
		/// <summary>
		/// Gets the item that is being added if an add transaction is in progress.
		/// To start adding an item call AddNew.
		/// </summary>
		new T CurrentAddItem { get; }

		/// <summary>
		/// Gets the item that is being edited if an edit transaction is in progress.
		/// To start editing an item call EditItem.
		/// </summary>
		new T CurrentEditItem { get; }

		/// <summary>
		/// Adds a new item to the underlying collection.
		/// The <see cref="IEditableCollectionView.IsAddingNew"/> property returns true while the new item is pending, it can be cancelled. This method returns the newly added item.
		/// To stop adding a new item call <see cref="IEditableCollectionView.CommitNew"/> or <see cref="IEditableCollectionView.CancelNew"/>.
		/// </summary>
		/// <remarks>
		/// Insures that the the item returned from this method cannot be null and is of the correct generic type.
		/// </remarks>
		new T AddNew();
	}
}
