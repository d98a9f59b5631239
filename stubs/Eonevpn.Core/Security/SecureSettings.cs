/*
 * Stand-in for the core library's secure settings (Eonevpn.Core.Security). The settings are kept as
 * JSON in a file protected with ProtectedData, in a folder named by the brand under the common
 * application data folder. When the file can't be read or written (as on Linux, where ProtectedData
 * is not supported), that is logged and the settings in memory stay in force.
 */
using Eonevpn.Core.Utils;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text.Json;

namespace Eonevpn.Core.Security
{
    public class SecureOptions
    {
        public string BrandName { get; set; } = string.Empty;
        public string HomeURL { get; set; } = string.Empty;
        public string AdmURL { get; set; } = string.Empty;
        public byte[] Entropy { get; set; } = Array.Empty<byte>();
        public DataProtectionScope Scope { get; set; }
        public string DefaultConnectSelected { get; set; } = string.Empty;
        public string DefaultDisConnectSelected { get; set; } = string.Empty;
        public string AppVersion { get; set; } = string.Empty;
    }

    public class SecureStorage
    {
        public string UserId { get; set; } = string.Empty;
        public bool IsRememberId { get; set; }
        public bool IsAutoLogin { get; set; }
        public string AutoLoginId { get; set; } = string.Empty;
        public string AccessToken { get; set; } = string.Empty;
        public string RefreshToken { get; set; } = string.Empty;
        /// <summary>
        /// "main" or "sub".
        /// </summary>
        public string MemberType { get; set; } = string.Empty;
        public string ConnectKey { get; set; } = string.Empty;
        public string DisconnectKey { get; set; } = string.Empty;
        public bool IsAutoStart { get; set; }
    }

    public static class SecureSettings
    {
        private static readonly object _lock = new();
        private static SecureStorage? _storage;

        public static SecureOptions Options { get; private set; } = new();

        public static event Action<SecureStorage>? OnSettingsChanged;

        public static void Initialize(SecureOptions options)
        {
            lock (_lock)
            {
                Options = options;
                _storage = null;
            }
        }

        /// <summary>
        /// The current settings, read from the file on first use.
        /// </summary>
        public static SecureStorage Load()
        {
            lock (_lock)
            {
                return _storage ??= Read();
            }
        }

        /// <summary>
        /// Applies the change, saves the settings and tells the listeners.
        /// </summary>
        public static void Update(Action<SecureStorage> change)
        {
            SecureStorage storage;
            lock (_lock)
            {
                storage = Load();
                change(storage);
                Save(storage);
            }
            OnSettingsChanged?.Invoke(storage);
        }

        private static string FilePath => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            Options.BrandName,
            "settings.dat");

        private static SecureStorage Read()
        {
            try
            {
                if (File.Exists(FilePath))
                {
                    var json = ProtectedData.Unprotect(File.ReadAllBytes(FilePath), Options.Entropy, Options.Scope);
                    return JsonSerializer.Deserialize<SecureStorage>(json) ?? new SecureStorage();
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("설정 읽기 오류: " + ex.Message);
            }
            return new SecureStorage();
        }

        private static void Save(SecureStorage storage)
        {
            try
            {
                var data = ProtectedData.Protect(JsonSerializer.SerializeToUtf8Bytes(storage), Options.Entropy, Options.Scope);
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath)!);
                File.WriteAllBytes(FilePath, data);
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log("설정 저장 오류: " + ex.Message);
            }
        }
    }
}
