using System;

namespace CanGatewaySetup.Annotations
{
    /// <summary>
    /// Describes the condition checked by an assertion.
    /// </summary>
    public enum AssertionConditionType
    {
        IS_TRUE = 0,
        IS_FALSE = 1,
        IS_NULL = 2,
        IS_NOT_NULL = 3,
    }

    /// <summary>
    /// Describes a language which may be contained by the annotated string.
    /// </summary>
    public enum InjectedLanguage
    {
        CSS,
        HTML,
        JAVASCRIPT,
        JSON,
        XML,
    }

    /// <summary>
    /// Specifies how a collection is accessed by an entity.
    /// </summary>
    [Flags]
    public enum CollectionAccessType
    {
        None = 0,
        Read = 1,
        ModifyExistingContent = 2,
        /// <summary>
        /// Includes the ModifyExistingContent bit, so value 6 also passes a
        /// HasFlag(ModifyExistingContent) test.
        /// </summary>
        UpdatedContent = ModifyExistingContent | 4 // 6
    }

    /// <summary>
    /// Flags specifying different use-kinds that are implicitly used.
    /// </summary>
    [Flags]
    public enum ImplicitUseKindFlags
    {
        /// <summary>
        /// Combines bits 1, 2 and 4 into 7. InstantiatedNoFixedConstructorSignature (8) is left
        /// out, so it must be requested explicitly.
        /// </summary>
        Default = Access | Assign | InstantiatedWithFixedConstructorSignature,
        /// <summary>Only entity marked with itself.</summary>
        Access = 1,
        /// <summary>Indicates implicit assignment to a member.</summary>
        Assign = 2,
        /// <summary>
        /// Indicates implicit instantiation of a type with fixed constructor signature.
        /// That means any unused constructor parameters won't be reported as such.
        /// </summary>
        InstantiatedWithFixedConstructorSignature = 4,
        /// <summary>Indicates implicit instantiation of a type.</summary>
        InstantiatedNoFixedConstructorSignature = 8,
    }

    /// <summary>
    /// Specify what is considered used implicitly when marked with ImplicitUseKindFlags and ImplicitUseTargetFlags 
    /// </summary>
    [Flags]
    public enum ImplicitUseTargetFlags
    {
        /// <summary>
        /// Default is 1, the entity alone. Members (2) and WithInheritors (4) are never implied,
        /// and WithMembers is 3.
        /// </summary>
        Default = Itself,
        Itself = 1,
        /// <summary> Members of entity marked with attribute are considered used </summary>
        Members = 2,
        /// <summary> Inherited entities are considered used. </summary>
        WithInheritors = 4,
        /// <summary> Entity marked with attribute and all its members considered used </summary>
        WithMembers = Itself | Members
    }

    /// <summary>
    /// Indicates that the method is used to notify that some property value changed.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class NotifyPropertyChangedInvocatorAttribute : Attribute
    {
    }
}
