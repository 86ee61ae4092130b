namespace DataDownloader.Constants
{
    class Licensing
    {
        /// <summary>
        ///     "ALL" Option code that unlocks this tool - if the Garvodex License unlocks 'ALL', this open is unlocked
        /// </summary>
        public const int OPT_MCP = 15;
    }
}
