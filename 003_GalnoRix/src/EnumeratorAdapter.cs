/*
 * Adapts an IEnumerator to IIterator. First resets and steps onto the first item, Next advances,
 * and IsDone reports whether the last step ran past the end.
 */
using System.Collections;
using System.Collections.Generic;

namespace GalnoRix
{
	/// <summary>
	/// Gives an IIterator interface to a .Net enumerable
	/// </summary>
	public class EnumeratorAdapter<T> : IIterator<T>
	{
		private IEnumerator<T> _enumerator;
		private bool _isDone;

		public EnumeratorAdapter(IEnumerator<T> enumerator)
		{
			_enumerator = enumerator;
		}

		public void First()
		{
			// Enumerators produced by iterator blocks throw NotSupportedException on Reset.
			_enumerator.Reset();
			_isDone = !_enumerator.MoveNext();
		}

		public void Next()
		{
			_isDone = !_enumerator.MoveNext();
		}

		public bool IsDone()
		{
			return _isDone;
		}

		/// <summary>
		/// Only meaningful after First or Next has left IsDone false.
		/// </summary>
		public T CurrentItem()
		{
			return _enumerator.Current;
		}
	}
}
