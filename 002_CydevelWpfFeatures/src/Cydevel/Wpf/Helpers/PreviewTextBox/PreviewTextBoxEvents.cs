using System.Windows.Controls;

namespace Cydevel.Wpf.Helpers.PreviewTextBox
{
    /// <summary>
    /// <see cref="T:PreviewTextBox"/> Text changed event handler.
    /// </summary>
    public delegate void PreviewTextChangedEventHandler(object sender, PreviewTextChangedEventArgs e);

    /// <summary>
    /// The preview text changed change type.
    /// </summary>
    public enum TextChangedType
    {
        #pragma warning disable 1591

        /// <summary>
        /// Value property is independently assigned, usually done when Binding is updated.
        /// </summary>
        Assign = 0,
        
        /// <summary>
        /// Text was deleted.
        /// </summary>
        Delete = 1,
        
        /// <summary>
        /// Text was inserted.
        /// </summary>
        Insert = 2,
        
        /// <summary>
        /// Entire text was replaced (usually done so, by entering a key after selecting entire text).
        /// </summary>
        Replace = 3,
        
        /// <summary>
        /// Text change was reverted, to previous text.
        /// </summary>
        Undo = 4,

        /// <summary>
        /// Undone action was redone.
        /// </summary>
        Redo = 5
        
        #pragma warning restore 1591
    }
}
