/*
 * Exposes delegates as indexers, so an indexed get (and, in GetSetDelegate, an indexed set) can be
 * passed around as an object. Each indexer access goes straight to the stored delegate, so all
 * behaviour for an index comes from that delegate.
 */
#define MELRILIX_CROSS_PLATFORM_CS_UNITS
using System;
using ShineOn.Rtl.Compatibility;

namespace GalnoRix
{
	/// <summary> TGetDelegate[Modele] </summary>
	public class GetDelegate<TIndex, TValue>
	{

		private System.Func<TIndex, TValue> fGetter;

		/// <summary> TGetDelegate.GetIndexed </summary>
		public TValue this[TIndex index]
		{
			get
			{
			    return fGetter(index);
			}
		}

	}
	
	
	/// <summary> TGetSetDelegate[Modele] </summary>
	public class GetSetDelegate<TIndex, TValue>
	{
		private System.Func<TIndex, TValue> fGetter;
		private System.Action<TIndex, TValue> fSetter;

		/// <summary> TGetSetDelegate.GetIndexed, TGetSetDelegate.SetIndexed </summary>
		public TValue this[TIndex index]
		{
			get
			{
			    return fGetter(index);
			}
			set
			{
			    fSetter(index, value);
			}
		}
	}
}
