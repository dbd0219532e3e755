/*
 * Declares the platform's save storage: counting, listing and inspecting saves, loading and saving
 * GameData by file name in blocking and Task forms, and copying and deleting files.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Fenratro.Data;

namespace Fenratro.Platform
{
    /// <summary>
    /// The platform's save storage.
    /// </summary>
    public interface ICloudFileStorage
    {
        int GetFileCount();

        TitleSave GetFileInfo(string filename);

        GameData LoadFile(string filename);

        Task<GameData> LoadFileAsync(string filename);

        bool SaveFile(GameData data, string filename);

        Task<bool> SaveFileAsync(GameData data, string filename);

        bool IsSaveFileExist(string filename);

        void CopyFile(string oldFilename, string newFilename);

        IList<TitleSave> ListFile();

        DateTime GetFileTimeStamp(string path);

        void DeleteFile(string path);
    }
}
