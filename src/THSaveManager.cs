using System;
using System.Xml.Serialization;
using System.IO;
using System.Security.Cryptography;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework;
using System.Threading;

namespace WelveRex
{
	/// <summary>
	/// Owns the player's storage device and reads, writes and deletes save files inside the "Saves"
	/// container. Every storage call here waits for the container to open, so it blocks the calling
	/// thread.
	/// </summary>
	class THSaveManager
	{
		public THSaveManager()
		{
		}

        /// <summary>
        /// Makes sure that the game has a valid storage device.  If it does then this should return true.
        /// If this is the first time you have ever selected a storage device it will open a dialog in 
        /// the XNA library asking you to select the storage device.
        /// </summary>
        /// <returns>True if we have a valid storage device afterwards.</returns>
        public bool ChooseStorage()
        {
            THDebug.PrintVerbose(THLogPriority.DEBUG, "Checking storage.");
            // IsConnected is checked again because a device chosen earlier can be removed. A
            // device that is no longer connected falls through and the selector is shown again.
            if (mStorageDevice != null && mStorageDevice.IsConnected)
            {
                // Storage device is already connected.  Return true.
                THDebug.PrintVerbose(THLogPriority.DEBUG, "Storage already connected.  Returning.");
                return true;
            }
            // Asks for a storage device.
            if (!mWaitingForUser) // There was a bug where we were waiting for a second callback and crashing intermittently.  This was a hack to guard against that.
            {
                try
                {
                    THDebug.PrintVerbose(THLogPriority.DEBUG, "Calling StorageDevice.BeginShowSelector.");
                    // The flag is raised before BeginShowSelector because the callback clears it.
                    // If the callback ran before the flag was set, the wait loop below would never
                    // see it cleared.
                    mWaitingForUser = true;
                    StorageDevice.BeginShowSelector(PlayerIndex.One, ChooseStorageDeviceCallback, null);
                }
                catch (System.InvalidOperationException)
                {
                    THDebug.PrintVerbose(THLogPriority.DEBUG, "InvalidOperationException while trying to save.");
                    mWaitingForUser = true;
                    StorageDevice.BeginShowSelector(PlayerIndex.One, ChooseStorageDeviceCallback, null);
                }
            }
            // Blocks waiting for the user to select the storage device.
            int spinWaitCounter = 0;
            // The only way out of this loop is ChooseStorageDeviceCallback clearing
            // mWaitingForUser.
            while (mWaitingForUser)
            {
                // On a single core, spinning would starve the thread that runs the callback, so
                // every pass sleeps. Otherwise the loop spins and sleeps 1 ms on every 100th pass,
                // e.g. passes 100, 200 and 300.
                if (System.Environment.ProcessorCount == 1 || ((++spinWaitCounter % 100) == 0))
                {
                    System.Threading.Thread.Sleep(1);
                }
                else
                {
                    System.Threading.Thread.SpinWait(20);
                }
            }
            // A cancelled or failed selection leaves no connected device, so the result is checked
            // rather than assumed.
            if (mStorageDevice != null && mStorageDevice.IsConnected)
            {
                // Storage device is now connected.
                THDebug.PrintVerbose(THLogPriority.DEBUG, "Storage connection successful.  Returning.");
                return true;
            }
            // Stroage device was not connected.
            THDebug.PrintVerbose(THLogPriority.DEBUG, "Storage not connected yet.  Returning.");
            return false;
        }

        /// <summary>
        /// This is the callback for when we connect to a storage device, or fail to.
        /// </summary>
        /// <param name="result"></param>
        void ChooseStorageDeviceCallback(IAsyncResult result)
        {
            THDebug.PrintVerbose(THLogPriority.DEBUG, "Call back returned.  Ending show selector.");
            // This runs on the selector's thread. mStorageDevice must be assigned before
            // mWaitingForUser is cleared, or ChooseStorage could read the old device.
            mStorageDevice = StorageDevice.EndShowSelector(result);
            THDebug.PrintVerbose(THLogPriority.DEBUG, "Setting mWaitingForUser to false.");
            mWaitingForUser = false;
        }

        /// <summary>
        /// On the 360 saving can present a list of failure types.  This function returns what kind of result happened 
        /// from the last save or load attempt.  Careful, it's static so make sure to 
        /// check mSaveResultDirty or mLoadResultDirty before using this function!
        /// </summary>
        /// <returns></returns>
        public static THSaveResult GetSaveResult()
        {
            return mSaveResult;
        }

