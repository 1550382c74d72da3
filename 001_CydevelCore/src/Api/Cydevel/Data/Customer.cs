/*
 * Holds a customer's name and phone number as plain strings.
 */
namespace Cydevel.Core.Api.Cydevel.Data
{
    public class Customer
    {
        public string Name { get; set; }

        public string Phone { get; set; }
    }
}
