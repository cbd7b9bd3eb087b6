/*
 * Declares marker enums and one attribute used only as metadata; nothing here runs. The flag enums
 * combine by bitwise OR, so composite members carry their parts' bits.
 */
using System;

namespace CyvaLix.Annotations
{
    public enum AssertionConditionType
    {
        IS_TRUE = 0,
        IS_FALSE = 1,
        IS_NULL = 2,
        IS_NOT_NULL = 3
    }

    [Flags]
    public enum CollectionAccessType
    {
        None = 0,
        Read = 1,
        ModifyExistingContent = 2,
        /// <summary>
        /// 6 is binary 110: ModifyExistingContent (2) plus bit 4, which has no member of its own.
        /// </summary>
        UpdatedContent = 6
    }

    [Flags]
    public enum ImplicitUseKindFlags
    {
        /// <summary>
        /// Equals 1 | 2 | 4 = 7; enum members may refer to later members because all are constants.
        /// </summary>
        Default = Access | Assign | InstantiatedWithFixedConstructorSignature,
        Access = 1,
        Assign = 2,
        InstantiatedWithFixedConstructorSignature = 4,
        InstantiatedNoFixedConstructorSignature = 8
    }

    [Flags]
    public enum ImplicitUseTargetFlags
    {
        Default = Itself,
        Itself = 1,
        Members = 2,
        WithMembers = Itself | Members
    }

    /// <summary>
    /// Marks the method that raises PropertyChanged for a property name (OnPropertyChanged).
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class NotifyPropertyChangedInvocatorAttribute : Attribute
    {
    }
}
