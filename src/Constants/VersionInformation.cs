using System;

namespace DataDownloader.Constants
{
    class VersionInformation
    {
        public const String PRODUCT_NAME = "Garvodex Data Downloader";
        public const String VERSION_MAJOR = "5";
        private const String VERSION_MINOR = "0";
        private const String VERSION_BUGFIX = "1";

        /// <summary>
        /// VERSION_RELEASE_TYPE: alpha, beta, release0, release1, ... 
        /// </summary>
        private const String VERSION_RELEASE_TYPE = "release";

        /// <summary>
        /// Joins to "5.0.1"; every part is const, so the result is a compile-time constant.
        /// </summary>
        public const String VERSION = VERSION_MAJOR + "." + VERSION_MINOR + "." + VERSION_BUGFIX;
        /// <summary>
        /// Yields "Version 5.0.1 - release".
        /// </summary>
        public const String VERSION_DESCRIPTION = "Version " + VERSION + " - " + VERSION_RELEASE_TYPE;
        public const String BUILD_DATE = "March 22, 2023";
        public const String COMPANY_COPYRIGHT = "Copyright © 2023 Northwind Ltd";
    }
}
