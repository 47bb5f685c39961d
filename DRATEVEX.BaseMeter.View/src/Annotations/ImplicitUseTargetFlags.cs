using System;

namespace DRATEVEX.BaseMeter.View.Annotations
{
    /// <summary>
    /// Specify what is considered to be used implicitly when marked with <see cref="MeansImplicitUseAttribute"/> or <see cref="UsedImplicitlyAttribute"/>.
    /// </summary>
    [Flags]
    public enum ImplicitUseTargetFlags
    {
        /// <summary> Same as <see cref="Itself"/>. </summary>
        Default = Itself,

        /// <summary> Indicates that the marked symbol itself is used implicitly. </summary>
        Itself = 1,

        /// <summary> Indicates that the members of the marked symbol are used implicitly. </summary>
        Members = 2,

        /// <summary> Includes the <see cref="Itself"/> flag and the <see cref="Members"/> flag. </summary>
        WithMembers = Itself | Members
    }
}
