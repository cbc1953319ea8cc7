// Stand-in for the DVR's client SDK, a native library, and for the DVRs it talks to: neither can
// be had here. The DVRs are simulated from dvr.txt beside this assembly. Each stream writes one
// line to the console for each command it takes; that line stands for the footage a user would see.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;

namespace Company.Product.OemDvrMiniDriver
{
    /// <summary>
    /// Called by the SDK when a DVR connection drops.
    /// </summary>
    public delegate void fDisConnect(int lLoginID, StringBuilder pchDVRIP, int nDVRPort, IntPtr dwUser);

    /// <summary>
    /// Playback control commands.
    /// </summary>
    public enum PLAY_CONTROL
    {
        Play,
        Pause,
        Stop,
        Fast,
        Slow,
        NormalPlay
    }

    /// <summary>
    /// Device information returned at login.
    /// </summary>
    public struct NET_DEVICEINFO
    {
        public byte byChanNum;
    }

    /// <summary>
    /// Channel title configuration.
    /// </summary>
    public struct AV_CFG_ChannelName
    {
        public byte[] szName;
    }

    /// <summary>
    /// Client SDK calls, served by simulated DVRs.
    /// </summary>
    public static class NETClient
    {
        public const string CFG_CMD_CHANNELTITLE = "ChannelTitle";

        private const double MIN_SPEED = 0.125;
        private const double MAX_SPEED = 8;

        /// <summary>
        /// A simulated DVR: its address, users and channel titles (null for an unreadable title).
        /// </summary>
        private class DVR_INFO
        {
            public string m_sHost;
            public int m_nPort;
            public Dictionary<string, string> m_dPasswords = new Dictionary<string, string>();
            public HashSet<string> m_sLockedUsers = new HashSet<string>();
            public List<string> m_lChannels = new List<string>();
        }

        /// <summary>
        /// An open playback stream. Its position is m_tmAt plus the time since m_swSince times the
        /// speed, in the stream's direction, unless paused.
        /// </summary>
        private class PLAYBACK_INFO
        {
            public DVR_INFO m_cDvr;
            public int m_nChannel;
            public DateTime m_tmStart;
            public DateTime m_tmEnd;
            public int m_nDirection;
            public double m_dSpeed = 1;
            public bool m_bPaused;
            public DateTime m_tmAt;
            public Stopwatch m_swSince = Stopwatch.StartNew();

            public DateTime Position()
            {
                long nTicks = m_bPaused ? 0 : (long)(m_swSince.Elapsed.Ticks * m_dSpeed);
                DateTime tmNow = m_tmAt.AddTicks(m_nDirection == 0 ? nTicks : -nTicks);
                return tmNow < m_tmStart ? m_tmStart : (tmNow > m_tmEnd ? m_tmEnd : tmNow);
            }
        }

        private static List<DVR_INFO> s_lDvrs = new List<DVR_INFO>();
        private static Dictionary<int, DVR_INFO> s_dLogins = new Dictionary<int, DVR_INFO>();
        private static Dictionary<int, PLAYBACK_INFO> s_dStreams = new Dictionary<int, PLAYBACK_INFO>();
        private static int s_nLastHandle = 0;

