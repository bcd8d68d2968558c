/*
 * Sequential-layout structure whose fields match a native volume-change notification in order: an
 * event-context GUID, a mute flag marshalled as a four-byte Win32 BOOL, the master volume, a
 * channel count and a single channel-volume float.
 */
using System;
using System.Runtime.InteropServices;
namespace CoreAudioApi.Interfaces
{
    [StructLayoutAttribute(LayoutKind.Sequential)]
    internal struct AUDIO_VOLUME_NOTIFICATION_DATA
    {
        private void FixCS0649()
        {
            this.guidEventContext = System.Guid.Empty;
            this.bMuted = false;
            this.fMasterVolume = 0;
            this.nChannels = 0;
            this.ChannelVolume = 0;
        }
        
        public System.Guid guidEventContext;
        
        // BOOL
        [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Bool)]
        public bool bMuted;
        
        public float fMasterVolume;
        
        public uint nChannels;
        
        public float ChannelVolume;
    }
}
