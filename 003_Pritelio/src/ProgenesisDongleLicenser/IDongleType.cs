/*
 * Describes one attached dongle: display title and detail lines, the underlying hasp, and
 * licensing status for the main product and Metlin.
 */
namespace Pritelio.ProgenesisDongleLicenser
{
    using Pritelio.Application.Security;
    using System.Collections.Generic;

    public interface IDongleType
    {
        string Title { get; }

        IEnumerable<string> Details { get; }

        IHasp Hasp { get; }

        IProductDongleStatus MainProductDongleStatus { get; }

        IProductDongleStatus MetlinProductDongleStatus { get; }
    }
}