        /// <summary>
        /// Reads the simulated DVRs from dvr.txt: a line "dvr HOST PORT", then its lines
        /// "user NAME PASSWORD [locked]" and "channel [TITLE]" in channel order.
        /// </summary>
        public static bool NETInit(fDisConnect cbDisConnect, IntPtr dwUser)
        {
            s_lDvrs.Clear();
            // CodeBase, not Location: a host that shadow-copies its plug-ins leaves dvr.txt behind.
            string sFile = Path.Combine(Path.GetDirectoryName(new Uri(typeof(NETClient).Assembly.CodeBase).LocalPath), "dvr.txt");
            foreach (string sLine in File.ReadAllLines(sFile))
            {
                string[] sWords = sLine.Trim().Split(new char[] { ' ' }, 2);
                string sRest = sWords.Length > 1 ? sWords[1].Trim() : "";
                switch (sWords[0])
                {
                    case "dvr":
                        string[] sAddress = sRest.Split(' ');
                        s_lDvrs.Add(new DVR_INFO { m_sHost = sAddress[0], m_nPort = Convert.ToInt32(sAddress[1]) });
                        break;
                    case "user":
                        string[] sUser = sRest.Split(' ');
                        s_lDvrs[s_lDvrs.Count - 1].m_dPasswords[sUser[0]] = sUser[1];
                        if (sUser.Length > 2 && sUser[2] == "locked")
                        {
                            s_lDvrs[s_lDvrs.Count - 1].m_sLockedUsers.Add(sUser[0]);
                        }
                        break;
                    case "channel":
                        s_lDvrs[s_lDvrs.Count - 1].m_lChannels.Add(sRest.Length > 0 ? sRest : null);
                        break;
                }
            }
            return true;
        }

        public static void NETCleanup()
        {
            s_dLogins.Clear();
            s_dStreams.Clear();
        }

        /// <summary>
        /// Returns a new login id, or 0 with error 1 (wrong password), 2 (unknown user), 3 (locked
        /// user) or 7 (no DVR at that address).
        /// </summary>
        public static int NETLogin(string pchDVRIP, ushort wDVRPort, string pchUserName, string pchPassword, int nSpecCap, object pCapParam, out NET_DEVICEINFO lpDeviceInfo, out int error)
        {
            lpDeviceInfo = new NET_DEVICEINFO();
            DVR_INFO cDvr = s_lDvrs.Find(d => d.m_sHost == pchDVRIP && d.m_nPort == wDVRPort);
            string sPassword = null;
            if (cDvr == null)
            {
                error = 7;
            }
            else if (!cDvr.m_dPasswords.TryGetValue(pchUserName, out sPassword))
            {
                error = 2;
            }
            else if (cDvr.m_sLockedUsers.Contains(pchUserName))
            {
                error = 3;
            }
            else if (sPassword != pchPassword)
            {
                error = 1;
            }
            else
            {
                error = 0;
                lpDeviceInfo.byChanNum = (byte)cDvr.m_lChannels.Count;
                s_dLogins[++s_nLastHandle] = cDvr;
                return s_nLastHandle;
            }
            return 0;
        }

        public static bool NETLogout(int lLoginID)
        {
            return s_dLogins.Remove(lLoginID);
        }

        /// <summary>
        /// Reads a channel's configuration; only CFG_CMD_CHANNELTITLE is served.
        /// </summary>
        public static bool NETGetNewDevConfig(int lLoginID, int lChannel, string strCommand, ref object obj, Type typeName, int nReserved, int waittime)
        {
            DVR_INFO cDvr;
            if (strCommand != CFG_CMD_CHANNELTITLE || !s_dLogins.TryGetValue(lLoginID, out cDvr)
                || lChannel < 0 || lChannel >= cDvr.m_lChannels.Count || cDvr.m_lChannels[lChannel] == null)
            {
                return false;
            }
            AV_CFG_ChannelName avChnName = new AV_CFG_ChannelName { szName = new byte[64] };
            byte[] byTitle = Encoding.UTF8.GetBytes(cDvr.m_lChannels[lChannel]);
            Array.Copy(byTitle, avChnName.szName, Math.Min(byTitle.Length, avChnName.szName.Length - 1));
            obj = avChnName;
            return true;
        }

        public static string NETByteArrayToString(byte[] byArray)
        {
            int nLength = Array.IndexOf(byArray, (byte)0);
            return Encoding.UTF8.GetString(byArray, 0, nLength < 0 ? byArray.Length : nLength);
        }

