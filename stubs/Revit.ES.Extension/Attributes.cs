// Replacement for the Revit.ES.Extension package (extensible-storage entities described by
// attributes), which the package registry does not serve. Only what EllaNia uses is here.
using System;

namespace Revit.ES.Extension
{
    /// <summary>Marks a class whose properties are stored as one extensible-storage entity.</summary>
    public interface IRevitEntity
    {
    }
}

namespace Revit.ES.Extension.Attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public class SchemaAttribute : Attribute
    {
        public SchemaAttribute(string guid, string schemaName)
        {
            Guid = new Guid(guid);
            SchemaName = schemaName;
        }

        public Guid Guid { get; }

        public string SchemaName { get; }

        public string Documentation { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class FieldAttribute : Attribute
    {
        public string Documentation { get; set; }
    }
}
