/*
 * Key-value store with typed reads that take defaults, writes that can flush at once, removal,
 * clearing and an explicit flush.
 */
namespace BrataRen.Framework.Services.Database
{
    public interface IPersistencyService
    {
        bool HasKey(string key);
        string GetString(string key, string defaultValue);
        void SetString(string key, string value, bool persist = false);
        int GetInt(string key, int defaultValue);
        void SetInt(string key, int value, bool persist = false);
        bool GetBool(string key, bool defaultValue);
        void SetBool(string key, bool value, bool persist = false);
        void Remove(string key);
        void DeleteAll();
        void PersistData();
    }
}