        /// <summary>
        /// Opens a stream of a channel's footage from tmStart to tmEnd, forward from the start
        /// (direction 0) or backward from the end (1). Returns its handle, or 0.
        /// </summary>
        public static int NETPlayBackByTimeEx2(int lLoginID, int nChannelID, DateTime tmStart, DateTime tmEnd, IntPtr hWnd, object cbDownLoadPos, IntPtr dwPosUser, object fDownLoadDataCallBack, IntPtr dwDataUser, int nDirection, int waittime)
        {
            DVR_INFO cDvr;
            if (!s_dLogins.TryGetValue(lLoginID, out cDvr) || nChannelID < 0 || nChannelID >= cDvr.m_lChannels.Count || tmStart >= tmEnd)
            {
                return 0;
            }
            PLAYBACK_INFO cStream = new PLAYBACK_INFO { m_cDvr = cDvr, m_nChannel = nChannelID, m_tmStart = tmStart, m_tmEnd = tmEnd, m_nDirection = nDirection, m_tmAt = nDirection == 0 ? tmStart : tmEnd };
            s_dStreams[++s_nLastHandle] = cStream;
            Show(cStream, "Open");
            return s_nLastHandle;
        }

        public static bool NETPlayBackControl(int lPlayHandle, PLAY_CONTROL emCommand)
        {
            PLAYBACK_INFO cStream;
            if (!s_dStreams.TryGetValue(lPlayHandle, out cStream))
            {
                return false;
            }
            cStream.m_tmAt = cStream.Position();
            cStream.m_swSince.Restart();
            switch (emCommand)
            {
                case PLAY_CONTROL.Play:
                case PLAY_CONTROL.Pause:
                    cStream.m_bPaused = emCommand == PLAY_CONTROL.Pause;
                    break;
                case PLAY_CONTROL.Fast:
                case PLAY_CONTROL.Slow:
                    double dSpeed = emCommand == PLAY_CONTROL.Fast ? cStream.m_dSpeed * 2 : cStream.m_dSpeed / 2;
                    if (dSpeed > MAX_SPEED || dSpeed < MIN_SPEED)
                    {
                        return false;
                    }
                    cStream.m_dSpeed = dSpeed;
                    break;
                case PLAY_CONTROL.NormalPlay:
                    cStream.m_dSpeed = 1;
                    break;
                case PLAY_CONTROL.Stop:
                    s_dStreams.Remove(lPlayHandle);
                    break;
            }
            Show(cStream, emCommand.ToString());
            return true;
        }

        public static bool NETGetPlayBackOsdTime(int lPlayHandle, ref DateTime lpOsdTime, ref DateTime lpStartTime, ref DateTime lpEndTime)
        {
            PLAYBACK_INFO cStream;
            if (!s_dStreams.TryGetValue(lPlayHandle, out cStream))
            {
                return false;
            }
            lpOsdTime = cStream.Position();
            lpStartTime = cStream.m_tmStart;
            lpEndTime = cStream.m_tmEnd;
            return true;
        }

        /// <summary>
        /// Writes the line that stands for what the stream shows now.
        /// </summary>
        private static void Show(PLAYBACK_INFO cStream, string sCommand)
        {
            const string sFormat = "yyyy-MM-dd HH:mm:ss";
            Console.WriteLine("DVR {0}:{1} channel {2} \"{3}\": {4}, {5} to {6}, {7}, {8}x{9}, at {10}",
                cStream.m_cDvr.m_sHost, cStream.m_cDvr.m_nPort, cStream.m_nChannel, cStream.m_cDvr.m_lChannels[cStream.m_nChannel],
                sCommand, cStream.m_tmStart.ToString(sFormat), cStream.m_tmEnd.ToString(sFormat),
                cStream.m_nDirection == 0 ? "forward" : "backward", cStream.m_dSpeed.ToString(CultureInfo.InvariantCulture),
                cStream.m_bPaused ? ", paused" : "", cStream.Position().ToString(sFormat));
        }
    }
}
