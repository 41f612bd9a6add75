// Replacement for the Revit.ES.Extension package: keeps an entity on an element, one per schema.
// The entity is kept with the element object in memory, as the Revit stand-in keeps its model.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using Autodesk.Revit.DB;
using Revit.ES.Extension.Attributes;

namespace Revit.ES.Extension
{
    public static class ElementExtensions
    {
        private static readonly ConditionalWeakTable<Element, Dictionary<Guid, IRevitEntity>> Entities =
            new ConditionalWeakTable<Element, Dictionary<Guid, IRevitEntity>>();

        /// <summary>Stores the entity on the element under its class's schema, replacing an earlier one.</summary>
        public static void SetEntity(this Element element, IRevitEntity entity)
        {
            var schema = entity.GetType().GetCustomAttribute<SchemaAttribute>();
            if (schema == null)
                throw new InvalidOperationException(entity.GetType().Name + " has no Schema attribute.");
            Entities.GetOrCreateValue(element)[schema.Guid] = entity;
        }
    }
}
