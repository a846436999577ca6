/*
 * Obsolete session component attribute that adds an update order and priority on top of
 * MySessionComponentAttribute and passes the object builder type to the base.
 */
using System;
using VRage.Session;

namespace VRage.Game.Components
{
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    [Obsolete("Use MySessionComponentAttribute instead.")]
    public class MySessionComponentDescriptorAttribute : MySessionComponentAttribute
    {
        public MyUpdateOrder UpdateOrder;
        public int Priority;
        /// <summary>
        /// A call with only the update order picks this overload and gets priority 1000. The
        /// three-parameter defaults apply only when a call names obType, for example updateOrder
        /// plus obType: someType gives priority 0.
        /// </summary>
        public MySessionComponentDescriptorAttribute(MyUpdateOrder updateOrder) : this (updateOrder, 1000)
        {
        }

        public MySessionComponentDescriptorAttribute(MyUpdateOrder updateOrder, int priority) : this (updateOrder, priority, null)
        {
        }

        public MySessionComponentDescriptorAttribute(MyUpdateOrder updateOrder, int priority=0, Type obType=null) : base(obType)
        {
            UpdateOrder = updateOrder;
            Priority = priority;
        }
    }
}
