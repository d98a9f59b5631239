/*
 * Registers the program under the current user's Run key, so that Windows starts it at sign-in.
 */
using Eonevpn.Core.Utils;
using Microsoft.Win32;
using System;

namespace ELSAZO.App.Services.Implements
{
    public static class AutoStartManager
    {
        /// <summary>
        /// The per-user Run key, so no administrator rights are needed.
        /// </summary>
        private const string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";

        public static void RegisterAutoStart(string name)
        {
            try
            {
                // CreateSubKey opens the key, or creates it when it is missing.
                using var key = Registry.CurrentUser.CreateSubKey(RunKey);
                // The path is put in double quotes so that a path with spaces reads as one
                // program; a repeat call overwrites the earlier value under the same name.
                key.SetValue(name, $"\"{Environment.ProcessPath}\"");
            }
            catch (Exception ex)
            {
                // Failures are only logged, so the caller is not told that registration failed.
                LogManager.Instance.Log("자동 실행 등록 오류: " + ex.Message);
            }
        }

        public static void UnregisterAutoStart(string name)
        {
            try
            {
                using var key = Registry.CurrentUser.OpenSubKey(RunKey, true);
                // When the key is missing, OpenSubKey gives null and nothing is done; passing
                // false means a missing value does not throw.
                key?.DeleteValue(name, false);
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("자동 실행 해제 오류: " + ex.Message);
            }
        }
    }
}
