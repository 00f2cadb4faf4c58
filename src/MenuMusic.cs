/*
 * Plays the launcher's menu track in a loop through a WPF MediaPlayer and pauses it when the
 * settings or a running game call for silence. Callers only record the desired state with
 * SetState. Apply turns that state into Play or Pause once the asynchronous open has finished, and
 * the MediaOpened and MediaEnded handlers call Apply again. As a result, a request made before
 * opening takes effect later, and each finished pass restarts the track. MusicProbe drives one
 * instance through play, pause, resume and end of track, then writes the outcome to a file.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Threading;

namespace Welnolio
{
    public sealed class MenuMusic : IDisposable
    {
        private bool opened;
        private bool playing;
        private bool disposed;
        /// <summary>
        /// wanted is what the caller asked for, while playing is what was last sent to the player;
        /// Apply reconciles the two.
        /// </summary>
        private bool wanted;
        private bool failed;
        public Action Changed;
        public bool Opened { get { return opened; } }
        public bool Playing { get { return playing; } }
        public string Error { get; private set; }
        public int Loops { get; private set; }
        public double Position { get { return player.Position.TotalSeconds; } }
        public double Duration { get { return player.NaturalDuration.HasTimeSpan ? player.NaturalDuration.TimeSpan.TotalSeconds : 0; } }
        private readonly System.Windows.Media.MediaPlayer player = new System.Windows.Media.MediaPlayer();

        public MenuMusic()
        {
            player.MediaOpened += delegate { opened = true; Apply(); };
            // Rewinding and clearing playing let Apply call Play again while wanted is still true,
            // which is what makes the track loop; Loops counts completed passes.
            player.MediaEnded += delegate { Loops++; player.Position = TimeSpan.Zero; playing = false; Apply(); };
            player.MediaFailed += delegate(object sender, System.Windows.Media.ExceptionEventArgs args) {
                failed = true; playing = false; Error = "Музыка недоступна";
                Data.Log("Music: " + args.ErrorException.GetType().Name);
                if (Changed != null) Changed();
            };
            // Open reports its result later through MediaOpened or MediaFailed, but a missing file
            // throws from TrackPath here and marks the instance failed at once, so Apply never
            // plays.
            try { player.Open(new Uri(TrackPath(), UriKind.Absolute)); }
            catch (Exception exception) { failed = true; Error = "Музыка недоступна"; Data.Log("Music: " + exception.GetType().Name); }
        }

        private static string TrackPath()
        {
            string path = Path.Combine(Data.Root, "assets", "menu-theme.mp3");
            if (!File.Exists(path)) throw new FileNotFoundException("Music file is missing from the launcher folder.");
            return path;
        }

        public static double SafeVolume(double value)
        {
            // NaN or infinity falls back to 0.25, and anything else is clamped to 0..1, so 1.7
            // becomes 1 and -0.2 becomes 0.
            return double.IsNaN(value) || double.IsInfinity(value) ? 0.25 : Math.Max(0, Math.Min(1, value));
        }

        public void SetState(bool enabled, bool gameRunning, double volume)
        {
            if (disposed) return;
            // A running game always silences the music, whatever the setting.
            wanted = enabled && !gameRunning;
            player.Volume = SafeVolume(volume);
            Apply();
        }

        private void Apply()
        {
            // Until MediaOpened fires, state from SetState is only stored; the open handler then
            // applies it.
            if (disposed || failed || !opened) return;
            if (wanted && !playing) { player.Play(); playing = true; }
            else if (!wanted && playing) { player.Pause(); playing = false; }
            // Changed fires on every applied call, even when nothing toggled.
            if (Changed != null) Changed();
        }

        public void Seek(double seconds)
        {
            player.Position = TimeSpan.FromSeconds(seconds);
        }

        public void Dispose()
        {
            if (disposed) return;
            // Setting disposed first makes repeat calls return early and turns later SetState and
            // Apply calls into no-ops.
            disposed = true;
            wanted = false;
            playing = false;
            player.Stop();
            player.Close();
            Changed = null;
        }
    }

    public static class MusicProbe
    {
        /// <summary>
        /// Returns the exit code passed to Shutdown: 0 only when every stage passed, and 1 on a
        /// failed stage, an error or a timeout.
        /// </summary>
        public static int Run(string output)
        {
            var app = new Application { ShutdownMode = ShutdownMode.OnExplicitShutdown };
            var music = new MenuMusic();
            var timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(100) };
            DateTime began = DateTime.UtcNow, phase = began;
            int step = 0;
            double paused = 0;
            bool advanced = false, pauseStable = false, resumed = false, loop = false;
            // Volume stays 0 throughout so the probe is silent; playback starts once the track
            // opens.
            music.SetState(true, false, 0);
            timer.Tick += delegate {
                // Any error, or 25 seconds without finishing, ends the probe and records the step
                // reached.
                if (music.Error != null || DateTime.UtcNow - began > TimeSpan.FromSeconds(25))
                {
                    timer.Stop();
                    music.Dispose();
                    Data.Write(output, new { passed = false, error = music.Error ?? "timeout", step = step });
                    app.Shutdown(1);
                    return;
                }
                // One stage advances per tick, in order: wait for 0.5 s of progress, pause,
                // confirm the position held, resume, then jump near the end and wait for a loop.
                if (step == 0 && music.Position > 0.5)
                {
                    advanced = true;
                    music.SetState(true, true, 0);
                    paused = music.Position;
                    phase = DateTime.UtcNow;
                    step = 1;
                }
                else if (step == 1 && (DateTime.UtcNow - phase).TotalSeconds > 0.6)
                {
                    // After 0.6 s paused, the position must have moved less than 0.15 s from where
                    // it stopped.
                    pauseStable = Math.Abs(music.Position - paused) < 0.15 && !music.Playing;
                    music.SetState(true, false, 0);
                    phase = DateTime.UtcNow;
                    step = 2;
                }
                else if (step == 2 && music.Position > paused + 0.3)
                {
                    resumed = true;
                    // Seeks to 0.25 s before the end, for example 9.75 for a 10 s track, so
                    // MediaEnded arrives quickly; a shorter track clamps to 0.
                    music.Seek(Math.Max(0, music.Duration - 0.25));
                    step = 3;
                }
                else if (step == 3 && music.Loops > 0)
                {
                    loop = true;
                    music.SetState(false, false, 0);
                    // Apply pauses synchronously, so Playing already reflects the mute here.
                    bool silent = !music.Playing;
                    // Duration is read before Dispose closes the player.
                    double duration = music.Duration;
                    timer.Stop();
                    music.Dispose();
                    bool ok = advanced && pauseStable && resumed && loop && silent;
                    Data.Write(output, new { passed = ok, durationSeconds = duration, advanced = advanced, pauseStable = pauseStable, resumed = resumed, loop = loop, muted = silent });
                    app.Shutdown(ok ? 0 : 1);
                }
            };
            timer.Start();
            return app.Run();
        }
    }
}
