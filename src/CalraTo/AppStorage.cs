/*
 * A settings dictionary that fills itself from a binary-serialized hashtable in user-and-assembly
 * isolated storage when constructed, and writes itself back on Save. Both the public constructor
 * and ReLoad go through LoadData, which copies every stored entry into this instance. Save
 * serializes the whole instance to a temporary file and then swaps it in for the stored one. The
 * serialization constructor only restores entries from its SerializationInfo and does not touch
 * the file.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.IO.IsolatedStorage;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace CalraTo
{

    [Serializable()]
    public class AppStorage : System.Collections.Hashtable
    {
        /// <summary>
        /// For example, an entry assembly named App gives the file name App-3.store.
        /// </summary>
        private string settingsFileName = Assembly.GetEntryAssembly().GetName().Name + "-3.store";

        public AppStorage() 
        {
            LoadData();
        }

        protected AppStorage(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        private void LoadData()
        {
            Trace.TraceInformation(settingsFileName);
            IsolatedStorageFile isoStore = IsolatedStorageFile.GetStore(IsolatedStorageScope.User | IsolatedStorageScope.Assembly, null, null);
            // No matching file means nothing has been saved yet, so the table keeps whatever it
            // already holds.
            if (isoStore.GetFileNames(settingsFileName).Length == 0)
            {
                isoStore.Close();
                return;
            }
            Stream isoStream = new IsolatedStorageFileStream(settingsFileName, FileMode.OpenOrCreate, isoStore);
            // The stream has its own handle, so the store is no longer needed.
            isoStore.Close();

            // Reads a non-public field by reflection only to log the physical path; where that
            // field is absent (Mono), the stream's name is logged instead.
            var field = isoStream.GetType().GetField("m_FullPath", BindingFlags.NonPublic | BindingFlags.Instance);
            string value = field != null ? field.GetValue(isoStream).ToString() : ((FileStream)isoStream).Name;
            Trace.TraceInformation("Path for storage:"  + value);
            
            if (isoStream != null)
            {
                if (isoStream.Length > 0)
                {
                    try
                    {
                        IFormatter formatter = new BinaryFormatter();
                        // Save writes an AppStorage, which derives from Hashtable, so this cast
                        // holds for files written by Save.
                        Hashtable obj = (Hashtable)formatter.Deserialize(isoStream);
                        IDictionaryEnumerator enumerator = obj.GetEnumerator();
                        while (enumerator.MoveNext())
                        {
                            // Indexer assignment replaces an existing value instead of throwing on
                            // a duplicate key, so loading merges over current entries.
                            this[enumerator.Key] = enumerator.Value;
                        }
                    }
                    finally
                    {
                        isoStream.Close();
                    }
                }
                else
                {
                    isoStream.Close();
                }
            }
        }

        /// <summary>
        /// Keys that are in memory but absent from the file stay after reloading.
        /// </summary>
        public void ReLoad()
        {
            this.LoadData();
        }

        public void Save()
        {
            IsolatedStorageFile isoStore = IsolatedStorageFile.GetStore(IsolatedStorageScope.User | IsolatedStorageScope.Assembly, null, null);
            try
            {
                // The settings are written to a new file first, so a failed serialize or write
                // leaves the old file whole.
                string newFileName = settingsFileName + ".new";
                Stream isoStream = new IsolatedStorageFileStream(newFileName, FileMode.Create, isoStore);
                if (isoStream != null)
                {
                    try
                    {
                        IFormatter formatter = new BinaryFormatter();
                        formatter.Serialize(isoStream, this);

                    }
                    finally
                    {
                        isoStream.Close();
                    }
                }
                // The old file is removed before the rename, so between these two calls only the
                // .new file holds the settings.
                if (isoStore.FileExists(settingsFileName))
                {
                    isoStore.DeleteFile(settingsFileName);
                }
                isoStore.MoveFile(newFileName, settingsFileName);
            }
            catch (IOException ex)
            {
                // Only IOException is traced and swallowed; any other exception propagates after
                // the finally block closes the store.
                Trace.TraceInformation("[AppStorage] Could not save " + ex.Message);
            }
            finally
            {
                isoStore.Close();
            }
        }
    }
}
