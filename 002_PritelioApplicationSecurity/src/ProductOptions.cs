/*
 * Option bits a dongle can enable, combined with bitwise OR, where None means no option.
 */
using System;

namespace Pritelio.Application.Security
{
    [Flags]
    public enum ProductOptions
    {
        None = 0,
        Csa = 0x01,
        Inca = 0x02,
        Picking = 0x04,
        SameSpots = 0x08,
        AutoAlign = 0x10,
        Editing = 0x20
    }
}
