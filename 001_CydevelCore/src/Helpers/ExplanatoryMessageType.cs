/*
 * Kinds of explanatory message a screen can show; None is first, so
 * default(ExplanatoryMessageType) is None.
 */
namespace Cydevel.Core.Helpers
{
    public enum ExplanatoryMessageType
    {
        None,
        EmptyStore,
        CommonDocument,
        NothingFound,
        BadConnection,
        NoReports,
        Refund,
        Document,
    }
}
