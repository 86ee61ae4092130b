using System;
using System.Collections.Generic;
using System.IO;
using DataDownloader.Helpers;
using GalaSoft.MvvmLight.Messaging;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DataDownloader.Tests
{
    /// <summary>
    ///     Each test starts with no settings or orders file and a fresh default messenger, so view
    ///     models of an earlier test hear nothing; the machine's own files are put back after it.
    /// </summary>
    public abstract class ProgramState : IDisposable
    {
        private readonly Dictionary<string, byte[]> _machineFiles = new Dictionary<string, byte[]>();

        protected ProgramState()
        {
            foreach (string file in new[] { SettingsFile, OrdersFile })
            {
                if (File.Exists(file))
                {
                    _machineFiles[file] = File.ReadAllBytes(file);
                }
            }
            Clear();
        }

        public static string SettingsFile => WDDHelpers.GetSettingsFolder() + "\\" + WDDHelpers.GetSettingsFileNameXML();

        public static string OrdersFile => WDDHelpers.GetSettingsFolder() + "\\" + WDDHelpers.GetOrdersFileNameXML();

        public void Dispose()
        {
            Clear();
            foreach (KeyValuePair<string, byte[]> file in _machineFiles)
            {
                File.WriteAllBytes(file.Key, file.Value);
            }
        }

        private static void Clear()
        {
            Messenger.Reset();
            File.Delete(SettingsFile);
            File.Delete(OrdersFile);
        }
    }
}
