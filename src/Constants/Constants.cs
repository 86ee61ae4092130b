/*
 * Declares a Constants class that currently holds no members.
 */
namespace DataDownloader.Constants
{
    class Constants
    {
    }
}
