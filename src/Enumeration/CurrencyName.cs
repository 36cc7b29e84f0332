/*
 * Lists six currencies, numbered 0 to 5 in declared order.
 */
namespace Allavo.Bacps.CbsMiddleware.CbsProviderProxy.Enumeration
{
    public enum CurrencyName
    {
        BDT = 0,
        USD = 1,
        CAD = 2,
        JPY = 3,
        GBP = 4,
        EUR = 5
    };
}
