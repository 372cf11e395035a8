// Stand-in for Android.Media of Mono.Android (not served here): the media player DroidSoundManager plays phrase
// recordings with. It reads the file's WAV header as prepare does, and hands what it starts to play to the phone.
using System;
using System.Globalization;
using System.IO;
using System.Text;
using Phone;

namespace Android.Media
{
    public class MediaPlayer : Java.Lang.Object
    {
        string path;
        TimeSpan? duration;

        public bool IsPlaying { get; private set; }

        public void SetDataSource(string path)
        {
            if (!File.Exists(path))
                throw new IOException("setDataSource failed: no file " + path);
            this.path = path;
        }

        // A PCM WAV file (RIFF/WAVE with fmt and data chunks) can be played; anything else fails as on a phone.
        public void Prepare()
        {
            var bytes = File.ReadAllBytes(path ?? throw new InvalidOperationException("prepare called in state Idle"));
            if (bytes.Length < 12 || Encoding.ASCII.GetString(bytes, 0, 4) != "RIFF" || Encoding.ASCII.GetString(bytes, 8, 4) != "WAVE")
                throw new IOException("Prepare failed: " + path + " is not a recording the player can play");
            int byteRate = 0, data = -1;
            for (var at = 12; at + 8 <= bytes.Length; at += 8 + BitConverter.ToInt32(bytes, at + 4))
            {
                var chunk = Encoding.ASCII.GetString(bytes, at, 4);
                if (chunk == "fmt " && at + 20 <= bytes.Length)
                    byteRate = BitConverter.ToInt32(bytes, at + 16);
                else if (chunk == "data")
                    data = BitConverter.ToInt32(bytes, at + 4);
            }
            if (byteRate <= 0 || data < 0)
                throw new IOException("Prepare failed: " + path + " has no sound in it");
            duration = TimeSpan.FromSeconds((double)data / byteRate);
        }

        public void Start()
        {
            if (duration == null)
                throw new InvalidOperationException("start called before prepare");
            IsPlaying = true;
            PhoneScreen.Show("sound", $"{Path.GetFileName(path)} ({duration.Value.TotalSeconds.ToString("0.0", CultureInfo.InvariantCulture)} s)");
        }

        public void Stop() => IsPlaying = false;

        public void Release()
        {
            IsPlaying = false;
            path = null;
            duration = null;
        }
    }
}
