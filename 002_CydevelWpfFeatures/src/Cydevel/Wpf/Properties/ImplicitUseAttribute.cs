using System;

namespace Cydevel.Wpf.Properties
{
    [Flags]
    public enum ImplicitUseKindFlags
    {
        /// <summary>
        /// The combined value is 7, made of the Access, Assign and
        /// InstantiatedWithFixedConstructorSignature bits.
        /// </summary>
        Default = Access | Assign | InstantiatedWithFixedConstructorSignature,
        Access = 1,
        /// <summary>
        /// Indicates implicit assignment to a member
        /// </summary>
        Assign = 2,
        /// <summary>
        /// Indicates implicit instantiation of a type with fixed constructor signature. 
        /// That means any unused constructor parameters won't be reported as such.
        /// </summary>
        InstantiatedWithFixedConstructorSignature = 4,
        /// <summary>
        /// Indicates implicit instantiation of a type
        /// </summary>
        InstantiatedNoFixedConstructorSignature = 8
    }

    [Flags]
    public enum ImplicitUseTargetFlags
    {
        Default = Itself,
        Itself = 1,
        Members = 2,
        /// <summary>
        /// Its value is 3, so it covers the type itself and its members.
        /// </summary>
        WithMembers = Itself | Members
    }
}
