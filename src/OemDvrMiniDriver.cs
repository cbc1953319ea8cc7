/*
 * Connects the host's OemDvr mini-driver calls to a DVR client SDK, covering credential checks,
 * camera listing, starting playback and controlling playback. Each call builds a key from the
 * connection details and looks for a logged-in device under that key in the shared
 * Multi_DeviceList. If none is found, it logs a new device in and stores it. Only one playback
 * session is tracked for the whole process: static fields hold the playing device's key, the
 * request and panel it started with, the last speed and the last two control actions.
 * ControlFootage reads these to decide whether to resume, restart in a new direction or change
 * speed. MELNONEX_Device holds one login id and one playback handle and passes commands to
 * NETClient, which Multi_DeviceList initialises on construction and cleans up when finalised.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Paxton.Net2.OemDvrInterfaces;
using System.Collections.Generic;


namespace Company.Product.OemDvrMiniDriver
{
    /// <summary>
    /// Mini driver that connects to DVRs, lists their cameras and plays back recorded footage.
    /// </summary>
    public class SampleMiniDriver : IOemDvrMiniDriver
    {       
        private static readonly log4net.ILog _logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        private static WmfPlayer _player;                             
        /// <summary>
        /// Shared by every instance of the driver. Its constructor initialises the native client,
        /// so that happens when this class's static fields are first set up. Devices stay logged in
        /// here between calls until playback stops or another device takes over playback.
        /// </summary>
        private static Multi_DeviceList dhDeviceList = new Multi_DeviceList();
        /// <summary>
        /// Key of the device that owns the current playback, empty until a playback start succeeds.
        /// ControlFootage finds the device by this key. The key is not cleared on stop, so later
        /// controls find no entry and return OemDvrFailureDenied.
        /// </summary>
        private static string sPlayBackKey = "";
        /// <summary>
        /// Speed of the last successful start or control. ControlFootage compares the new speed
        /// with it to choose between fast and slow.
        /// </summary>
        private static uint lastPlaySpeed = 0;
        /// <summary>
        /// The last and the one-before-last successful actions. After a pause, the earlier one
        /// tells ControlFootage whether the paused stream already runs in the requested direction
        /// and can simply resume.
        /// </summary>
        private static OemDvrPlaybackFunction lastControlType = OemDvrPlaybackFunction.None;
        private static OemDvrPlaybackFunction beforeLastControlType = OemDvrPlaybackFunction.None;
        /// <summary>
        /// Filled by GetCurrentTime with the playback position and window. Only nowTime is used, as
        /// the point from which to restart.
        /// </summary>
        private DateTime nowTime = new DateTime();
        private DateTime startTime = new DateTime();
        private DateTime endTime = new DateTime();

        /// <summary>
        /// Request and panel of the last successful start, reused when a direction change has to
        /// open a new playback.
        /// </summary>
        private static OemDvrFootageRequest selectedItem = null;
        private static System.Windows.Forms.Panel surface = null;



        #region IOemDvrMiniDriver Members

        /// <summary>
        /// Returns the OEM Dvr supplier identity. 
        /// </summary>
        /// <returns>The OEM Dvr supplier identity.</returns>
        public string GetSupplierIdentity()
        {
            _logger.InfoFormat("Queried supplier Oem DVR: {0}", "Melnonex DVR System");
            return "Melnonex DVR System";
        }

        /// <summary>
        /// Constructs a string key value based on connection info.
        /// This shall be a unique identifier within this assembly
        /// </summary>
        /// <param name="connectionInfo"> New2 OemDvrConnection information.</param>
        /// <returns>The constructed string.</returns>
        public string CreateKeyByConnectionInfo(OemDvrConnection connectionInfo)
        {
            // Joins host, port, user id and password with underscores, so the same host reached
            // with different credentials gets its own list entry and its own login. For example,
            // port 5000 appears in the key as _5000_.
            return connectionInfo.HostName + '_' + connectionInfo.Port + '_' + connectionInfo.UserId + '_' + connectionInfo.Password;
        }

        /// <summary>
        /// Verifies DVR credentials.
        /// </summary>
        /// <param name="connectionInfo">Information on the DVR to connect to.</param>
        /// <returns>Status. OemDVROk on success.</returns>
        public OemDvrStatus VerifyDvrCredentials(OemDvrConnection connectionInfo)
        {
            try
            {
                OemDvrStatus retStatus = OemDvrStatus.OemDvrGeneralFailure;
                string sKey = CreateKeyByConnectionInfo(connectionInfo);
                // The new instance is only used when the lookup misses. On a hit, Get replaces it
                // through ref with the stored device, which is already logged in.
                MELNONEX_Device SDK_Device = new MELNONEX_Device();
                // An entry already in the list answers OemDvrOk without contacting the DVR again.
                if (dhDeviceList.Get(sKey, ref SDK_Device))
                {
                    //Already access
                    retStatus = OemDvrStatus.OemDvrOk;
                }
                else
                {
                    //Try to access
                    retStatus = SDK_Device.Login(connectionInfo.HostName, Convert.ToInt32(connectionInfo.Port), connectionInfo.UserId, connectionInfo.Password);
                    if (retStatus == OemDvrStatus.OemDvrOk)
                    {
                        // Only successful logins are stored, so every listed device holds a login
                        // id.
                        dhDeviceList.Add(sKey, SDK_Device);
                        _logger.Info("Credentials OK");
                    }
                    else
                    {
                        _logger.Info("Credentials fail");
                    }
                }

                return retStatus;
            }
            catch (Exception exc)
            {
                _logger.Error(exc);
            }

            // Reached only when an exception was thrown, such as a Port value that cannot be
            // converted to int.
            return OemDvrStatus.OemDvrFailureDenied; // Something went wrong.
        }

        /// <summary>
        /// Gets a list of cameras from the DVR
        /// </summary>
        /// <param name="connectionInfo">Information on the DVR to connect to.</param>
        /// <param name="cameras">List updated with cameras found in DVR</param>
        /// <returns></returns>
        public OemDvrStatus GetListOfCameras(OemDvrConnection connectionInfo, List<OemDvrCamera> cameras)
        {           
            try
            {
                OemDvrStatus retStatus = OemDvrStatus.OemDvrGeneralFailure;
                string sKey = CreateKeyByConnectionInfo(connectionInfo);
                MELNONEX_Device SDK_Device = new MELNONEX_Device();
                if (dhDeviceList.Get(sKey, ref SDK_Device))
                {
                    //Already access
                    retStatus = OemDvrStatus.OemDvrOk;
                }
                else
                {
                    //Try to access
                    retStatus = SDK_Device.Login(connectionInfo.HostName, Convert.ToInt32(connectionInfo.Port), connectionInfo.UserId, connectionInfo.Password);
                    if (retStatus == OemDvrStatus.OemDvrOk)
                    {
                        dhDeviceList.Add(sKey, SDK_Device);
                    }
                    else
                    {
                        // A failed login returns its own status (invalid credentials, locked or
                        // general failure) and leaves the list unchanged.
                        return retStatus;
                    }
                }
                
                // The count comes from the device info returned at login, so no further query is
                // made here.
                int nChannelNum = SDK_Device.GetChannelNum();
                // Channels whose name query fails are skipped, so camera ids can have gaps: with 4
                // channels and channel 2 failing, the ids are "0", "1" and "3". The channel index,
                // as a string, is the camera id that PlayFootage later converts back to int.
                for (int i = 0; i < nChannelNum; i++)
                {
                    string sName = "";
                    if (SDK_Device.GetChannelName(i, ref sName))
                    {
                        cameras.Add(new OemDvrCamera(i.ToString(), sName));
                    }

                }

                // The count includes any cameras already in the caller's list, because the list is
                // appended to, not cleared.
                _logger.InfoFormat("Found {0} cameras.", cameras.Count);
                return OemDvrStatus.OemDvrOk;
            }
            catch (Exception exc)
            {
                _logger.Error(exc);
            }
            _logger.Error("Could not list cameras.");
            return OemDvrStatus.OemDvrFailureNotManuallyExportable; 
        }

        /// <summary>
        /// Start playback request.
        /// </summary>
        /// <param name="cnInfo"> OemDvrConnection info</param>
        /// <param name="pbInfo">Playback details.</param>
        /// <param name="pbSurface">Surface to redirect footage to.</param>
        /// <returns>OemDvrStatus.OemDvrOk on ok, OemDvrStatus.OemDvrFailurePlaybackFail on fail</returns>
        public OemDvrStatus PlayFootage(OemDvrConnection cnInfo, OemDvrFootageRequest pbInfo, System.Windows.Forms.Panel pbSurface)
        {
            string folder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            string file = Path.Combine(folder, "Paxton Access", "Net2OemDVRSampleVideo", "Wildlife.wmv");
            
            try
            {
                // Between 1 and 16 cameras are accepted, but only the first one is played.
                if (pbInfo.DvrCameras == null || pbInfo.DvrCameras.Length <= 0)
                {
                    _logger.Error("Playback request without cameras.");
                    return OemDvrStatus.OemDvrFailureCameraNotRecognised;
                }
                if (pbInfo.DvrCameras.Length > 16)
                {
                    _logger.ErrorFormat("Playback requesting {0} cameras.", pbInfo.DvrCameras.Length);
                    return OemDvrStatus.OemDvrFailureMultiplexNotSupported;
                }

                OemDvrStatus retStatus = OemDvrStatus.OemDvrGeneralFailure;
                string sKey = CreateKeyByConnectionInfo(cnInfo);
                MELNONEX_Device SDK_Device = new MELNONEX_Device();
                if (dhDeviceList.Get(sKey, ref SDK_Device))
                {
                    //Already access
                    retStatus = OemDvrStatus.OemDvrOk;
                }
                else
                {
                    //Try to access
                    retStatus = SDK_Device.Login(cnInfo.HostName, Convert.ToInt32(cnInfo.Port), cnInfo.UserId, cnInfo.Password);
                    if (retStatus == OemDvrStatus.OemDvrOk)
                    {
                        dhDeviceList.Add(sKey, SDK_Device);
                    }
                    else
                    {
                        return retStatus;
                    }
                }


                // Switching to a different device stops, logs out and drops the device that was
                // playing, so its playback does not keep running alongside the new one.
                if (sPlayBackKey != sKey)
                {
                    if (sPlayBackKey.Length > 0)
                    {
                        MELNONEX_Device SDK_PlayBackDevice = new MELNONEX_Device();
                        if (dhDeviceList.Get(sPlayBackKey, ref SDK_PlayBackDevice))
                        {
                            SDK_PlayBackDevice.PlayBackControl(PLAY_CONTROL.Stop);
                            SDK_PlayBackDevice.Logout();

                            dhDeviceList.Remove(sPlayBackKey);
                        }
                    }
                }

                //Call the DVR's API
                bool ret = false;
                // Only a start request is acted on here. The other listed functions leave ret
                // false and so return OemDvrFailurePlaybackFail; ControlFootage handles them
                // instead.
                switch (pbInfo.PlaybackFunction)
                {
                    case OemDvrPlaybackFunction.StartPlaback:
                        {
                            // Plays from ten seconds before the requested time up to 23:59:59 of
                            // the requested day. A request at 14:30:00 gives the window 14:29:50
                            // to 23:59:59, and a request at 23:59:55 still ends at 23:59:59. The
                            // new DateTime has unspecified kind.
                            DateTime endOfDay = new DateTime(pbInfo.StartTimeUtc.Year, pbInfo.StartTimeUtc.Month, pbInfo.StartTimeUtc.Day, 23, 59, 59);
                            // Direction 0 is passed for forward play; ControlFootage passes 1 for
                            // backward play.
                            ret = SDK_Device.PlayBackStart(Convert.ToInt32(pbInfo.DvrCameras[0].CameraId), pbInfo.StartTimeUtc.AddSeconds(-10), endOfDay, pbSurface.Handle, 0);
                        }
                        break;
                    case OemDvrPlaybackFunction.ForwardPlayback:
                        
                        break;
                    case OemDvrPlaybackFunction.BackwardPlayback:
                        break;
                    case OemDvrPlaybackFunction.PausePlayback:
                        break;
                    case OemDvrPlaybackFunction.StopPlayback:
                        break;
                    default:
                        _logger.WarnFormat("Unsupported playback request: {0}", pbInfo.PlaybackFunction);
                        break;
                }

                // State is recorded only on success, so a failed start leaves the previous
                // session's key and request in place. beforeLastControlType is left as it was.
                if (ret)
                {
                    lastPlaySpeed = pbInfo.PlaybackSpeed;
                    lastControlType = pbInfo.PlaybackFunction;
                    sPlayBackKey = sKey;
                    selectedItem = pbInfo;
                    surface = pbSurface;
                    return OemDvrStatus.OemDvrOk;
                }

            }
            catch (Exception exc)
            {
                _logger.Error(exc);
            }

            return OemDvrStatus.OemDvrFailurePlaybackFail; 
        }

        /// <summary>
        /// Control the playback of recorded footage.
        /// </summary>
        /// <param name="pbFunction">Playback function to perform.</param>
        /// <param name="speed">Speed percentage at which to playback.</param>
        /// <returns>OemDvrStatus.OemDvrOk on ok, OemDvrStatus.OemDvrFailureFootageSpeedNotSupported on fail</returns>
        public OemDvrStatus ControlFootage(OemDvrPlaybackFunction pbFunction, uint speed)
        {
            try
            {
                MELNONEX_Device SDK_Device = new MELNONEX_Device();
                // Requires a successful PlayFootage first. An empty key, or one whose device was
                // removed, gives OemDvrFailureDenied.
                if (!dhDeviceList.Get(sPlayBackKey, ref SDK_Device))
                {
                    return OemDvrStatus.OemDvrFailureDenied;                    
                }

                bool ret = false;
                //Call the DVR's API
                switch (pbFunction)
                {
                    case OemDvrPlaybackFunction.PausePlayback:
                        ret = SDK_Device.PlayBackControl(PLAY_CONTROL.Pause);
                        break;
                    case OemDvrPlaybackFunction.ForwardPlayback:
                        // Forward requested while paused or idle.
                        if (lastControlType == OemDvrPlaybackFunction.PausePlayback || lastControlType == OemDvrPlaybackFunction.None)
                        {
                            // Resuming: the stream was paused while going forward, so normal speed
                            // is set and play resumes. ret keeps only the result of Play.
                            if (beforeLastControlType == OemDvrPlaybackFunction.ForwardPlayback)
                            {
                                ret = SDK_Device.PlayBackControl(PLAY_CONTROL.NormalPlay);
                                ret = SDK_Device.PlayBackControl(PLAY_CONTROL.Play);
                            }
                            else
                            {
                                // The earlier stream ran backward, or none was running. A new
                                // forward playback starts at the current on-screen time and runs
                                // to the end of the original request's day.
                                SDK_Device.GetCurrentTime(ref nowTime, ref startTime, ref endTime);
                                DateTime endOfDay = new DateTime(selectedItem.StartTimeUtc.Year, selectedItem.StartTimeUtc.Month, selectedItem.StartTimeUtc.Day, 23, 59, 59);
                                ret = SDK_Device.PlayBackStart(Convert.ToInt32(selectedItem.DvrCameras[0].CameraId), nowTime, endOfDay, surface.Handle, 0);

                                // Marks the state as idle, so the next forward or backward request
                                // takes the restart path again.
                                if (!ret)
                                {
                                    lastControlType = OemDvrPlaybackFunction.None;
                                }
                            }
                        }
                        else if(lastControlType == OemDvrPlaybackFunction.BackwardPlayback)
                        {                            
                            // Switching from backward to forward while playing restarts forward
                            // from the current on-screen time.
                            SDK_Device.GetCurrentTime(ref nowTime, ref startTime, ref endTime);
                            DateTime endOfDay = new DateTime(selectedItem.StartTimeUtc.Year, selectedItem.StartTimeUtc.Month, selectedItem.StartTimeUtc.Day, 23, 59, 59);
                            ret = SDK_Device.PlayBackStart(Convert.ToInt32(selectedItem.DvrCameras[0].CameraId), nowTime, endOfDay, surface.Handle, 0);

                            if (!ret)
                            {
                                lastControlType = OemDvrPlaybackFunction.None;
                            }
                        }
                        else if (speed == 100)
                        {
                            ret = SDK_Device.PlayBackControl(PLAY_CONTROL.NormalPlay);
                        }
                        else if (lastPlaySpeed > speed)
                        {
                            ret = SDK_Device.PlayBackControl(PLAY_CONTROL.Slow);
                        }
                        else if (lastPlaySpeed < speed)
                        {
                            ret = SDK_Device.PlayBackControl(PLAY_CONTROL.Fast);
                        }

                        break;
                    case OemDvrPlaybackFunction.BackwardPlayback:
                        // Backward requested while paused or idle; resumes only if the paused
                        // stream was already going backward.
                        if (lastControlType == OemDvrPlaybackFunction.PausePlayback || lastControlType == OemDvrPlaybackFunction.None)
                        {
                            if (beforeLastControlType == OemDvrPlaybackFunction.BackwardPlayback)
                            {
                                ret = SDK_Device.PlayBackControl(PLAY_CONTROL.NormalPlay);
                                ret = SDK_Device.PlayBackControl(PLAY_CONTROL.Play);
                            }
                            else
                            {
                                SDK_Device.GetCurrentTime(ref nowTime, ref startTime, ref endTime);
                                // Starts backward playback (direction 1) over the window from ten
                                // seconds before the original start time up to the current
                                // on-screen time.
                                ret = SDK_Device.PlayBackStart(Convert.ToInt32(selectedItem.DvrCameras[0].CameraId), selectedItem.StartTimeUtc.AddSeconds(-10), nowTime, surface.Handle, 1);
                                if (!ret)
                                {
                                    lastControlType = OemDvrPlaybackFunction.None;
                                }
                            }
                        }
                        else if (lastControlType == OemDvrPlaybackFunction.StartPlaback || lastControlType == OemDvrPlaybackFunction.ForwardPlayback)
                        {
                            // Switching from a forward stream to backward restarts it the same
                            // way.
                            SDK_Device.GetCurrentTime(ref nowTime, ref startTime, ref endTime);
                            ret = SDK_Device.PlayBackStart(Convert.ToInt32(selectedItem.DvrCameras[0].CameraId), selectedItem.StartTimeUtc.AddSeconds(-10), nowTime, surface.Handle, 1);

                            if (!ret)
                            {
                                lastControlType = OemDvrPlaybackFunction.None;
                            }
                        }
                        else if (lastPlaySpeed > speed)
                        {
                            ret = SDK_Device.PlayBackControl(PLAY_CONTROL.Slow);
                        }
                        else if (lastPlaySpeed < speed)
                        {
                            ret = SDK_Device.PlayBackControl(PLAY_CONTROL.Fast);
                        }
                        
                        break;
                    case OemDvrPlaybackFunction.StopPlayback:
                        // Stopping ends playback, logs out and drops the device, so the next
                        // PlayFootage has to log in again.
                        ret = SDK_Device.PlayBackControl(PLAY_CONTROL.Stop);
                        SDK_Device.Logout();
                       
                        dhDeviceList.Remove(sPlayBackKey);
                        // These resets hold even if the stop fails; in that case lastControlType
                        // stays None instead of becoming StopPlayback.
                        lastPlaySpeed = 0;
                        lastControlType = OemDvrPlaybackFunction.None;
                        break;
                    default:
                        _logger.WarnFormat("Playback control {0} unsupported.", pbFunction);
                        break;
                }

                // On success the previous action moves to beforeLastControlType. Forward followed
                // by Pause leaves before = Forward and last = Pause, which lets the next Forward
                // resume.
                if (ret)
                {
                    lastPlaySpeed = speed;
                    beforeLastControlType = lastControlType;
                    lastControlType = pbFunction;
                    return OemDvrStatus.OemDvrOk;
                }
            }
            catch (Exception exc)
            {
                _logger.Error(exc);
            }

            // Every failure, including an unsupported function or an unchanged speed, reports this
            // single status.
            return OemDvrStatus.OemDvrFailureFootageSpeedNotSupported;
        }
        #endregion                       

        private void PbSurfaceResize(object sender, EventArgs e)
        {
            System.Windows.Forms.Panel pnl = sender as System.Windows.Forms.Panel;
            if (pnl == null)
            {
                return;
            }

            // Convert.ToInt16 throws OverflowException for sizes above 32767.
            short width = Convert.ToInt16(pnl.Width);
            short height = Convert.ToInt16(pnl.Height);
            bool resized = _player.ResizeVideo(width, height);
            if (!resized)
            {
                _logger.Error("Video resize failed");
            }
        }

        private void PbSurfacePaint(object sender, PaintEventArgs e)
        {
            // Asks the player to redraw; a failure is only logged.
            bool repainted = _player.Repaint();
            if (!repainted)
            {
                _logger.Error("Repaint failed");
            }
        }
    }


    /// <summary>
    /// Wraps one DVR connection of the client SDK.
    /// </summary> 
    public class MELNONEX_Device
    {
        /// <summary>
        /// 0 means not logged in. Every device call except Login requires a login id greater than
        /// 0.
        /// </summary>
        private int m_nLoginID = 0;
        /// <summary>
        /// 0 means no playback. Each instance holds at most one playback handle at a time.
        /// </summary>
        private int m_nPlayBackHandle = 0;
        private DateTime m_tmStart = new DateTime();
        private DateTime m_tmEnd = new DateTime();
        /// <summary>
        /// Filled by Login; its channel count answers GetChannelNum.
        /// </summary>
        private NET_DEVICEINFO m_cDeviceInfo = new NET_DEVICEINFO();

        public MELNONEX_Device()
        {
        }

        #region Properties
        #endregion

        #region Methods
        /// <summary>
        /// Performs device login.
        /// </summary>
        public OemDvrStatus Login(string sHostIP, int nPort, string sUserName, string sPassWord)
        {
            OemDvrStatus retStatus = OemDvrStatus.OemDvrGeneralFailure;
            // Logs in only once per instance. Calling again on an instance that is already logged
            // in returns OemDvrGeneralFailure without contacting the DVR.
            if (0 == m_nLoginID)
            {
                int error = 0;
                m_nLoginID = NETClient.NETLogin(sHostIP, Convert.ToUInt16(nPort), sUserName, sPassWord, 0, null, out m_cDeviceInfo, out error);
                if (0 == m_nLoginID)
                {
                    // Maps the SDK error code: 1 or 2 becomes invalid credentials, 3 becomes
                    // locked, and any other code becomes general failure.
                    switch (error)
                    {
                        case 1:
                        case 2:
                            {
                                retStatus = OemDvrStatus.OemDvrFailureInvalidCredentials;
                                return retStatus;
                            }
                        case 3:
                            {
                                retStatus = OemDvrStatus.OemDvrFailureLocked;
                                return retStatus;
                            }
                        default:
                            {
                                return retStatus;
                            }
                    }
                }
                retStatus = OemDvrStatus.OemDvrOk;
            }
            return retStatus;
        }

        /// <summary>
        /// Performs device logout.
        /// </summary>
        public bool Logout()
        {
            bool retStatus = false;
            // Returns false without calling the SDK when there was never a login.
            if (0 < m_nLoginID)
            {
                // Logout device
                NETClient.NETLogout(m_nLoginID);
                retStatus = true;
            }

            return retStatus;
        }        

        /// <summary>
        /// Get channel number
        /// </summary>
        public int GetChannelNum()
        {
            int nChannelNum = 0;
            if (0 < m_nLoginID)
            {
                nChannelNum = m_cDeviceInfo.byChanNum;
            }
            return nChannelNum;
        }

        /// <summary>
        /// Get channel name by index
        /// </summary>
        public bool GetChannelName(int nChannelId, ref string sChannelName)
        {        
            bool retStatus = false;
            if (m_nLoginID > 0)
            {
                object objChnTitleConfigOut = new object();
                // Reads the channel-title configuration for one channel. On failure, sChannelName
                // keeps the value passed in.
                if (NETClient.NETGetNewDevConfig(m_nLoginID, nChannelId, NETClient.CFG_CMD_CHANNELTITLE, ref objChnTitleConfigOut, typeof(AV_CFG_ChannelName), 0, 3000))
                {
                    AV_CFG_ChannelName avChnName = (AV_CFG_ChannelName)objChnTitleConfigOut;
                    // Converts the name's byte array into a string.
                    sChannelName = NETClient.NETByteArrayToString(avChnName.szName);

                    retStatus = true;
                }
            }
            return retStatus;
        }


        public bool GetCurrentTime(ref DateTime nowTime, ref DateTime startTime, ref DateTime endTime)
        {
            // Reads the current, start and end times of this device's playback handle. The
            // driver's callers ignore the returned bool.
            bool retStatus = NETClient.NETGetPlayBackOsdTime(m_nPlayBackHandle, ref nowTime, ref startTime, ref endTime);
            return retStatus;
        }

        /// <summary>
        /// True while a playback handle is held.
        /// </summary>
        public bool IsStart()
        {
            bool retStatus = false;
            if (m_nPlayBackHandle > 0)
            {
                retStatus = true;
            }
            return retStatus;
        }

        public bool PlayBackStart(int nChannelID, DateTime tmStart, DateTime tmEnd, System.IntPtr hWnd, int nDirection)
        {
            bool retStatus = false;

            if (m_nLoginID <= 0) return retStatus;

            // Any existing playback is stopped first. If that stop fails, the old handle is kept
            // and no new playback starts.
            if (m_nPlayBackHandle > 0)
            {
                if (NETClient.NETPlayBackControl(m_nPlayBackHandle, PLAY_CONTROL.Stop))
                {
                    m_nPlayBackHandle = 0;
                }
                else
                {
                    return retStatus;
                }
            }

            // Starts a time-range playback drawn into the given window handle. A result above 0 is
            // the new handle.
            m_nPlayBackHandle = NETClient.NETPlayBackByTimeEx2(m_nLoginID, nChannelID, tmStart, tmEnd, hWnd, null, IntPtr.Zero, null, IntPtr.Zero, nDirection, 3000);
            if (m_nPlayBackHandle > 0)
            {
                // Records the window of the playback that just started.
                m_tmStart = tmStart;
                m_tmEnd = tmEnd;
                retStatus = true;
            }

            return retStatus;
        }

        public bool PlayBackControl(PLAY_CONTROL emCommand)
        {
            bool retStatus = false;

            if (m_nLoginID <= 0) return retStatus;
            if (m_nPlayBackHandle <= 0) return retStatus;

            // Only the listed commands reach the SDK; any other value returns false.
            switch (emCommand)
            {
                case PLAY_CONTROL.Stop:
                    // The handle is cleared only when the stop succeeds, so a failed stop leaves
                    // playback marked as active.
                    if (NETClient.NETPlayBackControl(m_nPlayBackHandle, emCommand))
                    {
                        m_nPlayBackHandle = 0;
                        retStatus = true;
                    }

                    break;
                case PLAY_CONTROL.Play:
                case PLAY_CONTROL.Pause:
                case PLAY_CONTROL.Fast:
                case PLAY_CONTROL.Slow:
                case PLAY_CONTROL.NormalPlay:
                    retStatus = NETClient.NETPlayBackControl(m_nPlayBackHandle, emCommand);
                    break;
            }

            return retStatus;
        }
        #endregion
             
    }

    public class Multi_DeviceList
    {
        /// <summary>
        /// Keyed by CreateKeyByConnectionInfo. Every method takes this dictionary's lock, so
        /// lookups and changes from different threads do not interleave.
        /// </summary>
        private Dictionary<string, MELNONEX_Device> m_dMelnoNexDeviceList = new Dictionary<string, MELNONEX_Device>();

        public Multi_DeviceList()
        {
            try
            {
                // Initialises the native client with the disconnect callback. If this throws, the
                // message is shown and the process ends, so no device call runs on an
                // uninitialised client.
                NETClient.NETInit(fDisconnect, IntPtr.Zero);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                System.Diagnostics.Process.GetCurrentProcess().Kill();
            }
        }

        /// <summary>
        /// Destructor will remove all Client_Device
        /// </summary>
        ~Multi_DeviceList()
        {
            try
            {
                // Runs on the finalizer thread. It clears the list and releases the native client;
                // the devices it held are not logged out one by one.
                lock (m_dMelnoNexDeviceList)
                {
                    m_dMelnoNexDeviceList.Clear();
                }
                NETClient.NETCleanup();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        // Disconnection call back.
        private static fDisConnect fDisconnect = new fDisConnect(DisConnectEvent);
        /// <summary>
        /// The delegate handed to the native client is kept in a static field so it stays reachable
        /// for callbacks. The handler takes no action, so a device whose connection drops stays in
        /// the list.
        /// </summary>
        public static void DisConnectEvent(int lLoginID, System.Text.StringBuilder pchDVRIP, int nDVRPort, System.IntPtr dwUser)
        {

        }

        public void Add(string sKey, MELNONEX_Device dhDevice)
        {
            lock (m_dMelnoNexDeviceList)
            {
                // Dictionary.Add throws ArgumentException on a duplicate key. The driver adds a
                // key only after Get has missed on it.
                m_dMelnoNexDeviceList.Add(sKey, dhDevice);
            }
        }

        /// <summary>
        /// On a miss, dhDevice is left as passed in and false is returned.
        /// </summary>
        public bool Get(string sKey, ref MELNONEX_Device dhDevice)
        {
            bool bRet = false;
            lock (m_dMelnoNexDeviceList)
            {
                if (m_dMelnoNexDeviceList.ContainsKey(sKey))
                {
                    dhDevice = m_dMelnoNexDeviceList[sKey];
                    bRet = true;
                }
            }
            return bRet;
        }

        /// <summary>
        /// Replaces only an existing entry; a missing key returns false and nothing is added.
        /// </summary>
        public bool Set(string sKey, MELNONEX_Device dhDevice)
        {
            bool bRet = false;
            lock (m_dMelnoNexDeviceList)
            {
                if (m_dMelnoNexDeviceList.ContainsKey(sKey))
                {
                    m_dMelnoNexDeviceList[sKey] = dhDevice;
                    bRet = true;
                }
            }
            return bRet;
        }

        /// <summary>
        /// Returns false for a key that is not in the list, such as an empty one.
        /// </summary>
        public bool Remove(string sKey)
        {
            bool bRet = false;
            lock (m_dMelnoNexDeviceList)
            {
                if(m_dMelnoNexDeviceList.Remove(sKey))
                {
                    bRet = true;
                }                
            }
            return bRet;
        }
    }

}
