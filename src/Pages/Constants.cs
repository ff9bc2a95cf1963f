/*
 * Defines the SQLite file name, open flags (read-write, create if absent, shared cache) and its
 * full path under app data.
 */
using SQLite;

namespace MimeTor.Pages;

public static class Constants
{
    public const string DatabaseFilename = "players.db3";

    public const SQLiteOpenFlags Flags =
            SQLiteOpenFlags.ReadWrite |
            SQLiteOpenFlags.Create |
            SQLiteOpenFlags.SharedCache;

    public static string DatabasePath =>
        Path.Combine(FileSystem.AppDataDirectory, DatabaseFilename);
}
