/*
 * Stores players and their scores in a SQLite database through one async connection. The
 * constructor opens that connection and blocks until both tables exist, so every other method can
 * use the field directly. Lookups go by row Id, by studId, or by a name prefix. Saves pick update
 * or insert from whether Id is zero. Score log entries are either written as comma-separated lines
 * to a text file in the Android Downloads folder, or handed off by raising a recording flag on a
 * BLE thread object and polling it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Threading.Tasks;
using SQLite;
using static System.Net.Mime.MediaTypeNames;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions;
using Plugin.BLE;

namespace MimeTor.Pages
{
    public class PlayerDatabase
    {
        SQLiteAsyncConnection database;
        private string _dbPath;
        /// <summary>
        /// Wait() blocks the caller until each table is created if it doesn't exist yet.
        /// </summary>
        public PlayerDatabase(string dbPath)
        {
            _dbPath = dbPath;
            if (database != null)
             return;
            database = new SQLiteAsyncConnection(_dbPath);
            database.CreateTableAsync<Player>().Wait();
            database.CreateTableAsync<Scores>().Wait();

        }

        /// <summary>
        /// Does the same setup asynchronously and returns at once when the connection is already
        /// set.
        /// </summary>
        async Task Init()
        {
           
            if (database != null)
                return;
            database = new SQLiteAsyncConnection(_dbPath);
            await database.CreateTableAsync<Player>();
            await database.CreateTableAsync<Scores>();
        }
        public Task<List<Player>> GetPlayerAsync()
        {
   
            return database.Table<Player>().ToListAsync();
        }

        public Task<Player> GetPlayerAsync(int id)
        {

            // FirstOrDefaultAsync gives null when no row has this Id.
            return database.Table<Player>().Where(i => i.Id == id).FirstOrDefaultAsync();
        }
        public Task<Player> GetPlayerAsyncStudID(int id)
        {

            // Matches on studId, not the row Id, and gives null when nothing matches.
            return database.Table<Player>().Where(i => i.studId == id).FirstOrDefaultAsync();
        }

    

        public Task<List<Player>> GetPlayerAsyncStudName(string Name)
        {
            // sqlite-net turns StartsWith into a SQL LIKE prefix match, so "Jo" returns both
            // "John" and "Joan".
            return database.Table<Player>().Where(i => i.Name.StartsWith(Name)).ToListAsync();
        }

        /// <summary>
        /// An Id of 0 marks a player that has never been stored, so it is inserted; otherwise the
        /// row with that Id is updated. The result is the number of rows affected.
        /// </summary>
        public Task<int> SavePlayerAsync(Player player)
        {
            if (player.Id != 0)
            {
                return database.UpdateAsync(player);
            }
            else
            {
                return database.InsertAsync(player);
            }
        }
        public Task<int> UpdatePlayerAsync(Player player)
        {
            if (player.Id != 0)
            {
                return database.UpdateAsync(player);
            }
            else
            {
                return database.InsertAsync(player);
            }
        }
        public Task<int> DeletePlayerAsync(Player player)
        {
            return database.DeleteAsync(player);
        }

        public Task<List<Scores>> GetScoresAsync()
        {
            return database.Table<Scores>().ToListAsync();
        }

        /// <summary>
        /// Returns every score row for one student; GetScoresAsyncArray gives the same rows as an
        /// array.
        /// </summary>
        public Task<List<Scores>> GetScoresAsyncMore(int id)
        {
            return database.Table<Scores>().Where(i => i.studId == id).ToListAsync();
        }
        public Task<Scores[]> GetScoresAsyncArray(int id)
        {
            return database.Table<Scores>().Where(i => i.studId == id).ToArrayAsync();
        }
        public Task<double> GetScoresAsyncAverageImpact()
        {
            // AVG over an empty table is NULL, which reads as 0; a fractional average such as 7.5
            // is kept.
            return database.ExecuteScalarAsync<double>("SELECT AVG(Impactscore) FROM Scores");
        }
        public Task<double> GetScoresAsyncAverageWrapup()
        {
            return database.ExecuteScalarAsync<double>("SELECT AVG(Wrapupscore) FROM Scores");
        }
        /// <summary>
        /// Returns only the first score row for the student, or null if there is none.
        /// </summary>
        public Task<Scores> GetScoresAsync(int id)
        {

            return database.Table<Scores>().Where(i => i.studId == id).FirstOrDefaultAsync();
        }

        /// <summary>
        /// Always inserts, so saving the same object twice adds two rows.
        /// </summary>
        public Task<int> SaveScoresAsync(Scores scores)
        {
                return database.InsertAsync(scores);
            
        }
        /// <summary>
        /// Joins the fields with commas and ends the line with CRLF, so ("1","A","B") gives
        /// "1,A,B\r\n". No fields gives "", and a single field comes back unchanged with no line
        /// ending.
        /// </summary>
        private string CSVLN(params string[] s)
        {
            StringBuilder sb = new StringBuilder();
            if (s.Length == 0) { return ""; }
            if (s.Length == 1) { return s.First(); }
            sb.Clear();
            sb.Append(s.First());
            for (int i = 1; i < s.Length; i++)
            {
                sb.Append(",").Append(s[i]);
            }
            sb.Append("\r\n");
            return sb.ToString();
        }
        /// <summary>
        /// Joins the values with commas and adds no line ending, so it can be the last CSV field:
        /// [3,5,7] gives "3,5,7", and CSVLN("2","C","N","3,5,7") gives "2,C,N,3,5,7\r\n".
        /// </summary>
        private string cstr(short[] V)
        {
            if (V.Length == 0) { return ""; }
            if (V.Length == 1) { return String.Format("{0}", V[0]); }
            StringBuilder sb = new StringBuilder();
            sb.Clear();
            sb.Append(V.First());
            for (int i = 1; i < V.Length; i++)
            {
                sb.Append(",").Append(V[i]);
            }

            return sb.ToString();
        }
        /// <summary>
        /// Sets ReadRecording on the BLE thread singleton, then checks it every 100 ms until it
        /// reads false, and returns 0.
        /// </summary>
        public async Task<int> SaveLogAsync(ScoreLog log)
        {
            WiBle.BLE_Thread B =  WiBle.BLE_Thread.Instance();
            B.ReadRecording = true;
            while (B.ReadRecording)
            {
                await Task.Delay(100);
            }

            return 0;
        }
        public  async Task<int> SaveLogAsyncO(ScoreLog log)
        {
            // The file is written only on Android; other platforms skip it and still return 0.
            if (DeviceInfo.Current.Platform == DevicePlatform.Android)
            {
                // AppendAllText creates ScoresLog.txt if it is missing, so each call adds one
                // line.
                System.IO.File.AppendAllText(SharedFileBase.ADWriteSharedGetURI() + "/ScoresLog.txt", CSVLN(new string[] { log.index.ToString(), log.Coach, log.Name, cstr(log.Data) }));
            }
            return 0;
        }

        public Task<int> DeleteScoresAsync(Scores scores)
        {
            return database.DeleteAsync(scores);
        }

        /// <summary>
        /// Deletes every Scores row and returns how many were removed.
        /// </summary>
        public Task<int> DeleteAllScoresAsync<T>()
        {
            return database.DeleteAllAsync<Scores>();
        }
    }

    class SharedFileBase
    {
        /// <summary>
        /// Uses Android-only APIs to return the absolute path of the public Downloads directory.
        /// </summary>
        public static string ADWriteSharedGetURI()
        {
            Java.IO.File Directory;

            //Get the shared Download folder in the Android system.
            Directory = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads);
            return Directory.AbsoluteFile.Path;
        }
    }
}
