/*
 * Answers product questions by reading the configuration reader on every call, so values follow
 * later changes to it. Flag properties read the Application section and default to true, except
 * IsCOMAvailable, which defaults to false. GetProductAttribute maps a category number to one
 * setting.
 */
namespace GalnoRix
{
	using ShineOn.Rtl;
	using MELRILIXNative;

    public class TCCHProductVersion : ICCHProductVersion, ICCHProductInfo
    {
        private const int PRODUCT = 0;
		private const int PRODUCT_TYPE = 1;
		
		private const int CURATEUR = 101;
		private const int TAXPREPCONNECT = 102;
		
        protected ICCHConfigurationReader FConfig = null;
        public bool IsDemo
        {
            get {
				return FConfig.AsBoolean("Application", "IsDemo", true) ;}
            
        }
        
        public bool IsEducative
        {
            get {return FConfig.AsBoolean("Application", "IsEducative", true);}
            
        }

        public bool IsNetwork
        {
            get {
				return FConfig.AsBoolean("Application", "IsNetwork", true) ;}
            
        }

        public bool IsNetworkRegular
        {
            get {return FConfig.AsBoolean("Application", "IsNetworkRegular", true);}
            
        }

        public bool IsNetworkAdvanced
        {
            get {return FConfig.AsBoolean("Application", "IsNetworkAdvanced", true);}
            
        }

        public bool IsEFileGovernment
        {
            get {return FConfig.AsBoolean("Application", "IsEFILEGovernment", true);}
            
        }
		
		public int ProductType
		{
			get {return FConfig.AsInteger("Application", "ProductType", 0);}
		}

		public bool IsCOMAvailable
		{
			get { return FConfig.AsBoolean("Application", "IsCOMAvailable", false); }
		}


        public TCCHProductVersion(ICCHConfigurationReader aConfig)
        {
            FConfig = aConfig;
        }

        /// <summary>
        /// Category 0 reads Application/Product (default 0), 1 reads ProductType, and 101 reads
        /// General/PublicTrustee. Category 102 yields 1 only when General/DownloadARCRQ (default
        /// true) and Import/EnableDownload (default false) are both true. Any other category
        /// returns -1; e.g. with EnableDownload unset, 102 gives 0.
        /// </summary>
        public virtual int GetProductAttribute(int Category)
        {
			int Result;
			if(Category == PRODUCT)
			{
				Result = FConfig.AsInteger("Application", "Product", PRODUCT);
			}
			else if(Category == PRODUCT_TYPE)
			{
				Result = FConfig.AsInteger("Application", "ProductType", 0);
			}
			else if(Category == TAXPREPCONNECT)
			{
				if ((FConfig.AsBoolean("General", "DownloadARCRQ", true)) && FConfig.AsBoolean("Import", "EnableDownload", false))
				{
					Result = 1;
				}
				else
				{
					Result = 0;
				}
			}
			else if (Category == CURATEUR)
			{
				Result = FConfig.AsInteger("General", "PublicTrustee", 0);    
			}
			else
			{
				Result = -1;
			}
			return Result;
		}

        /// <summary>
        /// Returns true for every value; subclasses can override it to filter.
        /// </summary>
        public virtual bool isAvailableForCurrentApp(int aBitmapVal)
        {
            return true;
        }
    }
}
