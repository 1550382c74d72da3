namespace Cydevel.Core.Helpers.ViewModel
{
    /// <summary>
    /// A dialog request that carries the item the answer is about, so the view can hand it back.
    /// </summary>
    public sealed class ConfirmDialogRequestedArgs<T> : ConfirmDialogRequestedArgs
    {
        public ConfirmDialogRequestedArgs(string tag,
                                          string message,
                                          T data,
                                          string title = null,
                                          string confirmText = null,
                                          string cancelText = null,
                                          bool cancelable = true)
            : base(tag, message, title, confirmText, cancelText, cancelable)
        {
            Data = data;
        }

        public T Data { get; }
    }
}