        public static THSaveResult GetLoadResult()
        {
            return mLoadResult;
        }

        public static void DisplayOutOfSpaceDialog()
        {
        }

        /// <summary>
        /// Generic call for saving any XmlSerializable object to a file.  Memory units must be pre-selected for the XBox 360
        /// so we have a mContainerName and check if the mStorageDevice is connected before we do anything.
        /// </summary>
        /// <param name="saveData">Any object that supports Xml Serialization.</param>
        /// <param name="fileName">The name of the file to output to.</param>
        internal void SaveObject(object saveData, string fileName)
        {
            // If we have a storage device we save out our XmlDoc.
            if (mStorageDevice != null)
            {
                // Get a connection to our storage.
                if (mStorageDevice.IsConnected)
                {
                    // If there is no connected device, SaveObject writes nothing and reports
                    // nothing. Waiting on the handle means the file has been written by the time
                    // SaveObject returns.
                    IAsyncResult anAsyncResult = mStorageDevice.BeginOpenContainer(mContainerName, null, null);
                    anAsyncResult.AsyncWaitHandle.WaitOne();
                    StorageContainer aStorageContainer = mStorageDevice.EndOpenContainer(anAsyncResult);
                    // If this file already exists, delete it.
                    if (aStorageContainer.FileExists(fileName))
                        aStorageContainer.DeleteFile(fileName);
                    Stream aStreamEnc = aStorageContainer.CreateFile(fileName);
                    // Create XmlSerializer object.
                    XmlSerializer d = new XmlSerializer(saveData.GetType());

                    // Create the AES encryption key.
                    AesCryptoServiceProvider aAESKey = new AesCryptoServiceProvider();
                    byte[] c1 = {0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00};
                    byte[] c2 = {0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00};
                    // LoadObject builds its decryptor from matching c1 and c2 arrays. If either
                    // side changes without the other, existing saves can no longer be read.
                    ICryptoTransform Encryptor = aAESKey.CreateEncryptor(c1,c2);
                    // Create AESKey encryption stream.
                    CryptoStream anEnc = new CryptoStream(aStreamEnc,Encryptor,CryptoStreamMode.Write);
                    // Serialize our document.
                    d.Serialize(anEnc, saveData);
                    // Closing the CryptoStream writes the final padded block and also closes
                    // aStreamEnc. It must happen before the container is disposed, or the end of
                    // the file is lost.
                    anEnc.Close();
                    aStreamEnc.Close();
                    // The container is disposed only after every stream on it has been closed.
                    aStorageContainer.Dispose();
                    anAsyncResult.AsyncWaitHandle.Close();
                }
            }
        }

        /// <summary>
        /// Generic function for loading an xml serialized object.
        /// </summary>
        /// <param name="type">Type of object to create</param>
        /// <param name="fileName">File for the object's serialized data.</param>
        /// <returns></returns>
        public object LoadObject(System.Type type, string fileName)
        {
            // Callers must have chosen a connected device first, because mStorageDevice is used
            // here without a check. The result is null when the file is absent or cannot be read
            // either way.
            object aRet = null;
            THDebug.Print(THLogPriority.INFO, "Attempting to load " + fileName);
            IAsyncResult anAsyncResult = mStorageDevice.BeginOpenContainer(mContainerName, null, null);
            anAsyncResult.AsyncWaitHandle.WaitOne();
            StorageContainer aStorageContainer = mStorageDevice.EndOpenContainer(anAsyncResult);
            // The handle's wait is finished, so it is closed straight away, before any file work.
            anAsyncResult.AsyncWaitHandle.Close();

