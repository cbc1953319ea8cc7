// Stand-in for the host program's interface assembly, through which the host loads a DVR mini
// driver. The real assembly can't be had here; this holds only the members the driver and its
// host (example/, tests/) use.
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Paxton.Net2.OemDvrInterfaces
{
    /// <summary>
    /// Result of a mini driver call.
    /// </summary>
    public enum OemDvrStatus
    {
        OemDvrOk,
        OemDvrGeneralFailure,
        OemDvrFailureDenied,
        OemDvrFailureInvalidCredentials,
        OemDvrFailureLocked,
        OemDvrFailureCameraNotRecognised,
        OemDvrFailureMultiplexNotSupported,
        OemDvrFailurePlaybackFail,
        OemDvrFailureFootageSpeedNotSupported,
        OemDvrFailureNotManuallyExportable
    }

    /// <summary>
    /// What the host asks a playback to do.
    /// </summary>
    public enum OemDvrPlaybackFunction
    {
        None,
        StartPlaback,
        ForwardPlayback,
        BackwardPlayback,
        PausePlayback,
        StopPlayback
    }

    /// <summary>
    /// Where and as whom to connect to a DVR.
    /// </summary>
    public class OemDvrConnection
    {
        public string HostName { get; set; }
        public string Port { get; set; }
        public string UserId { get; set; }
        public string Password { get; set; }
    }

    /// <summary>
    /// A camera of a DVR.
    /// </summary>
    public class OemDvrCamera
    {
        public OemDvrCamera(string cameraId, string cameraName)
        {
            CameraId = cameraId;
            CameraName = cameraName;
        }

        public string CameraId { get; private set; }
        public string CameraName { get; private set; }
    }

    /// <summary>
    /// A request to play recorded footage.
    /// </summary>
    public class OemDvrFootageRequest
    {
        public OemDvrCamera[] DvrCameras { get; set; }
        public DateTime StartTimeUtc { get; set; }
        public OemDvrPlaybackFunction PlaybackFunction { get; set; }
        public uint PlaybackSpeed { get; set; }
    }

    /// <summary>
    /// The calls the host makes on a DVR mini driver.
    /// </summary>
    public interface IOemDvrMiniDriver
    {
        string GetSupplierIdentity();
        string CreateKeyByConnectionInfo(OemDvrConnection connectionInfo);
        OemDvrStatus VerifyDvrCredentials(OemDvrConnection connectionInfo);
        OemDvrStatus GetListOfCameras(OemDvrConnection connectionInfo, List<OemDvrCamera> cameras);
        OemDvrStatus PlayFootage(OemDvrConnection cnInfo, OemDvrFootageRequest pbInfo, Panel pbSurface);
        OemDvrStatus ControlFootage(OemDvrPlaybackFunction pbFunction, uint speed);
    }
}
