/*
 * Declares internal copies of the compiler's Embedded, Nullable and NullableContext marker
 * attributes, so nullable annotations can be emitted when the target framework lacks these types.
 * Each copy is marked Embedded and kept internal, so it stays local to this assembly.
 */
using System;

namespace Microsoft.CodeAnalysis
{
    internal sealed class EmbeddedAttribute : Attribute { }
}

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Event |
                    AttributeTargets.Field | AttributeTargets.GenericParameter |
                    AttributeTargets.Parameter | AttributeTargets.Property |
                    AttributeTargets.ReturnValue, AllowMultiple = false,
                    Inherited = false),
     Microsoft.CodeAnalysis.Embedded]
    internal sealed class NullableAttribute : Attribute
    {
        public byte[] NullableFlags { get; }
        /// <summary>
        /// The single-byte form applies one nullability flag to the whole type, and the array form
        /// gives one flag per position in the type.
        /// </summary>
        public NullableAttribute(byte value) { NullableFlags = new byte[] { value }; }
        public NullableAttribute(byte[] values) { NullableFlags = values; }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Delegate |
                    AttributeTargets.Interface | AttributeTargets.Method |
                    AttributeTargets.Struct, AllowMultiple = false,
                    Inherited = false),
     Microsoft.CodeAnalysis.Embedded]
    internal sealed class NullableContextAttribute : Attribute
    {
        /// <summary>
        /// The default nullability flag for the members inside the annotated scope.
        /// </summary>
        public byte Flag { get; }
        public NullableContextAttribute(byte value) { Flag = value; }
    }

    // Makes readonly struct legal on netstandard2.0, where the BCL lacks it; the
    // embedded copy fills the gap and the compiler binds to it.
    [Microsoft.CodeAnalysis.Embedded]
    internal sealed class IsReadOnlyAttribute : Attribute { }
}
