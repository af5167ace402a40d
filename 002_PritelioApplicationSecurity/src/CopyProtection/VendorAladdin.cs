using Pritelio.Application.Security;
using System;

namespace CopyProtection
{
	public class VendorAladdin : IVendor, IDisposable
	{
	    private readonly SecurityManager manager;

	    public VendorAladdin(AladdinAuthorizationValues authorizationValues, HaspQuestioner haspQuestioner)
	    {
	        manager = new SecurityManager(haspQuestioner, authorizationValues);
	    }

	    ~VendorAladdin()
	    {
	        Dispose(false);
	    }

		public string Name
		{
			get { return "Aladdin dongle"; }
		}

        public string PublicSecurityKey
        {
            get
            {
                // Any failure reading the key yields an empty string rather than an exception.
                try
                {
                    return manager.SecurityId;
                }
                catch (Exception)
                {
                    return String.Empty;
                }
            }
        }

		public string ModuleReport()
		{
			return "";
		}

		public bool IsModuleLicensed(int moduleNumber)
		{
            // The number is cast to ProductOptions without any range check.
            return manager.IsModuleLicensed((ProductOptions)moduleNumber);
		}

		public ILicense CreateLicense()
		{
		    try
		    {
		        // A false result falls through to the "no dongle found" error. Only the two
		        // exception types caught below become licence errors; any other exception reaches
		        // the caller.
		        if (manager.CanRunProduct())
		        {
		            return new UnlimitedAuthorization();
		        }
		    }
		    catch (SecurityException e)
		    {
		        return new AuthorizationError(e.Message);
		    }
            catch (HaspProgrammingException e)
            {
                return new AuthorizationError(e.Message);
            }
			return new AuthorizationError("no dongle found");
		}

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The finalizer passes false, so the manager is disposed only through an explicit Dispose
        /// call.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                manager.Dispose();
            }
        }

    }
}
