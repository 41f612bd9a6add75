using Autodesk.Revit.DB;
using Revit.ES.Extension;

namespace EllaNia.Data
{
    /// <summary>
    /// Keeps the auto-opening options on an element (the project information) as an
    /// extensible-storage entity.
    /// </summary>
    public static class OptionStorageDataHelper
    {
        public static void SetOptions(Element element, AutoOpeningOptionStorageData data)
        {
            using (var trans = new Transaction(element.Document, "保存开洞设置"))
            {
                trans.Start();
                element.SetEntity(data);
                trans.Commit();
            }
        }
    }
}
