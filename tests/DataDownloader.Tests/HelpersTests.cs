/*
 * Tests of the helper classes: encryption round trips, reading values after command-line flags,
 * collecting error reports both by direct call and over the MVVM Light messenger, and the Raise
 * extension on event handlers. Because the class derives from ProgramState, each test starts with
 * a reset default messenger and no settings or orders file, so registrations from earlier tests
 * cannot add to the counts checked here.
 */
using System;
using System.Collections.Generic;
using DataDownloader.Common;
using DataDownloader.Helpers;
using DataDownloader.Helpers.EventCommands;
using DataDownloader.Helpers.ExceptionManagment.Messages;
using DataDownloader.Helpers.ExceptionManagment.Model;
using DataDownloader.Helpers.ExceptionManagment.Service;
using GalaSoft.MvvmLight.Messaging;
using Xunit;

namespace DataDownloader.Tests
{
    public class HelpersTests : ProgramState
    {
        [Fact]
        public void EncryptedTextDecryptsWithTheSameKeyAndIsLongEvenWhenEmpty()
        {
            EncryptionHelper helper = new EncryptionHelper();

            string cipher = helper.Encrypt("user@example.com", "key");
            // Encrypting the same text with the same key twice must give different cipher texts,
            // so two cipher texts cannot be compared to learn whether their plain texts match;
            // only Decrypt recovers the text.
            Assert.NotEqual(cipher, helper.Encrypt("user@example.com", "key"));
            Assert.Equal("user@example.com", helper.Decrypt(cipher, "key"));

            // Null plain text is accepted. It still yields a cipher longer than 30 characters and
            // decrypts to "" rather than null.
            string empty = helper.Encrypt(null, "key");
            Assert.True(empty.Length > 30);
            Assert.Equal("", helper.Decrypt(empty, "key"));
        }

        [Fact]
        public void CommandLineValuesFollowTheirFlags()
        {
            FileFunctions functions = new FileFunctions();
            List<string> flags = new List<string> { "-a", "-o" };

            List<string> values = new List<string>();
            // Values come back in the order of the flags list, not the order on the command line:
            // "-o" comes first here, but "-a" is first in flags, so the result is 42.25 then
            // -73.5.
            Assert.True(functions.RetrieveCommandLineVariables(new[] { "DataDownloader.exe", "-o", "-73.5", "-a", "42.25" }, flags, ref values));
            Assert.Equal(new[] { "42.25", "-73.5" }, values);

            values = new List<string>();
            // A flag with no value after it adds nothing but still returns true.
            Assert.True(functions.RetrieveCommandLineVariables(new[] { "DataDownloader.exe", "-a", "-o" }, flags, ref values));
            Assert.Empty(values);

            // A bare value with no flag before it makes the call return false.
            Assert.False(functions.RetrieveCommandLineVariables(new[] { "DataDownloader.exe", "42" }, flags, ref values));
        }

        [Fact]
        public void ErrorReportsAreCollectedDirectlyAndOverTheMessenger()
        {
            List<string> notified = new List<string>();
            // Registration uses this test as recipient. Each report, whether added directly or
            // sent as a message, is expected to raise exactly one UpdateExceptionViewerMessage.
            Messenger.Default.Register<UpdateExceptionViewerMessage>(this, message => notified.Add(message.Source));
            ExceptionManagementService service = new ExceptionManagementService();

            service.AddException("direct", "inner", "module", ExceptionSeverity.High);
            Messenger.Default.Send(new ExceptionManagementMessage
            {
                exceptionData = new ExceptionManagementData { ExceptionMessage = "sent", Module = "other", Severity = ExceptionSeverity.Low }
            });

            List<ExceptionManagementData> list = service.GetExceptionList();
            // The list keeps arrival order. A report sent over the messenger keeps its own
            // severity, Low here, rather than taking one from the service.
            Assert.Equal(new[] { "direct", "sent" }, list.ConvertAll(e => e.ExceptionMessage));
            Assert.Equal(ExceptionSeverity.Low, list[1].Severity);
            Assert.Equal(2, notified.Count);
            // The first notification names the service itself as its source, through its ToString.
            Assert.Equal(service.ToString(), notified[0]);

            service.ClearExceptionList();
            Assert.Empty(service.GetExceptionList());
        }

        [Fact]
        public void RaiseCallsTheHandlerWithItsSenderAndNoHandlerIsQuiet()
        {
            object received = null;
            EventHandler handler = (sender, e) => received = sender;

            handler.Raise(this);
            ((EventHandler)null).Raise(this);

            Assert.Same(this, received);
        }
    }
}
