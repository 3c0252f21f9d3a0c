/*
 * Internal enum choosing between two payment account kinds: Alipay or PayPal.
 */
namespace WP8_Battery.Model
{
    internal enum PaymentAccountType
    {
        Alipay,
        PayPal
    }
}
