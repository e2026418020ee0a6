using System;
using System.Runtime.InteropServices;
using System.Text;

namespace tomatoTimer
{
    /// <summary>
    /// Wraps one MCI device, addressed by alias mediaName, so two Media instances only stay
    /// independent if they are built with different names.
    /// </summary>
    public class Media
    {
        /// <summary>
        /// API mciSendString function 
        /// </summary>
        [DllImport("winmm.dll", EntryPoint = "mciSendString")]   
        private static extern int mciSendString(string strCommand, StringBuilder strReturn, int iReturnLength, IntPtr hwndCallback);   


        /// <summary>
        /// API mciGetErrorString function
        /// </summary>
        [DllImport("winmm.dll", EntryPoint = "mciGetErrorString")]   
        public static extern int mciGetErrorString(int errCode, StringBuilder errMsg, int buflen);   


        //Required private field member
        private string mediaName = "media"; //use it as the media name

        private string command = string.Empty;

        public Media(string strMediaName)   
        { if (!string.IsNullOrEmpty(strMediaName))   
        { mediaName = strMediaName;   
            }   
        }

        /// <summary>   
        /// close opened multimedia file,free resourece 
        /// </summary>
        private void Close()
        {
            // MCI reports an error for an alias that is not open, and the result is ignored here,
            // so Close is harmless to call at any time.
            command = "Close " + mediaName;
            mciSendString(command, null, 0, IntPtr.Zero);
        }

        /// <summary>
        /// open multimedia file named "filename"
        /// </summary>
        /// <returns></returns> 
        private bool Open()
        {
            // Closing first lets Open be called again under the same alias; MCI refuses to open an
            // alias that is already in use.
            Close();
            // The "type mpegvideo" device is tried first; if MCI rejects it, the open is retried
            // without a type so MCI picks the device from the file extension.
            command = "Open \"" + fileName + "\" type mpegvideo alias " + mediaName;
            error = mciSendString(command, null, 0, IntPtr.Zero);
            if (error != 0)
            {
                command = "open \"" + fileName + "\" alias " + mediaName;
                error = mciSendString(command, null, 0, IntPtr.Zero);
                if (error == 0)   
                    return true;
                return false;
            }
            else
                return true;
        }

        private string fileName;
        private StringBuilder msg;
        private StringBuilder returnData;
        private int error;

        /// <summary>   
        /// play multimedia file use mciSendString
        /// </summary>
        /// <returns></returns>   
        private bool Play(bool bRepeat)
        {
            if (Open())            //Open the file to play first
            {
                if (bRepeat)//repeat ? 
                    command = "Play " + mediaName + " repeat";
                else       //no repeat
                    command = "Play " + mediaName;

                error = mciSendString(command, null, 0, IntPtr.Zero);
                if (error == 0)
                {
                    return true;
                }
                else
                {
                    // A failed play leaves the device open, so it is closed here to free the alias
                    // before returning false.
                    Close();
                    return false;
                }
            }
            else
                return false;
        }

        /// <summary>   
        /// check if the file has been readied
        /// </summary>
        /// <returns></returns>   
        public bool IsOpen()
        {
            command = "status " + mediaName + " mode";
            // The same capacity, 128, is passed as the buffer length so MCI never writes past the
            // StringBuilder.
            returnData = new StringBuilder(128);
            error = mciSendString(command, returnData, 128, IntPtr.Zero);
            // The status reply is matched by exact length and text, so any other mode, an empty
            // reply, or a failed query all give false.
            if ((returnData.Length == 4) && (returnData.ToString().Substring(0, 4) == "open"))
                return true;

            return false;
        }

        /// <summary>   
        /// check if the file has been paused
        /// </summary>
        /// <returns></returns> 
        public bool IsPaused()
        {
            command = "status " + mediaName + " mode";
            returnData = new StringBuilder(128);
            error = mciSendString(command, returnData, 128, IntPtr.Zero);
            if ((returnData.Length == 6) && (returnData.ToString().Substring(0, 6) == "paused"))
                return true;

            return false;
        }

        /// <summary>   
        /// check if the file has been stopped now
        /// </summary>
        /// <returns></returns>
        public bool IsStopped()
        {
            command = "status " + mediaName + " mode";
            returnData = new StringBuilder(128);
            error = mciSendString(command, returnData, 128, IntPtr.Zero);
            if ((returnData.Length == 7) && (returnData.ToString().Substring(0, 7) == "stopped"))
                return true;

            return false;
        }

        /// <summary>   
        /// Pause the file playing
        /// </summary>
        /// <returns></returns>
        public void Pause()
        {
            //if has been paused ,continue playing
            if (Paused)
            {
                Resume();
                Paused = false;
            }
            else //Pause the playing
            {
                // Pausing is only sent while MCI reports "playing", so Paused is never set for a
                // stopped or unopened device.
                if (IsPlaying())
                {
                    command = "pause " + mediaName;
                    error = mciSendString(command, null, 0, IntPtr.Zero);
                    Paused = true;
                }
            }
        }

        //是否处于暂停
        public bool Paused { get; set; }

        /// <summary>   
        /// Stop the file playing ,free resources
        /// </summary>
        public void Stop()
        {
            command = "stop " + mediaName;
            error = mciSendString(command, null, 0, IntPtr.Zero);
            // Paused is cleared before closing so a later Pause call starts a fresh pause instead
            // of trying to resume a closed device.
            Paused = false;

            Close();
        }

        /// <summary>   
        /// Resume the paused playing state
        /// </summary>
        public void Resume()
        {
            command = "resume " + mediaName;
            error = mciSendString(command, null, 0, IntPtr.Zero);
            Paused = false;
        }

        /// <summary>   
        /// Check if the file is playing
        /// </summary>
        /// <returns></returns>
        public bool IsPlaying()
        {
            command = "status " + mediaName + " mode";
            returnData = new StringBuilder(128);
            error = mciSendString(command, returnData, 128, IntPtr.Zero);
            if ((returnData.Length == 7) && (returnData.ToString().Substring(0, 7) == "playing"))
                return true;

            return false;
        }

        /// <summary>   
        /// directly play action, user just need call this function
        /// </summary>   
        /// <param name="fileName">the multimedia file path</param>
        /// <param name="iVolume">the playing volume(0--1000)</param>   
        /// <param name="bRepeat">repeat ?</param>
        public void Play(string fileName, int iVolume, bool bRepeat)
        {
            // The path is kept in a field because the private Open reads it when it builds the
            // open command.
            this.fileName = fileName;
            // Open closes any earlier device, paused or not, so a new Play starts unpaused.
            Paused = false;
            Play(bRepeat);
            // Volume is set after Play because the setaudio command needs the alias to be open; if
            // Play failed, the command fails and the return value is dropped.
            SetVolume(iVolume);
        }

        /// <summary>   
        /// set the playing volume (0 --- 1000）
        /// </summary>
        /// <param name="volume"></param>   
        public bool SetVolume(int volume)
        {
            // Values outside 0 to 1000 are rejected without sending a command, for example
            // SetVolume(1500) returns false and leaves the volume unchanged.
            if (volume >= 0 && volume <= 1000)
            {
                command = "setaudio " + mediaName + " volume to " + volume.ToString();
                error = mciSendString(command, null, 0, IntPtr.Zero);
                if (error == 0)   
                    return true;
                else                                                                   
                    return false;
            }
            return false;
        }
    }

    //class Media end
}
