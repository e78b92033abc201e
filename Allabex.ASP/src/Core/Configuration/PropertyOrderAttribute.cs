/*
 * Marks a property with an integer position that PropertySorter uses to order properties; lower
 * values come first.
 */
using System;

namespace Allabex.ASP.Core.Configuration
{
    [AttributeUsage( AttributeTargets.Property )]
    public class PropertyOrderAttribute : Attribute
    {
        public PropertyOrderAttribute( int order )
        {
            Order = order;
        }
        public int Order { get; private set; }
    }
}
