/*
 * A type converter that makes an object expandable and returns its properties sorted by
 * PropertyOrderAttribute.Order, then by name. GetProperties pairs each property name with its
 * order and sorts the pairs through PropertyOrderPair.CompareTo. It then reorders the descriptor
 * collection by the resulting list of names.
 */
using System;
using System.Collections;
using System.ComponentModel;

namespace Allabex.ASP.Core.Configuration
{
    public class PropertySorter : ExpandableObjectConverter
    {
        public override bool GetPropertiesSupported( ITypeDescriptorContext context )
        {
            return true;
        }

        public override PropertyDescriptorCollection GetProperties( ITypeDescriptorContext context, object value, Attribute[] attributes )
        {
            var pdc = TypeDescriptor.GetProperties( value, attributes );

            var orderPairs = new ArrayList();
            foreach (PropertyDescriptor pd in pdc)
            {
                var attr = pd.Attributes[typeof( PropertyOrderAttribute )];

                if (attr != null)
                {
                    var poa = (PropertyOrderAttribute)attr;
                    orderPairs.Add( new PropertyOrderPair( pd.Name, poa.Order ) );
                }
                else
                {
                    // Properties without the attribute get order 0, so they sort after negative
                    // orders and before positive ones; A(2), B(no attribute), C(1) come out as B,
                    // C, A.
                    orderPairs.Add( new PropertyOrderPair( pd.Name, 0 ) );
                }
            }
            orderPairs.Sort();

            var sortedNames = new ArrayList();
            foreach (PropertyOrderPair pop in orderPairs)
            {
                sortedNames.Add( pop.Name );
            }
            // Every name is in the array, so the returned collection follows exactly the sorted
            // sequence.
            return pdc.Sort( (string[])sortedNames.ToArray( typeof( string ) ) );
        }

        class PropertyOrderPair : IComparable
        {
            public PropertyOrderPair( string name, int order )
            {
                this.Name = name;
                this.Order = order;
            }

            public string Name { get; private set; }

            public int Order { get; private set; }

            /// <summary>
            /// Ascending by Order, with ties broken by string.Compare of the names, which is
            /// culture-sensitive.
            /// </summary>
            public int CompareTo( object obj )
            {
                int nextOrder = ((PropertyOrderPair)obj).Order;
                if (nextOrder == Order)
                {
                    string nextName = ((PropertyOrderPair)obj).Name;
                    return string.Compare( Name, nextName );
                }
                else if (nextOrder > Order)
                    return -1;
                else
                    return 1;
            }
        }
    }
}
