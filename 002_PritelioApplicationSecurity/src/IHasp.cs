/*
 * Contract for a disposable licence dongle. Callers can detect drivers and the key, and ask which
 * products, levels, user counts, embargo numbers and option flags it grants. They can also clear
 * the dongle, register it, and program products and options into it.
 */
using System;

namespace Pritelio.Application.Security
{
    public interface IHasp : IDisposable
    {
        string SecurityId { get; }
        ProductOptions AllOptions { get; }
        HaspType HaspType { get; }

        bool HaveHaspDrivers();
        bool Present();
        bool CanRunProduct(LeveledProduct productNumber);
        bool CanRunProductReporting(LeveledProduct productNumber);

        bool CanRunMultipleProducts(ProductLevel level, params ProductNumber[] productNumber);
        int NumberOfUsers(ProductNumber productNumber, ProductLevel level);
        int EmbargoNumber(ProductNumber productNumber);
        bool IsOptionOn(ProductOptions options);
        void Clear();
        void RegisterDongle();
        void ProgramMultipleProducts(ProductLevel level, int users, params ProductNumber[] productNumber);
        void ProgramOptions(byte options);
    }
}
