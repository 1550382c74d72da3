/*
 * Declares sending a user message and phone number, returning an async Result.
 */
using System.Threading.Tasks;
using Cydevel.Core.Helpers;

namespace Cydevel.Core.Features.Settings
{
    public interface IFeedbackService
    {
        Task<Result> Send(string userMessage, string phoneNumber);
    }
}
