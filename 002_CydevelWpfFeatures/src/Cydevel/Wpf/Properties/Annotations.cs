/*
 * Holds the conditions an assertion can check, and flags describing how a collection is accessed.
 */
using System;

namespace Cydevel.Wpf.Properties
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
        /// This includes the ModifyExistingContent bit, so its value is 6.
        /// </summary>
        UpdatedContent = 4 | ModifyExistingContent
    }
}
