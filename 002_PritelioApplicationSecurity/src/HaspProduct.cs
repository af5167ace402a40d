using System;
using System.Diagnostics;

namespace Pritelio.Application.Security
{
    //Product informaton for the Hasp key (the application id and user area)
    public class HaspProduct
    {
        private const int numberOfAccessLevels = 3;     //See bug 900 re interaction between new "Full" product level and defaults.

        //Initialises the product data
        //productDongleId  : the product in question
        //productLevel  : the level of the product in question
        public HaspProduct(ProductDongleId productDongleId, ProductLevel productLevel)
        {
            this.productDongleId = productDongleId;
            this.productLevel = productLevel;
        }

        //Application entry number corresponding to the product dongle entry
        public ProductDongleId ProductDongleId
        {
            get { return productDongleId; }
        }

        //Application entry number corresponding to the product level entry
        public ProductLevel ProductLevel
        {
            get { return productLevel; }
        }

        //The NetHasp application entry corresponding to the Product Dongle Id and level.
        public int ApplicationId
        {
            [DebuggerStepThrough]
            get
            {
                // Three ids per dongle id, so the level must be below 3 or it lands on the next
                // dongle's ids. Dongle id 5 with a level value of 2 gives 17.
                return ((int)ProductDongleId * numberOfAccessLevels) + ((int)ProductLevel);
            }
        }

        private readonly ProductDongleId productDongleId = ProductDongleId.NoProduct;
        private readonly ProductLevel productLevel = ProductLevel.Full;
    }
}
