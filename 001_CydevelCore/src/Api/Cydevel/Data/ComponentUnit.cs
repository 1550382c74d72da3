/*
 * Describes a unit by id and title, with a decimal ratio relating it to the base unit.
 */
using System;

namespace Cydevel.Core.Api.Cydevel.Data
{
    public class ComponentUnit
    {
        public Guid Id { get; set; }

        public string Title { get; set; }

        public decimal BaseToUnitRatio { get; set; }
    }
}
