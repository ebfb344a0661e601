using System;

namespace Brinora.Telvonex.Native {
    /// <summary>
    /// Field with this attribute is only for internal use. No getter/setter declared.
    /// For less effort when adding new functions
    /// </summary>
    [AttributeUsageAttribute(AttributeTargets.Field)]
    internal class InternalAttribute: Attribute {
        public InternalAttribute () : base () {}
    }

    /// <summary>
    /// If a constant should be represented by an array, use this attribute to mark it
    /// together with an initialization value in the declaration.
    /// Or it will be of the primitive data type
    /// </summary>
    [AttributeUsageAttribute(AttributeTargets.Field)]
    internal class ArrayAttribute : Attribute {
        public int Size; 
        public ArrayAttribute(int size) :
            base() {
            Size = size;
        }
    }
}