            // If the file exists.
            if (aStorageContainer.FileExists(fileName))
            {
                // Loads the XmlDoc.
                Stream aStreamEnc = null;
                // The first attempt reads the file as plain XML, so unencrypted saves still load.
                // Any exception sends control to the encrypted path.
                try
                {
                    aStreamEnc = aStorageContainer.OpenFile(fileName, System.IO.FileMode.Open);
                    XmlSerializer aReader = new XmlSerializer(type);
                    aRet = aReader.Deserialize(aStreamEnc);
                    aStreamEnc.Close();
                }
                catch (Exception)
                {
                    if (aStreamEnc != null)
                        aStreamEnc.Close();
                    THDebug.PrintVerbose("Couldn't deserialize xml; attempting to decrypt.");
                    // The file is reopened because the first attempt may already have consumed
                    // part of the stream.
                    aStreamEnc = aStorageContainer.OpenFile(fileName, System.IO.FileMode.Open);
                    XmlSerializer aReader = new XmlSerializer(type);

                    AesCryptoServiceProvider aAESKey = new AesCryptoServiceProvider();
                    byte[] c1 = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
                    byte[] c2 = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
                    // These arrays must match the ones SaveObject uses for its encryptor.
                    ICryptoTransform Decryptor = aAESKey.CreateDecryptor(c1, c2);
                    CryptoStream aDec = new CryptoStream(aStreamEnc, Decryptor, CryptoStreamMode.Read);

                    // A failed decrypt or parse is logged and leaves aRet null.
                    try
                    {
                        aRet = aReader.Deserialize(aDec);
                    }
                    catch (Exception e)
                    {
                        THDebug.Print("Error deserializing encrypted stream: " + e.Message);
                    }
                    aDec.Close();
                }
            }
            aStorageContainer.Dispose();
            return aRet;
        }

        /// <summary>
        /// Calls the PreSave to let the save data remove data that can generated at load time, then calls SaveObject.
        /// </summary>
        /// <param name="saveData"></param>
        /// <param name="index"></param>
        internal void SaveGame(THSaveData saveData, int index)
        {
            // The slot index goes straight into the file name, e.g. index 4 (RANDOMIZER_SAVE)
            // gives "Save4.sav". SaveGame, LoadGame and DeleteGame must all build the name the
            // same way.
            string filename = "Save" + index + ".sav";
            THDebug.Print(THLogPriority.INFO, "Attempting to save " + filename);
            // Make sure our save data doesn't have redundant data.
            saveData.PreSave();

            SaveObject(saveData, filename);
        }

        /// <summary>
        /// Calls LoadObject with the save games filename.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public THSaveData LoadGame(int index)
        {
            string filename = "Save" + index + ".sav";
            // The cast yields null when LoadObject found or read nothing.
            return (THSaveData)LoadObject(typeof(THSaveData), filename);
        }

        /// <summary>
        /// Deletes a saved game from the storage device.
        /// </summary>
        /// <param name="index"></param>
        internal void DeleteGame(int index)
        {
            string filename = "Save" + index + ".sav";
            THDebug.Print(THLogPriority.INFO, "Attempting to delete " + filename);
            // A missing device or a missing file is not an error; nothing is deleted.
            if (mStorageDevice != null)
            {
                // Get a connection to our storage.
                if (mStorageDevice.IsConnected)
                {
                    IAsyncResult anAsyncResult = mStorageDevice.BeginOpenContainer(mContainerName, null, null);
                    anAsyncResult.AsyncWaitHandle.WaitOne();
                    StorageContainer aStorageContainer = mStorageDevice.EndOpenContainer(anAsyncResult);
                    if (aStorageContainer.FileExists(filename))
                    {
                        aStorageContainer.DeleteFile(filename);
                    }
                    aStorageContainer.Dispose();
                    anAsyncResult.AsyncWaitHandle.Close();
                }
            }
        }

        // Constants.
        public const int NUM_NORMAL_SAVES = 3;
        /// <summary>
        /// SPEEDRUN_SAVE equals NUM_NORMAL_SAVES, so if normal slots count from 0 the special slots
        /// sit right after them. Raising NUM_NORMAL_SAVES without moving these would make two slots
        /// share a file.
        /// </summary>
        public const int SPEEDRUN_SAVE = 3;
        public const int RANDOMIZER_SAVE = 4;

        // A separate container storing saves is like a folder in Windows, we 
        // create it at load or save time because the user has to pick it.
        static string mContainerName = "Saves";

        // Stored objects. 
        private StorageDevice mStorageDevice;

        // Hack variables to be able to return from a callback properly.
        private bool mWaitingForUser;

        // Describes the status of the last save or load operation.
        static THSaveResult mSaveResult = THSaveResult.Ok;
        static THSaveResult mLoadResult = THSaveResult.Ok;
        public static bool mSaveResultDirty = false;
        public static bool mLoadResultDirty = false;

        // Used to store how much memory a save or a load operation would require.  Necessary because
        // Microsoft requires that we ask for all of it at once.
        public static ulong mRequiredBlocks = 0;
    }
}
