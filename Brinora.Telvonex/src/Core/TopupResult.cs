/*
 * Byte result codes for a top-up, where zero is SUCCESS.
 */
namespace Brinora.Telvonex.Core
{
    public enum TopupResult: byte
    {
        SUCCESS = 0,
        FAILED_INVALID_PIN,     
        FAILED_INVALID_USERNAME,
        FAILED_UNDER_MAINTAIN, 
    }
}
