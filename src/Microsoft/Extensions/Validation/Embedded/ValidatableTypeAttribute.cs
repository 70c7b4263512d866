/*
 * Marker attribute that can only be applied to classes and has no members.
 */
using System;

namespace Microsoft.Extensions.Validation.Embedded
{
#pragma warning disable SYSLIB5001
    [AttributeUsage(AttributeTargets.Class)]
    internal sealed class ValidatableTypeAttribute : Attribute;
#pragma warning restore SYSLIB5001
}
