/*
 * Asynchronous user lookups, either by numeric id or by username.
 */
using System.Threading.Tasks;

namespace IxriNo.Common.Users
{
    public interface IUsersModel
    {
        Task<User> GetUserById(int id);

        Task<User> GetUserByUsername(string username);
    }
}
