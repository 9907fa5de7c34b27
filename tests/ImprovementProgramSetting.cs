using System;
using Microsoft.Win32;

namespace JaldeMex.SutBrick.Tests
{
    /// <summary>
    /// Sets EnableImprovementProgram for a test and puts the value it found back on Dispose.
    /// </summary>
    sealed class ImprovementProgramSetting : IDisposable
    {
        const string KeyName = @"SOFTWARE\JaldeMex\Operation Advisor";
        const string ValueName = "EnableImprovementProgram";
        readonly object original;

        public ImprovementProgramSetting()
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(KeyName))
            {
                original = key.GetValue(ValueName);
            }
        }

        /// <summary>Writes the value (null deletes it) and lets the watcher read it.</summary>
        public void Set(object value, bool informClientsOnChange = false)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(KeyName))
            {
                if (value == null)
                {
                    key.DeleteValue(ValueName, false);
                }
                else
                {
                    key.SetValue(ValueName, value);
                }
            }
            ImprovementProgramWatcher.RefreshSutUploadAllowedForUnitTestsOnly(informClientsOnChange);
        }

        public void Dispose()
        {
            Set(original);
        }
    }
}
