/*
 * Keeps a JSON record of every app version seen at startup in the persistent data folder. Init
 * loads the record (creating an empty one if the file is missing), adds the current version if
 * absent, saves, then logs each entry. The versionLog field is null until Init runs, so HasVersion
 * and HasVersionLess must be called after Init.
 */
using System;
using System.IO;
using System.Text;
using BrataRen.Framework.Core;
using Newtonsoft.Json;
using UnityEngine;

namespace BrataRen.MergeKingdom
{
  public class VersionManager
  {
      private VersionLog versionLog;
      
      public static string APP_VERSION => AppSettings.version;

      public void Init(){

          LoadVersionLog();

          UpdateVersionLog();

          OutputVersionLog();
      }

      private void LoadVersionLog()
      {
          var logPath = Path.Combine(Application.persistentDataPath, "version.log");
          if (!File.Exists(logPath))
          {
              versionLog = new VersionLog();
              // Writes the empty log first so the read below always finds a file, since both
              // branches fall through to it.
              SaveVersionLog();
          }

          using (var sr = new StreamReader(logPath, Encoding.UTF8))
          {
              string json = sr.ReadToEnd();
              // Falls back to an empty log when deserialization yields null.
              versionLog = JsonConvert.DeserializeObject<VersionLog>(json) ?? new VersionLog();
          }
      }

      private void UpdateVersionLog()
      {
          if (!HasVersion(APP_VERSION))
          {
              AddToVersionLog(APP_VERSION);
          }
          SaveVersionLog();
      }
      
      private void SaveVersionLog()
        {
            var logPath = Path.Combine(Application.persistentDataPath, "version.log");
            string json = JsonConvert.SerializeObject(versionLog, new Newtonsoft.Json.Converters.IsoDateTimeConverter());

            using (var sw = new StreamWriter(logPath))
            {
                sw.Write(json);
            }
        }

        private void AddToVersionLog(string version)
        {
           versionLog.appVersions.Add(new Version{version = version, dateInstalled = DateTime.UtcNow});
        }

        /// <summary>
        /// Returns true at the first logged version lower than the argument; versions compare
        /// numerically, so log 1.2 against argument 1.10 gives true, and a malformed version string
        /// throws.
        /// </summary>
        public bool HasVersionLess(string version)
        {
            
            var thisVersion = new System.Version(version);
            foreach (var v in versionLog.appVersions)
            {
                var verInLog = new System.Version(v.version);
                if (verInLog.CompareTo(thisVersion) < 0)
                {
                    return true;
                }
            }

            return false;
        }

        public bool HasVersion(string currAppVersion)
        {
            var thisVersion = new System.Version(currAppVersion);
            foreach (var v in versionLog.appVersions)
            {
                var verInLog = new System.Version(v.version);
                // Compares parsed versions, so 1.0 and 1.0.0 differ here because Version treats an
                // undefined build as less than 0.
                if (thisVersion.CompareTo(verInLog) == 0)
                {
                    return true;
                }
            }

            return false;
        }

        private void OutputVersionLog()
        {
            foreach (var v in versionLog.appVersions)
            {
                Debug.Log(string.Format("Has installed App version: {0} on date {1}", v.version, v.dateInstalled.ToString()));
            }
        }
    }
}
