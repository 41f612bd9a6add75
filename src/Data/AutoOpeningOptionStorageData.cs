/*
 * Holds the options of the automatic opening tool as one flat record whose properties the
 * Revit.ES.Extension Schema and Field attributes map onto a Revit extensible storage schema, so a
 * document can save the choices and load them back. Nothing here reads or checks the values:
 * switches are plain booleans and every size, offset, interval or distance is kept as text, which
 * leaves parsing and validation to the code that fills or uses the record.
 */
using Revit.ES.Extension.Attributes;
using System.Collections.Generic;

namespace EllaNia.Data
{
    /// <summary>
    /// The GUID names the stored schema, and saved data is only found again by a schema with the
    /// same GUID; Revit does not let a schema change its fields once it exists, so adding, renaming
    /// or retyping a property here generally calls for a new GUID and a way to carry old data over.
    /// </summary>
    [Schema("1596ed6b-8302-e2f6-dff1-7be0baeeff8c", "AutoOpeningOptionStorageData", Documentation = "一键开洞窗口选项")]
    public class AutoOpeningOptionStorageData : Revit.ES.Extension.IRevitEntity
    {
        [Field(Documentation = "按机电管线开洞")]
        public bool IsPickPipelineMode { get; set; }

        [Field(Documentation = "按建筑构件开洞")]
        public bool IsPickComponentMode { get; set; }

        [Field(Documentation = "是否拾取管道")]
        public bool IsPipeAble { get; set; }

        [Field(Documentation = "是否拾取风管")]
        public bool IsDuctAble { get; set; }

        [Field(Documentation = "是否拾取桥架")]
        public bool IsCableTrayAble { get; set; }

        [Field(Documentation = "是否拾取结构墙")]
        public bool IsStructWallAble { get; set; }

        [Field(Documentation = "是否拾取建筑墙")]
        public bool IsArchWallAble { get; set; }

        [Field(Documentation = "是否拾取梁")]
        public bool IsBeamAble { get; set; }

        [Field(Documentation = "开洞构件位置：是否在当前项目中")]
        public bool OpeningInProject { get; set; }

        [Field(Documentation = "开洞构件位置：是否在链接文件中")]
        public bool OpeningInLinkDoc { get; set; }

        [Field(Documentation = "管道设置-自动开洞")]
        public bool IsAutoOpeningSize_Pipe { get; set; }

        [Field(Documentation = "管道设置-指定尺寸")]
        public bool IsSpecifyPipeDiameter { get; set; }

        /// <summary>
        /// Text values like this one and the diameters, offsets and distances below are stored as
        /// they are, so an empty or non-numeric string survives a save and load unchanged and must
        /// be handled where it is parsed.
        /// </summary>
        [Field(Documentation = "管道设置-洞口类型下拉框当前项")]
        public string PipeOpeningType { get; set; }

        [Field(Documentation = "管道设置-指定直径")]
        public string PipeOpeningDiameter { get; set; }

        /// <summary>
        /// Each size table is saved as a flat list of strings; how one table row is packed into a
        /// string is decided by the code that writes and reads the list.
        /// </summary>
        [Field(Documentation = "管道洞口尺寸设置-圆形洞口")]
        public List<string> RoundOpenSizeDict { get; set; }

        [Field(Documentation = "管道洞口尺寸设置-矩形洞口")]
        public List<string> RectOpenSizeDict { get; set; }

        [Field(Documentation = "是否限制管径≤__mm不开洞")]
        public bool IsFilterTooSmallPipe { get; set; }

        [Field(Documentation = "进行管道开洞的管径最小值")]
        public string TooSmallPipeDiameter { get; set; }

        [Field(Documentation = "风管设置-自动开洞")]
        public bool IsAutoOpeningSize_Duct { get; set; }

        [Field(Documentation = "风管设置-指定尺寸")]
        public bool IsSpecifyDuctDiameter { get; set; }

        [Field(Documentation = "风管设置-自动开洞的洞口相对风管大小偏移值")]
        public string DuctOpeningSizeOffset { get; set; }

        [Field(Documentation = "风管设置-指定的直径或宽")]
        public string DuctOpeningWidth { get; set; }

        [Field(Documentation = "风管设置-指定的 高")]
        public string DuctOpeningHeight { get; set; }

        [Field(Documentation = "桥架设置-自动开洞")]
        public bool IsAutoOpeningSize_CableTray { get; set; }

        [Field(Documentation = "桥架设置-自动开洞")]
        public bool IsSpecifyCableTrayDiameter { get; set; }

        [Field(Documentation = "桥架设置-洞口相对桥架大小的偏移值")]
        public string CableTrayOpeningSizeOffset { get; set; }

        [Field(Documentation = "桥架设置--指定的桥架洞口宽度")]
        public string CableTrayOpeningWidth { get; set; }

        [Field(Documentation = "桥架设置--指定的桥架洞口高度")]
        public string CableTrayOpeningHeight { get; set; }

        [Field(Documentation = "是否尺寸取整")]
        public bool IsSizeRouning { get; set; }

        [Field(Documentation = "尺寸取整的单位间隔值")]
        public string RoundInterval { get; set; }

        [Field(Documentation = "半穿构件是否开洞")]
        public bool IsEmbedOpening { get; set; }

        [Field(Documentation = "是否合并洞口")]
        public bool IsMergeOpening { get; set; }

        [Field(Documentation = "合并洞口距离")]
        public string MergeDistance { get; set; }

        [Field(Documentation = "边缘外扩值")]
        public string GlobalOffset { get; set; }
    }
}
