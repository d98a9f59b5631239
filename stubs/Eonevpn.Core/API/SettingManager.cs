/*
 * Stand-in for the core library's start-up settings manager (Eonevpn.Core.API): the update check
 * against the admin API and the clean-up of leftover files beside the program.
 */
using Eonevpn.Core.API.ApiModels;
using Eonevpn.Core.Security;
using Eonevpn.Core.Utils;
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace Eonevpn.Core.API
{
    public class SettingManager : ApiClientBase
    {
        private readonly string _brandName;

        public SettingManager(string brandName)
        {
            _brandName = brandName;
        }

        /// <summary>
        /// When the API names a version newer than the program's and the updater lies beside the
        /// program, starts the updater and ends the program. A failure is logged and start-up goes on.
        /// </summary>
        public async Task CheckForUpdatesAsync(string updaterName, int appType)
        {
            try
            {
                using var response = await SendAsync(HttpMethod.Get, $"{ApiPaths.AppVersion}?appType={appType}");
                var latest = (await ReadAsync<VersionResponse>(response))?.Data?.Version;
                if (!Version.TryParse(latest, out var latestVersion) ||
                    !Version.TryParse(SecureSettings.Options.AppVersion, out var currentVersion) ||
                    latestVersion <= currentVersion)
                    return;

                var updater = Path.Combine(AppContext.BaseDirectory, updaterName + ".exe");
                if (!File.Exists(updater))
                {
                    LogManager.Instance.Log($"[{_brandName}] 업데이트 {latestVersion}: {updater} 없음");
                    return;
                }

                Process.Start(new ProcessStartInfo(updater) { UseShellExecute = true });
                Environment.Exit(0);
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log($"[{_brandName}] 업데이트 확인 오류: {ex.Message}");
            }
        }

        /// <summary>
        /// Deletes the named files beside the program where they exist.
        /// </summary>
        public void DeleteFiles(string[] names)
        {
            foreach (var name in names)
                DeleteSafe(Path.Combine(AppContext.BaseDirectory, name));
        }

        /// <summary>
        /// Deletes the files in the folder beside the program, logging any it can't.
        /// </summary>
        public void DeleteCurrentDirectoryFilesSafe(string folder)
        {
            var path = Path.Combine(AppContext.BaseDirectory, folder);
            if (!Directory.Exists(path)) return;
            foreach (var file in Directory.GetFiles(path))
                DeleteSafe(file);
        }

        private void DeleteSafe(string file)
        {
            try
            {
                if (File.Exists(file)) File.Delete(file);
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log($"[{_brandName}] 파일 삭제 실패 {file}: {ex.Message}");
            }
        }
    }
}
