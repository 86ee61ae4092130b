/*
 * Holds fixed test credentials and two ready-made JSON login requests, one with the accepted
 * password and one with a wrong password, for checking a connection.
 */
namespace DataDownloader.Constants
{
    class ConnectionTester
    {
        public const string APP = "ConnectionTester";


        private const string TEST_USERNAME = "tester@downloader.example";
        private const string GOOD_PASSWORD = "YOUR_PASSWORD";
        private const string BAD_PASSWORD = "theWrongPassword";

        /// <summary>
        /// The JSON repeats the credential values inline, so a change to a credential constant must
        /// be made here too.
        /// </summary>
        public const string  JSON_MESSAGE_GOOD_PASSWORD = @"{""auth"":{""user"":""tester@downloader.example"",""pass"":""YOUR_PASSWORD""},""fetch"":{}}";
        public const string JSON_MESSAGE_BAD_PASSWORD = @"{""auth"":{""user"":""tester@downloader.example"",""pass"":""theWrongPassword""},""fetch"":{}}";

    }
}
