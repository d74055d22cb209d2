/*
 * Forwards every typed lookup to an inner resource manager, trying the path exactly as given first
 * and, when the inner manager reports that path missing, retrying with every occurrence of the
 * root key removed. PathExists makes the same two tries, so it agrees with what the getters can
 * reach. The router methods call the inner manager without a null check, so one must be supplied;
 * GetFileName alone checks for null.
 */
using System;
using System.Text;

using ShineOn.Rtl;

using MelrilixFramework;

namespace GalnoRix
{
    public class TCCHResManWrapper : ICCHResMan, ICCHResManInfo
    {
        private ICCHResMan FResMan = null ;

        /// <summary>
        /// An empty root key disables stripping, so the fallback asks the inner manager for the
        /// same path again.
        /// </summary>
        private string FRootKey = string.Empty ;

        public TCCHResManWrapper( ICCHResMan aResMan , string aRootKey )
        {
            this.FResMan = aResMan ;
            this.FRootKey = aRootKey ;
        }

        public string GetFileName()
        {
            // Stays empty when there is no inner manager or it does not implement ICCHResManInfo.
            string result = "" ;

            if ( this.FResMan != null )
            {
                ICCHResManInfo inter = this.FResMan as ICCHResManInfo ;
                if ( inter != null )
                {
                    result = inter.GetFileName() ;
                }
            }

            return result ;
        }

        //
        // Router methods
        //

        public bool GetBool( string inPath )
        {
            bool result ;
            if ( this.FResMan.PathExists( inPath ) )
            {
                result = this.FResMan.GetBool( inPath ) ;
            }
            else
            {
                // Replace removes the root key anywhere in the path, not just at the start: with
                // root "App/", "App/Main/Title" falls back to "Main/Title". The fallback call runs
                // even if that path is also missing, so the result is whatever the inner manager
                // returns then.
                result = this.FResMan.GetBool( this.FRootKey != "" ? inPath.Replace( this.FRootKey , "" ) : inPath ) ;
            }

            return result ;
        }

        public double GetDec( string inPath )
        {
            double result ;
            if ( this.FResMan.PathExists( inPath ) )
            {
                result = this.FResMan.GetDec( inPath ) ;
            }
            else
            {
                result = this.FResMan.GetDec( this.FRootKey != "" ? inPath.Replace( this.FRootKey , "" ) : inPath );
            }

            return result ;
        }

        public int GetInt( string inPath )
        {
            int result ;
            if ( this.FResMan.PathExists( inPath ) )
            {
                result = this.FResMan.GetInt( inPath ) ;
            }
            else
            {
                result = this.FResMan.GetInt( this.FRootKey != "" ? inPath.Replace( this.FRootKey , "" ) : inPath );
            }

            return result ;
        }

        public int GetLines( string inPath , TStrings aLines )
        {
            int result ;
            if ( this.FResMan.PathExists( inPath ) )
            {
                result = this.FResMan.GetLines( inPath , aLines ) ;
            }
            else
            {
                // Both branches pass the same path the other router methods would, because the
                // ternary repeats this test.
                if ( this.FRootKey != "" )
                {
                    result = this.FResMan.GetLines( this.FRootKey != "" ? inPath.Replace( this.FRootKey , "" ) : inPath , aLines ) ;
                } else {
                    result = this.FResMan.GetLines( inPath , aLines ) ;
                }
            }

            return result ;
        }

        public TCCHVIOs GetStream( string inPath )
        {
            TCCHVIOs result ;
            if ( this.FResMan.PathExists( inPath ) )
            {
                result = this.FResMan.GetStream( inPath ) ;
            }
            else
            {
                result = this.FResMan.GetStream( this.FRootKey != "" ? inPath.Replace( this.FRootKey , "" ) : inPath );
            }

            return result ;
        }

        public string GetString( string inPath )
        {
            string result ;
            if ( this.FResMan.PathExists( inPath ) )
            {
                result = this.FResMan.GetString( inPath ) ;
            }
            else
            {
                result = this.FResMan.GetString( this.FRootKey != "" ? inPath.Replace( this.FRootKey , "" ) : inPath );
            }

            return result ;
        }

        public bool PathExists( string inPath )
        {
            bool result = this.FResMan.PathExists( inPath ) ;
            // Returns true if either the full path or the stripped path exists.
            if ( !result ) result = this.FResMan.PathExists( this.FRootKey != "" ? inPath.Replace( this.FRootKey , "" ) : inPath );

            return result ;
        }
    }
}
