/*
 * Mirrors the running game's save into a TrackerData snapshot and pushes it as JSON through a
 * socket server. Update polls the current save on each call. When hit points, screen count or area
 * differ from the values last sent, it refreshes the snapshot and sends it. AddSplit, End and
 * Reset also record or clear splits and then send. The m-Previous fields hold what was last sent,
 * and the m-Current fields hold what the last poll saw.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Threading.Tasks;
using System.IO.Compression;
using System.Net.Sockets;
using Newtonsoft.Json;
using Socket;

namespace WelveRex.Source.Engine
{
    public class Tracker
    {
        #region Vars
        /// <summary>
        /// Latest save fetched by Update; Save reads it, so Update must have run with a non-null
        /// save before AddSplit or End sends.
        /// </summary>
        private THSaveData saveData;
        private TrackerData trackerData;

        public string mPreviousArea = "";
        public string mCurrentArea = "";

        public int mPreviousHP;
        public int mCurrentHP;

        public int mPreviousScreen;
        public int mCurrentScreen;

        public bool mHasSaved;
               
        private SocketServer ss;
            
        #endregion

        public Tracker()
        {
            //Starts server
            ss = new SocketServer(19906);
            // The server listens on port 19906 for the life of the tracker, and every snapshot
            // goes out through it.
            ss.Start();

            trackerData = new TrackerData();
            
        }
        //Network
        internal async Task Save()
        {
            await ss.Send(JsonConvert.SerializeObject(trackerData));

            // The previous fields are copied from the save only after the send is awaited;
            // matching them to the polled values is what stops Update from detecting the same
            // change again.
            mPreviousArea = saveData.GetCurrentAutoMapName();
            mPreviousHP = saveData.GetHitPoints();
            mPreviousScreen = saveData.mScreenCount;
        }
        #region Updates
        public void Update()
        {
            saveData = THGame.mGame.GetCurrentSave();
            if (saveData == null) return;
            // Compares against values stored on the previous call, so a change seen in one poll is
            // sent on the next one. For example, if HP falls from 300 to 290, this call stores 290
            // and the following call finds 300 != 290 and sends.
            if (mPreviousHP != mCurrentHP || mPreviousScreen != mCurrentScreen || mPreviousArea != mCurrentArea)
            {
                //Set Data.
                trackerData.UpdateTrackerInfo(saveData);
                Save();
            }
            mCurrentArea = saveData.GetCurrentAutoMapName();
            mCurrentHP = saveData.GetHitPoints();
            mCurrentScreen = saveData.mScreenCount;
        }
        public void Start(THSaveData saveData)
        {
            if (saveData == null) return;
            trackerData.SetData(saveData);
        }

        // Network send.
        public void Reset()
        {
            trackerData.ResetSplits();
            trackerData.SetData(THGame.mGame.GetDefaultSave());
            ss.Send(JsonConvert.SerializeObject(trackerData));
            
            mPreviousArea = "";
            mCurrentArea = "";
            mPreviousScreen = 0;
            // Previous and current are reset to the same baseline, so polling sends nothing until
            // a real value differs from it.
            mPreviousHP = 300;
            mCurrentScreen = 0;
            mCurrentHP = 300;
            
        }
        //End
        public void End()
        {
            trackerData.UpdateEndTime();
            Save();
        }
        //Splits
        public void AddSplit(THSaveData saveData, string splitName, bool isItem = false, bool isKeypoint = false)
        {
            // If both flags are true, the item path wins. Any split that is not a keypoint goes
            // through SetItemSplit, and only keypoints use SetKeyPointSplit, which skips empty
            // names.
            if (isItem)
            {
                trackerData.SetItemSplit(saveData, splitName);
                Save();
            }
            else if (isKeypoint)
            {
                trackerData.SetKeyPointSplit(saveData, splitName);
                Save();
            }
            else
            {
                trackerData.SetItemSplit(saveData, splitName);
                Save();
            }
        }
        #endregion
    }
}
