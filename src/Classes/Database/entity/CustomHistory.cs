/*
 * Entity shaped to SQLite.CodeFirst's IHistory contract: an id, a hash, a context name and a
 * creation time.
 */
using SQLite.CodeFirst;
using System;

namespace WiFiScanner.Classes.Database.entity
{
    public class CustomHistory : IHistory
    {
        public int Id { get; set; }
        public string Hash { get; set; }
        public string Context { get; set; }
        public DateTime CreateDate { get; set; }
    }
}
