/*
 * Thin layer over PlayerPrefs. Writes stay unsaved until PersistData calls PlayerPrefs.Save, which
 * happens on any write with persist true and in Destroy. Bools are stored as ints 1 and 0.
 */
using UnityEngine;

namespace BrataRen.Framework.Services.Database
{
    public class PersistencyService : IService, IPersistencyService
    {
        public void Awake()
        {
        }

        public void Start()
        {
        }

        public void Destroy()
        {
            // Saves pending writes so they survive teardown.
            PersistData();
        }

        public bool HasKey(string key)
        {
            return PlayerPrefs.HasKey(key);
        }

        public string GetString(string key, string defaultValue)
        {
            // The default is used only when the key is absent; a stored empty string is returned
            // as it is.
            return PlayerPrefs.HasKey(key) ? PlayerPrefs.GetString(key) : defaultValue;
        }

        public void SetString(string key, string value, bool persist = false)
        {
            PlayerPrefs.SetString(key, value);
            if (persist)
                PersistData();
        }

        public int GetInt(string key, int defaultValue)
        {
            return PlayerPrefs.GetInt(key, defaultValue);
        }

        public void SetInt(string key, int value, bool persist = false)
        {
            PlayerPrefs.SetInt(key, value);
            if (persist)
                PersistData();
        }

        public bool GetBool(string key, bool defaultValue)
        {
            // Any nonzero int reads as true, so a value of 5 set through SetInt gives true.
            return PlayerPrefs.GetInt(key, defaultValue ? 1 : 0) != 0;
        }

        public void SetBool(string key, bool value, bool persist = false)
        {
            // Goes through SetInt, so the persist flag works the same way.
            SetInt(key, value ? 1 : 0, persist);
        }

        public void Remove(string key)
        {
            PlayerPrefs.DeleteKey(key);
        }

        public void DeleteAll()
        {
            PlayerPrefs.DeleteAll();
        }

        public void PersistData()
        {
            PlayerPrefs.Save();
        }
    }
}
