/*
 * Declares bit-flag enums for collection access and implicit use, and a plain enum of assertion
 * condition types, with warning 1591 (missing XML comment) suppressed around them.
 */
using System;

namespace SOLSALIA.Metering.LMN.BaseMeter.Annotations
{

#pragma warning disable 1591
    [Flags] public enum CollectionAccessType
    {
        None = 0,
        Read = 1 << 0,
        ModifyExistingContent = 1 << 1,
        /// <summary>
        /// UpdatedContent is 6, so it always includes the ModifyExistingContent bit.
        /// </summary>
        UpdatedContent = ModifyExistingContent | (1 << 2)
    }

    [Flags]
    public enum ImplicitUseKindFlags
    {
        /// <summary>
        /// Default is 7, the three bits below it combined; C# allows it to refer to members
        /// declared after it.
        /// </summary>
        Default = Access | Assign | InstantiatedWithFixedConstructorSignature,
        Access = 1 << 0,
        Assign = 1 << 1,
        InstantiatedWithFixedConstructorSignature = 1 << 2,
        InstantiatedNoFixedConstructorSignature = 1 << 3
    }

    [Flags]
    public enum ImplicitUseTargetFlags
    {
        Default = Itself,
        Itself = 1 << 0,
        Members = 1 << 1,
        WithMembers = Itself | Members
    }


    public enum AssertionConditionType
    {
        IS_TRUE = 0,
        IS_FALSE = 1,
        IS_NULL = 2,
        IS_NOT_NULL = 3
    }
#pragma warning restore 1591

}
