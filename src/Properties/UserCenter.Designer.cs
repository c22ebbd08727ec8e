namespace UserCenter.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "15.0.0.0")]
    internal sealed partial class UserCenter : global::System.Configuration.ApplicationSettingsBase {
        
        private static UserCenter defaultInstance = ((UserCenter)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new UserCenter())));
        
        public static UserCenter Default {
            get {
                return defaultInstance;
            }
        }
    }
}
