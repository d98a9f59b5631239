using System.CodeDom.Compiler;
using System.Runtime.CompilerServices;

namespace ELSAZO.App.Properties
{
    [CompilerGenerated]
    [GeneratedCode("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.13.0.0")]
    internal sealed partial class Settings : System.Configuration.ApplicationSettingsBase
    {
        // 싱글톤 인스턴스
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        // 생성자
        public Settings()
        {
        }

        /// <summary>
        /// 전역 Default 속성 (Settings.Default.xxx 접근용)
        /// </summary>
        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }
    }
}
