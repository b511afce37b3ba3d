/*
 * Serving grades whose values rise from 0 to 3, Bad to Perfect.
 */
namespace IxlaRen.HexagonalCapFactory
{
    public enum ServingResult
    {
        Bad,
        Okay,
        Good,
        Perfect
    }
}
