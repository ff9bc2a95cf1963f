using System;
using System.Runtime.CompilerServices;
using SQLite;
using MimeTor;
using MimeTor.Pages;

namespace MimeTor
{
    /// <summary>
    /// Stored in the SQLite table named Player.
    /// </summary>
    [Table("Player")]
    public class Player
    {

        /// <summary>
        /// SQLite assigns Id on insert, so a new record leaves it at zero.
        /// </summary>
        [PrimaryKey, AutoIncrement, Column("Id")]
        public int Id { get; set; }
        public int studId { get; set; }
        public string Name { get; set; }
        public string FirstName { get; set; }
        public int Age { get; set; }
        public DateTime Birthday { get; set; }
        public string Email { get; set; }
    }
}
