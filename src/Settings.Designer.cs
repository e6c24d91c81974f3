namespace DataExchange {
    
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("ICSharpCode.SettingsEditor.SettingsCodeGeneratorTool", "4.2.2.8818")]
    public sealed class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ODT_EvaluateEquations {
            get {
                return ((bool)(this["ODT_EvaluateEquations"]));
            }
            set {
                this["ODT_EvaluateEquations"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ODT_ImageForMath {
            get {
                return ((bool)(this["ODT_ImageForMath"]));
            }
            set {
                this["ODT_ImageForMath"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ODT_ImageForText {
            get {
                return ((bool)(this["ODT_ImageForText"]));
            }
            set {
                this["ODT_ImageForText"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int TeX_DefinitionSymbol {
            get {
                return ((int)(this["TeX_DefinitionSymbol"]));
            }
            set {
                this["TeX_DefinitionSymbol"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public int TeX_FormulaEnumeration {
            get {
                return ((int)(this["TeX_FormulaEnumeration"]));
            }
            set {
                this["TeX_FormulaEnumeration"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public int TeX_TextLanguage {
            get {
                return ((int)(this["TeX_TextLanguage"]));
            }
            set {
                this["TeX_TextLanguage"] = value;
            }
        }
    }
}
