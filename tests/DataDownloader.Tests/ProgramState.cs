using System;
using System.IO;
using DataDownloader.Helpers;
using GalaSoft.MvvmLight.Messaging;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DataDownloader.Tests
{
    /// <summary>
    ///     Each test starts and ends with no settings or orders file and a fresh default messenger,
    ///     so view models of an earlier test hear nothing.
    /// </summary>
    public abstract class ProgramState : IDisposable
    {
        protected ProgramState()
        {
            Clear();
        }

        public static string SettingsFile => WDDHelpers.GetSettingsFolder() + "\\" + WDDHelpers.GetSettingsFileNameXML();

        public static string OrdersFile => WDDHelpers.GetSettingsFolder() + "\\" + WDDHelpers.GetOrdersFileNameXML();

        public void Dispose()
        {
            Clear();
        }

        private static void Clear()
        {
            Messenger.Reset();
            File.Delete(SettingsFile);
            File.Delete(OrdersFile);
        }
    }
}
