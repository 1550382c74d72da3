/*
 * Checks whether a phone number is valid and formats it as a string.
 */
namespace Cydevel.Core.Features.Infrastructure
{
    public interface IPhoneNumberService
    {
        bool IsPhoneValid(string phone);

        string FormatPhoneNumber(string phone);
    }
}
