using System;
using System.IO;
using System.Linq;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics.Platform;

using MimeTor;
using MimeTor.Pages;
using SQLite;

namespace MimeTor
{
    public class LocalFileHelper : iLocalFileHelper
    {
        public string GetLocalFilePath(string fileName)
        {
            string appDataFolder;
             // The folder is built one level above Documents, then into Library/Databases.
             appDataFolder = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                    "..", // Go up 1 level from Documents
                    "Library",
                    "Databases");


            // Created on first use so callers can open a file at the returned path without
            // checking the folder.
            if (!Directory.Exists(appDataFolder))
            {
                Directory.CreateDirectory(appDataFolder);
            }

            return Path.Combine(appDataFolder, fileName);           
        }
    }
}
