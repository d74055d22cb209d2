using System;
#if COMPILER3
using MELRILIXNative;
#endif

namespace GalnoRix
{
	/// <summary>
	/// Provides implementation of IServerGroupItem interface.
	/// </summary>
	public abstract class TServerGroupItem: TServerItem, IServerGroupItem
	{
		#region Fields

		protected TDBISAMQuery FTable = null;
		protected string FDatabaseName = String.Empty;

		#endregion Fields

		#region Properties

		protected TDBISAMQuery Table
		{
			get{ return FTable; }
			set{ FTable = value; }
		}

		protected string DatabaseName
		{
			get{ return FDatabaseName; }
			set{ FDatabaseName = value; }
		}

		#endregion Properties

		#region Construction and Destruction

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="aOwner">The IServer interface that will be the owner.</param>
		public TServerGroupItem( IServer aOwner, string aDatabaseName ) : base( aOwner )
		{
			FDatabaseName = aDatabaseName;
			FTable = new TDBISAMQuery( null );
			FTable.RequestLive = true;
		}

		/// <summary>
		/// Finalizer
		/// </summary>
		~TServerGroupItem()
		{
			Dispose( false );
		}
		#endregion Construction and Destruction

		#region Methods

		public void First()
		{
			FTable.First();
		}

		/// <summary>
		/// Creates a new item.
		/// </summary>
		/// <returns>True if the new item was successfully created.</returns>
		public virtual bool Insert()
		{
			bool result = true;
			try 
			{
				FTable.Insert();
			}
			catch ( Exception e ) 
			{
				if ( MELRILIXException.MELRILIXShouldReRaise( e ) )
				{
					throw e;
				}
				result = false;
			}
			return result;
		}

		public bool IsDone()
		{
			return FTable.Eof;
		}

		public abstract bool Locate( string aKey );

		public abstract string Key();

		public void Next()
		{
			FTable.Next();
		}

		protected void Open()
		{
			FTable.ExecSQL();
			FTable.Open();
		}

		public void Refresh()
		{
			FTable.Refresh();
		}

		public abstract object CurrentItem();

		#region Disposable Support

		protected virtual void Dispose( bool disposing )
		{
			if ( Table != null )
			{
				Table.Close();
				Table.Free();
				Table = null;
			}
		}

		public void Dispose() 
		{
			Dispose( true );
			GC.SuppressFinalize( this );
		}
		#endregion Disposable Support

		#endregion Methods
	}
}
