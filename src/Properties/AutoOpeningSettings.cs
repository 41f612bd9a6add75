/*
 * Holds the auto-opening panel's options as per-user settings on .NET's ApplicationSettingsBase,
 * all reached through the one shared Default instance. Every property reads and writes the base
 * indexer under a key spelled exactly like the property, and its attributes give the scope and the
 * text the value starts from before anything is stored. Flags are bool, while sizes, distances and
 * size tables are kept as strings, so whoever reads them must parse the numbers. New values stay
 * in memory until Save is called on the instance, after which later sessions get them back.
 */
using System.Configuration;

namespace EllaNia.Properties
{
    /// <summary>
    /// Per-user options of the auto-opening panel. Defaults are the panel's initial options; the size
    /// tables are comma-joined rows.
    /// </summary>
    internal sealed class AutoOpeningSettings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the instance so that reads and writes from several threads are
        /// serialized. Every caller shares this one object, including its unsaved values.
        /// </summary>
        public static AutoOpeningSettings Default { get; } = (AutoOpeningSettings)Synchronized(new AutoOpeningSettings());

        /// <summary>
        /// UserScopedSetting keeps a separate value for each user. DefaultSettingValue is text that
        /// the settings system converts to the property's type, so "False" becomes false.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool IsPickPipelineMode
        {
            // The indexer key must match the property name exactly, or the lookup fails at run
            // time with SettingsPropertyNotFoundException.
            get => (bool)this["IsPickPipelineMode"];
            set => this["IsPickPipelineMode"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool IsPipeAble
        {
            get => (bool)this["IsPipeAble"];
            set => this["IsPipeAble"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool IsDuctAble
        {
            get => (bool)this["IsDuctAble"];
            set => this["IsDuctAble"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool IsCableTrayAble
        {
            get => (bool)this["IsCableTrayAble"];
            set => this["IsCableTrayAble"] = value;
        }

        /// <summary>
        /// Of the two pick modes, the component one starts on and IsPickPipelineMode starts off.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool IsPickComponentMode
        {
            get => (bool)this["IsPickComponentMode"];
            set => this["IsPickComponentMode"] = value;
        }

        /// <summary>
        /// Among the element kinds, structural walls start off, while architectural walls and beams
        /// start on.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool IsStructWallAble
        {
            get => (bool)this["IsStructWallAble"];
            set => this["IsStructWallAble"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool IsArchWallAble
        {
            get => (bool)this["IsArchWallAble"];
            set => this["IsArchWallAble"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool IsBeamAble
        {
            get => (bool)this["IsBeamAble"];
            set => this["IsBeamAble"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool OpeningInProject
        {
            get => (bool)this["OpeningInProject"];
            set => this["OpeningInProject"] = value;
        }

        /// <summary>
        /// OpeningInProject and OpeningInLinkDoc can both be true at once, because nothing here
        /// makes them exclusive.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool OpeningInLinkDoc
        {
            get => (bool)this["OpeningInLinkDoc"];
            set => this["OpeningInLinkDoc"] = value;
        }

        /// <summary>
        /// Kept as free text rather than a fixed set of choices. The default is the Chinese text
        /// given, and any other string is stored without a check.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("矩形洞口")]
        public string PipeOpeningType
        {
            get => (string)this["PipeOpeningType"];
            set => this["PipeOpeningType"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool IsAutoOpeningSize_Pipe
        {
            get => (bool)this["IsAutoOpeningSize_Pipe"];
            set => this["IsAutoOpeningSize_Pipe"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool IsSpecifyPipeDiameter
        {
            get => (bool)this["IsSpecifyPipeDiameter"];
            set => this["IsSpecifyPipeDiameter"] = value;
        }

        /// <summary>
        /// Numeric options are strings, so "1000" is stored as text. A value that is not a number
        /// is accepted here and only fails where it is parsed.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("1000")]
        public string PipeOpeningDiameter
        {
            get => (string)this["PipeOpeningDiameter"];
            set => this["PipeOpeningDiameter"] = value;
        }

        /// <summary>
        /// Holds comma-separated rows, each made of two numbers split by '|'. The default holds
        /// four rows, from 40|100 through 300|400.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("40|100,100|200,200|300,300|400")]
        public string RoundOpenSizeDict
        {
            get => (string)this["RoundOpenSizeDict"];
            set => this["RoundOpenSizeDict"] = value;
        }

        /// <summary>
        /// Uses the same row form as RoundOpenSizeDict but with three numbers per row, for example
        /// 40|100|100. The rows are only text here, so their count and form are never checked.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("40|100|100,100|200|200,200|300|300,300|400|400")]
        public string RectOpenSizeDict
        {
            get => (string)this["RectOpenSizeDict"];
            set => this["RectOpenSizeDict"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool IsFilterTooSmallPipe
        {
            get => (bool)this["IsFilterTooSmallPipe"];
            set => this["IsFilterTooSmallPipe"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("50")]
        public string TooSmallPipeDiameter
        {
            get => (string)this["TooSmallPipeDiameter"];
            set => this["TooSmallPipeDiameter"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool IsAutoOpeningSize_Duct
        {
            get => (bool)this["IsAutoOpeningSize_Duct"];
            set => this["IsAutoOpeningSize_Duct"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool IsSpecifyDuctDiameter
        {
            get => (bool)this["IsSpecifyDuctDiameter"];
            set => this["IsSpecifyDuctDiameter"] = value;
        }

        /// <summary>
        /// The duct and cable-tray groups mirror each other: automatic size on, specified size off,
        /// an offset of "100", and a width and height of "1000".
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("100")]
        public string DuctOpeningSizeOffset
        {
            get => (string)this["DuctOpeningSizeOffset"];
            set => this["DuctOpeningSizeOffset"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("1000")]
        public string DuctOpeningWidth
        {
            get => (string)this["DuctOpeningWidth"];
            set => this["DuctOpeningWidth"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("1000")]
        public string DuctOpeningHeight
        {
            get => (string)this["DuctOpeningHeight"];
            set => this["DuctOpeningHeight"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool IsAutoOpeningSize_CableTray
        {
            get => (bool)this["IsAutoOpeningSize_CableTray"];
            set => this["IsAutoOpeningSize_CableTray"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool IsSpecifyCableTrayDiameter
        {
            get => (bool)this["IsSpecifyCableTrayDiameter"];
            set => this["IsSpecifyCableTrayDiameter"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("100")]
        public string CableTrayOpeningSizeOffset
        {
            get => (string)this["CableTrayOpeningSizeOffset"];
            set => this["CableTrayOpeningSizeOffset"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("1000")]
        public string CableTrayOpeningWidth
        {
            get => (string)this["CableTrayOpeningWidth"];
            set => this["CableTrayOpeningWidth"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("1000")]
        public string CableTrayOpeningHeight
        {
            get => (string)this["CableTrayOpeningHeight"];
            set => this["CableTrayOpeningHeight"] = value;
        }

        /// <summary>
        /// IsSizeRouning is spelled the same in the property and in its key. Changing either one
        /// alone breaks the lookup, and renaming both makes values saved under the old key
        /// unreachable.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool IsSizeRouning
        {
            get => (bool)this["IsSizeRouning"];
            set => this["IsSizeRouning"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("100")]
        public string RoundInterval
        {
            get => (string)this["RoundInterval"];
            set => this["RoundInterval"] = value;
        }

        /// <summary>
        /// Embedding and merging both start on. Merging is paired with MergeDistance below.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool IsEmbedOpening
        {
            get => (bool)this["IsEmbedOpening"];
            set => this["IsEmbedOpening"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool IsMergeOpening
        {
            get => (bool)this["IsMergeOpening"];
            set => this["IsMergeOpening"] = value;
        }

        /// <summary>
        /// Defaults to "200" as text. GlobalOffset has the same default but its own key, so
        /// changing one leaves the other unchanged.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("200")]
        public string MergeDistance
        {
            get => (string)this["MergeDistance"];
            set => this["MergeDistance"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("200")]
        public string GlobalOffset
        {
            get => (string)this["GlobalOffset"];
            set => this["GlobalOffset"] = value;
        }
    }
}
