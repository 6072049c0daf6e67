/*
 * Carries one data change as a plain mutable object: the action, the entity type and an optional
 * detail payload.
 */
using System;

namespace ElmeRex.SignalR.Models
{
    public class DataChangedClientEventArgs
    {
        /// <summary>
        /// Chains to the full constructor, so Detail stays null.
        /// </summary>
        public DataChangedClientEventArgs(DataChangedAction action, DataChangedEntityType entityType) : this(action, entityType, null)
        {
            
        }

        public DataChangedClientEventArgs(DataChangedAction action, DataChangedEntityType entityType, object detail)
        {
            Action = action;
            EntityType = entityType;
            Detail = detail;
        }

        public DataChangedAction Action { get; set; }
        public DataChangedEntityType EntityType { get; set; }
        /// <summary>
        /// Typed as object so any payload fits; null when the two-argument constructor is used.
        /// </summary>
        public object Detail { get; set; }
    }
}
