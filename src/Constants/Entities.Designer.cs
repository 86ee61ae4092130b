namespace DataDownloader.Constants
{
    public static class Entities
    {
        public const string WindogFileLogger = "FileLogger";
    }
}
