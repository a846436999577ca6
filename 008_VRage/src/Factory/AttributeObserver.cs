/*
 * Callback that takes a Type and an Attribute instance and returns nothing.
 */
using System;

namespace VRage.Factory {
    public delegate void AttributeObserver(Type type, Attribute attr);
}
