/*
 * Named secure object that owns many video complexes. New instances start active, and DateDeleted
 * stays null until a date is assigned.
 */
using System;
using System.Collections.Generic;

namespace ElmeRex.Context.Models
{
    public class SecureObjectModel: NamedIdentityBaseModel
    {
        public SecureObjectModel()
        {
            IsActive = true;
        }

        public bool IsActive { get; set; }
        public ICollection<VideoComplexModel> VideoComplexes { get; set; }
        public DateTime? DateDeleted { get; set; }
    }
}
