using SQLite;
using MimeTor;
using MimeTor.Pages;

namespace MimeTor
{
    /// <summary>
    /// Plain data holder with three string fields and no table attribute.
    /// </summary>
    public class User
    {
        public string Username { get; set; }
        public string Password { get; set; }
        public string Email { get; set; }
    }
}
