/*
 * Keeps a user id in a one-line text file under Unity's persistent data path. SaveUserID only
 * queues the id, and the next Update writes it, so the write happens on Unity's main thread.
 * GetUserID reads the first line back. The static removeProfile deletes the file even when no
 * instance has started.
 */
using System;
using System.IO;
using UnityEngine;

namespace HyperionApi
{
    public class DeviceIdentification : MonoBehaviour
    {
        private static string filePath = null;
        private static DeviceIdentification _instance;
        private string _userID;
        private Action<string> _saveUserID_inMainThread;

        public static DeviceIdentification Instance
        {
            get
            {
                // The instance is set in Start, not Awake, so reads from earlier Awake or Start
                // calls log this error and get null.
                if (_instance == null)
                {
                    Debug.LogError("DeviceIdentification: Missing helper component in scene !");
                }

                return _instance;
            }
        }

        void Start()
        {
            if (_instance == null)
            {
                _instance = this;
                filePath = Application.persistentDataPath + "/userId.txt";
            }
            else
            {
            }
        }
        public static void SetFilePath()
        {
            //developing only
            filePath = Application.persistentDataPath + "/userId.txt";
        }
        void Update()
        {
            // A queued id is written once and then cleared by _saveUserID; if the write throws,
            // the id stays queued and the next frame tries again.
            if (_userID != null)
            {
                _saveUserID(_userID);
            }
        }

        public string GetUserID()
        {
            DebugTools.PrintThis();
            string fileData = getIDFromFile(filePath);

            // A missing file (null) and an empty first line both count as no id.
            if (string.IsNullOrEmpty(fileData))
            {
                DebugTools.Print("Getting id failled" + fileData, DebugTools.LogLevel.Trace);
                return null;
            }
            else
            {
                DebugTools.Print("Readed id: " + fileData, DebugTools.LogLevel.Trace);
                return fileData;
            }
        }

        public void SaveUserID(string userID)
        {
            // A second call before the next Update replaces the queued id, so only the latest one
            // is written.
            if (_saveUserID_inMainThread == null)
            {
                _userID = userID;
            }
            else
            {
                Debug.LogWarning("DeviceIndentification: already called SaveUserID");
            }
        }
        private void _saveUserID(string userID)
        {
            DebugTools.PrintThis();
            // File.Create overwrites any earlier file, and closing the writer also closes the
            // stream.
            FileStream fileStream = File.Create(filePath);

            var sw = new StreamWriter(fileStream);
            sw.WriteLine(userID);
            sw.Flush();
            sw.Close();
            _userID = null;
        }

        protected string getIDFromFile(string filepath)
        {
            DebugTools.PrintThis();
            if (!File.Exists(filepath))
            {
                DebugTools.Print("userId file dont exists", DebugTools.LogLevel.Info);
                return null;
            }
            using (StreamReader sr = new StreamReader(filepath))
            {
                // ReadLine strips the line break that WriteLine added; an empty file returns null.
                return sr.ReadLine();
            }
        }

        public static void removeProfile()
        {
            // Lets removeProfile work before any instance has run Start.
            if (string.IsNullOrEmpty(filePath))
                SetFilePath(); //if null set path


            if (!File.Exists(filePath))
            {
                DebugTools.Print("userId file dont exists", DebugTools.LogLevel.Info);
                return;
            }

            File.Delete(filePath);
        }
    }
}
