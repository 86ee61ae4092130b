/*
 * Ranks how serious a recorded exception is, from Unknown through High.
 */
namespace DataDownloader.Common
{
    public enum ExceptionSeverity
    {
        Unknown,
        Low,
        Medium,
        High
    }
}
