// Replacement of the maker's library (Maximinus): the save file, kept in the user's
// application data folder, in a folder named after the game's ID.
using System;
using System.IO;

namespace Maximinus
{
    public static class Storage
    {
        static string path;

        public static void Initialize(string name)
        {
            string folder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.DoNotVerify);
            path = Path.Combine(folder, MaximinusGame.GameId.ToString(), name);
        }

        // Returns the first size bytes of the file and, in sizeMatch, the file's whole length.
        // Throws when there is no file.
        public static byte[] Load(int size, out int sizeMatch)
        {
            byte[] file = File.ReadAllBytes(path);
            byte[] data = new byte[size];
            Array.Copy(file, data, Math.Min(size, file.Length));
            sizeMatch = file.Length;
            return data;
        }

        public static void Save(byte[] data)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, data);
        }
    }
}
